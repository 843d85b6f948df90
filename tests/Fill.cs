/*
 * Builds test entities by reflection, giving each leaf a value taken from a counter that rises on
 * every node visited, and flattens an entity back into a map of path strings to value strings. New
 * starts the counter at zero, and Value recurses through properties in name order and through
 * arrays, so repeated calls for one type produce equal values. Flat writes keys such as
 * ".Items[3].Name", using a list element's TypeID as its index where it has one. Set follows such
 * a key back to one leaf, so a test can change a single field and compare two maps.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace ScaleAgentTests
{
    /// <summary>
    /// Fills an entity with a distinct small value in every field (a TypeID list gets one element per TypeID),
    /// and flattens an entity into path = value pairs, so that a download and its upload can be compared.
    /// </summary>
    public static class Fill
    {
        /// <summary>
        /// Every DateTime leaf gets this one value, so unlike the other kinds, DateTime fields
        /// never differ from each other.
        /// </summary>
        public static readonly DateTime Time = new DateTime(2026, 3, 4, 5, 6, 7);

        public static T New<T>() where T : new()
        {
            // The counter is passed by ref through the whole recursion, so each node visited,
            // whether container or leaf, takes the next number.
            int seed = 0;
            return (T)Value(typeof(T), ref seed);
        }

        static object Value(Type type, ref int seed)
        {
            // The counter rises before any branch, also for arrays and objects. For example, a
            // class whose first property is a string takes seed 1 itself, so the string becomes
            // "1002".
            seed++;
            if (type == typeof(string)) return (1000 + seed).ToString(CultureInfo.InvariantCulture);
            if (type == typeof(bool)) return true;
            if (type == typeof(DateTime)) return Time;
            // The half keeps the decimal fractional, e.g. seed 4 gives 4.5.
            if (type == typeof(decimal)) return seed + 0.5m;
            if (type == typeof(byte[]))
            {
                byte[] bytes = new byte[16];
                // Bytes count upward from the seed and wrap past 255 through the byte cast.
                for (int i = 0; i < bytes.Length; i++) bytes[i] = (byte)(i + seed);
                return bytes;
            }
            if (type.IsEnum)
            {
                Array values = Enum.GetValues(type);
                // Prefers the member numbered 1 and otherwise takes the first in GetValues order,
                // so an enum without a 1 still gets a declared member.
                return values.Cast<object>().FirstOrDefault(v => Convert.ToInt32(v) == 1) ?? values.GetValue(0);
            }
            // Keeps numbers within 1..100 so they fit byte and sbyte, e.g. seed 7 gives 8 and seed
            // 199 gives 100.
            if (type.IsPrimitive) return Convert.ChangeType(seed % 100 + 1, type);
            if (type.IsArray)
            {
                Type element = type.GetElementType();
                PropertyInfo typeID = element.GetProperty("TypeID");
                // An element with an enum TypeID gets one entry per enum value. Any other element
                // type gets two entries with null keys, whose TypeID keeps its generated value.
                object[] keys = typeID != null && typeID.PropertyType.IsEnum
                    ? Enum.GetValues(typeID.PropertyType).Cast<object>().ToArray() : new object[2];
                Array array = Array.CreateInstance(element, keys.Length);
                for (int i = 0; i < keys.Length; i++)
                {
                    // The element is built first and its TypeID is overwritten afterwards.
                    object item = Value(element, ref seed);
                    if (keys[i] != null) typeID.SetValue(item, keys[i]);
                    array.SetValue(item, i);
                }
                return array;
            }
            // Needs a public parameterless constructor.
            object o = Activator.CreateInstance(type);
            // Name order fixes which property takes which seed, because reflection's own order is
            // not guaranteed. A property without a setter makes SetValue throw.
            foreach (PropertyInfo p in type.GetProperties().OrderBy(p => p.Name))
                p.SetValue(o, Value(p.PropertyType, ref seed));
            return o;
        }

        /// <summary>Sets the leaf at a path of Flat's form, whose list elements are keyed by their TypeID.</summary>
        public static void Set(object o, string path, object value)
        {
            // Drops the leading dot, then every step but the last walks one property. For example,
            // ".Items[2].Name" reads Items, picks the element whose TypeID is 2, and sets its
            // Name.
            string[] steps = path.Substring(1).Split('.');
            for (int s = 0; s < steps.Length - 1; s++)
            {
                o = o.GetType().GetProperty(steps[s].Split('[')[0]).GetValue(o);
                if (steps[s].Contains("["))
                {
                    // The index is matched as a TypeID, never as a position, and First throws when
                    // no element has it.
                    int key = int.Parse(steps[s].Split('[')[1].TrimEnd(']'));
                    o = ((IList)o).Cast<object>().First(e => Convert.ToInt32(e.GetType().GetProperty("TypeID").GetValue(e)) == key);
                }
            }
            o.GetType().GetProperty(steps[steps.Length - 1]).SetValue(o, value);
        }

        /// <summary>path = value for every leaf; list elements keyed by their TypeID where they have one.</summary>
        public static Dictionary<string, string> Flat(object o)
        {
            Dictionary<string, string> map = new Dictionary<string, string>();
            // The root path is empty, so every key begins with a dot or a bracket.
            Flat(o, "", map);
            return map;
        }

        static void Flat(object o, string path, Dictionary<string, string> map)
        {
            // A null adds no key, so a null field and an absent one look the same in the map.
            if (o == null) return;
            Type type = o.GetType();
            if (type == typeof(string) || type.IsPrimitive || type.IsEnum || type == typeof(decimal) || type == typeof(DateTime))
            {
                // Enums are written as numbers and the rest culture-invariant, so the maps compare
                // as text in any locale.
                map[path] = type.IsEnum ? Convert.ToInt32(o).ToString() : Convert.ToString(o, CultureInfo.InvariantCulture);
                return;
            }
            // Tested before IList, because byte[] is an IList and would otherwise be expanded byte
            // by byte; the result is dash-separated hex such as "01-02-03".
            if (o is byte[])
            {
                map[path] = BitConverter.ToString((byte[])o);
                return;
            }
            if (o is IList)
            {
                IList list = (IList)o;
                for (int i = 0; i < list.Count; i++)
                {
                    PropertyInfo typeID = list[i] == null ? null : list[i].GetType().GetProperty("TypeID");
                    // Two elements with the same TypeID produce the same key, and the later
                    // element's leaves overwrite the earlier one's.
                    Flat(list[i], path + "[" + (typeID != null ? Convert.ToInt32(typeID.GetValue(list[i])).ToString() : i.ToString()) + "]", map);
                }
                return;
            }
            foreach (PropertyInfo p in type.GetProperties())
                Flat(p.GetValue(o), path + "." + p.Name, map);
        }
    }
}
