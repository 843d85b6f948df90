// Stand-in for the maker's MTStdDataExchange library: reads and writes its XML files with XmlSerializer.
using System.IO;
using System.Xml.Serialization;
using MTStdDataExchange.Entity;

namespace MTStdDataExchange.DataInput
{
    public static class MTStdDataInput
    {
        public static MT_CMD_Data<T> DataInput<T>(string path) where T : MTStdData
        {
            return XmlFile.Read<MT_CMD_Data<T>>(path);
        }
    }

    public static class MTCommonDataInput
    {
        public static MT_SCALE_ALL ScaleInfoInput(string path)
        {
            return XmlFile.Read<MT_SCALE_ALL>(path);
        }

        public static MT_CMD_ALL CommandInput(string path)
        {
            return XmlFile.Read<MT_CMD_ALL>(path);
        }
    }

    internal static class XmlFile
    {
        internal static T Read<T>(string path)
        {
            using (FileStream stream = File.OpenRead(path))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
            }
        }

        internal static void Write<T>(string path, T data)
        {
            using (FileStream stream = File.Create(path))
            {
                new XmlSerializer(typeof(T)).Serialize(stream, data);
            }
        }
    }
}

namespace MTStdDataExchange.DataOutput
{
    using MTStdDataExchange.DataInput;

    public static class MTStdDataOutput
    {
        /// <returns>0 when the file is written, -1 when it could not be</returns>
        public static int DataOutput<T>(string path, MT_CMD_Data<T> data) where T : MTStdData
        {
            try
            {
                XmlFile.Write(path, data);
                return 0;
            }
            catch (System.Exception)
            {
                return -1;
            }
        }
    }

    public static class MTCommonDataOutput
    {
        public static void ScaleInfoOutput(string path, MT_SCALE_ALL data)
        {
            XmlFile.Write(path, data);
        }

        public static void CommandDataOutput(string path, MT_CMD_ALL data)
        {
            XmlFile.Write(path, data);
        }
    }
}
