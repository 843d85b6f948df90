/*
 * Each converter is run through AgentRun against a Sim of the scale model taken from the
 * converter's name. A download is checked by the write line the Sim logs. A round trip or report
 * upload is checked by flattening the decoded entity with Fill.Flat and comparing it path by path.
 * Parse, Entity and Item turn a converter name into a scale type, a COD name, an entity type and a
 * filled entity, and Run queues the download and upload commands. Report tests load frames into
 * the Sim before the run and queue no download. The remaining tests read raw frames back with
 * Frames.Read to check block layout, bit packing and command order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using MTStdDataExchange.Entity;
using Xunit;

namespace ScaleAgentTests
{
    /// <summary>
    /// Every converter, through the agent, on a stand-in of its model and COD name: a download reaches the
    /// stand-in as one record of the converter's size under the command's code, and where the converter also
    /// reads, an upload decodes the stand-in's record back into the fields that were written.
    /// </summary>
    public class ConverterTests
    {
        /// <summary>Values that a converter needs in range (the filler's are small distinct numbers and digit strings).</summary>
        static readonly Dictionary<string, Action<object>> Fixups = new Dictionary<string, Action<object>>
        {
            { "MT_CMD_A002_I15", o => ((MT_CMD_A002)o).ET = new[] { new ExtraText { ETFieldID = 1, ETText = "Fresh" }, new ExtraText { ETFieldID = 2, ETText = "Local" } } },
            { "MT_CMD_A007_RL00", o => { MT_CMD_A007 p = (MT_CMD_A007)o; p.ST = p.R = p.X = p.Min = p.Pl = p.Fg = 1; } },
            { "MT_CMD_A014_bPro", o => ((MT_CMD_A014)o).Barcodeformat = "FFIIIIIWWWWWC" },
            { "MT_CMD_A014_I15", o => ((MT_CMD_A014)o).Barcodeformat = "FFIIIIIWWWWWC" },
            { "MT_CMD_A056_RL00", o => ((MT_CMD_A056)o).LabelFilePath = LabelFile() },
        };

        /// <summary>
        /// Writes a fresh temporary file under a new GUID name on each call, so every A056 fixup
        /// gets its own label file.
        /// </summary>
        static string LabelFile()
        {
            string path = Path.Combine(Path.GetTempPath(), "garsavik-label-" + Guid.NewGuid().ToString("N") + ".bin");
            // Each byte is i % 251 + 1, so values run 1 to 251 and wrap: byte 250 is 251 and byte
            // 251 is 1. No byte is zero, so a zero in the sent record cannot come from the file.
            File.WriteAllBytes(path, Enumerable.Range(0, 752).Select(i => (byte)(i % 251 + 1)).ToArray());
            return path;
        }

        /// <summary>
        /// Builds the entity the converter is given. Fill.New is called through reflection because
        /// the entity type is known only at run time. The fixup is looked up by the full converter
        /// name, COD part included, so a fixup keyed "MT_CMD_A014_bPro" applies to no other
        /// converter.
        /// </summary>
        static object Item(string converter, Type entity)
        {
            // GetMethod("New") finds the method by name alone. If Fill ever had two methods called
            // New, this call would throw AmbiguousMatchException.
            object item = typeof(Fill).GetMethod("New").MakeGenericMethod(entity).Invoke(null, null);
            Action<object> fix;
            if (Fixups.TryGetValue(converter, out fix)) fix(item);
            return item;
        }

        /// <summary>MT_CMD_A001_RL00_BRARITO: command MT_CMD_A001, model RL00, COD name BRARITO.</summary>
        static void Parse(string converter, out string command, out string model, out string cod)
        {
            // Example: "MT_CMD_A001_RL00_BRARITO" splits into MT, CMD, A001, RL00 and BRARITO.
            // That gives command "MT_CMD_A001", model "RL00" and COD "BRARITO". A name with fewer
            // than four parts throws here.
            string[] parts = converter.Split('_');
            command = string.Join("_", parts, 0, 3);
            // "8442" cannot be a C# enum member name because it starts with a digit, so it is
            // mapped to the name Enum.Parse will find.
            model = parts[3] == "8442" ? "Cloth8442" : parts[3];
            // A name without a fifth part gets an empty COD.
            cod = parts.Length > 4 ? parts[4] : "";
        }

        static Type Entity(string command)
        {
            // Type.GetType returns null for an unknown name. The failure then shows up later, at
            // Activator or MakeGenericMethod, and not here.
            return typeof(MTStdData).Assembly.GetType("MTStdDataExchange.Entity." + command);
        }

        /// <summary>Runs a download (and an upload where fields are named) of one record; gives the stand-in's lines and the uploaded records.</summary>
        static Array Run(string converter, bool upload, out string[] lines, Action<Sim> seed = null, object item = null)
        {
            // The download always runs before the upload in the same run, so a round trip reads
            // back exactly what was just written.
            string command, model, cod;
            Parse(converter, out command, out model, out cod);
            Type entity = Entity(command);
            // The Sim is disposed when Run returns, so lines and items are copied out inside the
            // using block.
            using (Sim sim = new Sim(model))
            {
                // A seed writes frames into the Sim before the agent starts. A seeded run queues
                // no download, so the upload decodes only the seeded records.
                if (seed != null) seed(sim);
                AgentRun run = new AgentRun();
                // Enum.Parse needs the model string to match a ScaleTypeEnum member name exactly,
                // which is why Parse maps "8442".
                run.Scale("S1", sim.Port, (ScaleTypeEnum)Enum.Parse(typeof(ScaleTypeEnum), model), cod);
                List<MTStdCommand> commands = new List<MTStdCommand>();
                if (seed == null)
                {
                    // A caller-supplied item, as the long-text test passes, replaces the filled
                    // one.
                    Data(run, entity, "DOWN", item ?? Item(converter, entity));
                    commands.Add(AgentRun.Command("DOWN", command, ControlTypeEnum.Update, "DOWN"));
                }
                if (upload)
                {
                    // The upload slot holds one blank instance of the entity. The records the
                    // agent reads are later fetched under the same "UP" key.
                    Data(run, entity, "UP", Activator.CreateInstance(entity));
                    commands.Add(AgentRun.Command("UP", command, ControlTypeEnum.All, "UP"));
                }
                run.Commands("S1", commands.ToArray());
                run.Run();
                lines = sim.Lines;
                // A passing event looks like "Complete S1 DOWN 1/5/0": the last count must be 0
                // and no other count may be 0. Both "Complete S1 DOWN 0/5/0" and "Complete S1 DOWN
                // 1/5/2" fail. Seeded runs skip this check because they have no download.
                Assert.True(seed != null || run.Events.Any(e => e.StartsWith("Complete S1 DOWN ") && e.EndsWith("/0") && !e.Contains(" 0/")),
                    string.Join("\n", run.Events));
                // A download-only run returns null, so callers passing false must not use the
                // result.
                if (!upload) return null;
                // Read<T> is called through reflection with the runtime entity type. It returns
                // T[], which is handled as a plain Array.
                Array items = (Array)typeof(AgentRun).GetMethod("Read").MakeGenericMethod(entity).Invoke(run, new object[] { "UP" });
                // a report is read once per part; a download comes back as the one record written
                Assert.True(seed == null ? items.Length == 1 : items.Length >= 1, items.Length + " records");
                return items;
            }
        }

        /// <summary>
        /// Wraps the item in a one-element array of the runtime entity type, not object[], so the
        /// generic Data&lt;T&gt; call receives a correctly typed array.
        /// </summary>
        static void Data(AgentRun run, Type entity, string guid, object item)
        {
            Array items = Array.CreateInstance(entity, 1);
            items.SetValue(item, 0);
            typeof(AgentRun).GetMethod("Data").MakeGenericMethod(entity).Invoke(run, new object[] { guid, items });
        }

        /// <summary>
        /// Matches a logged line such as "cmd A001 ctrl 1 write 1 x 96 bytes". Contains tolerates
        /// text after it, such as ", 2 held". The space after the code keeps "A001" from matching a
        /// longer code.
        /// </summary>
        static void AssertWrite(string[] lines, string code, int size)
        {
            Assert.Contains(lines, l => l.StartsWith("cmd " + code + " ") && l.Contains(" write 1 x " + size + " bytes"));
        }

        /// <summary>
        /// Each row holds the converter name, the record size it must write and the Fill.Flat paths
        /// compared after the upload. Array indices in a path name the element of the filled arrays
        /// that the converter carries. Only the listed paths are compared, so unlisted fields may
        /// differ.
        /// </summary>
        public static readonly object[][] RoundTrips =
        {
            new object[] { "MT_CMD_A001_8442", 96, ".BestDate .ChangePrice .Discount .ETNo .GroupNo .LabelNo[0].TypeValue .PLUName[0].TypeValue .PLUName[1].TypeValue .PLUNo .Price[0].TypeValue .PriceMethod .RETRO .SANo .SellDate .TareNo" },
            new object[] { "MT_CMD_A001_bPro", 424, ".BestDate .ByCount .ChangePrice .DepartNo .Discount .ETNo .FixWeight .GroupNo .ItemNo .LabelNo[4].TypeValue .LabelNo[5].TypeValue .NFNo .PLUName[6].TypeValue .PLUName[7].TypeValue .PLUNo .Price[4].TypeValue .Price[5].TypeValue .PriceMethod .PriceRuleNo .PrintOut[2].TypeValue .PrintOut[3].TypeValue .PrintOut[4].TypeValue .SANo .SafeHanding .SellDate .StoreLogoID .TareNo" },
            new object[] { "MT_CMD_A001_RL00", 68, ".BestDate .ChangePrice .Discount .ETNo .GroupNo .LabelNo[1].TypeValue .PLUName[2].TypeValue .PLUNo .Price[1].TypeValue .PriceMethod .RETRO .SANo .SellDate .TareNo" },
            new object[] { "MT_CMD_A001_RL00_BRARITO", 88, ".BestDate .ChangePrice .Discount .ETNo .GroupNo .LabelNo[0].TypeValue .PLUName[0].TypeValue .PLUNo .Price[0].TypeValue .PriceMethod .RETRO .SANo .SellDate .SpMode .SpPrice .TareNo" },
            new object[] { "MT_CMD_A001_RL00_FENRIVIK", 120, ".PLUNo .PLUName[3].TypeValue .PLUName[4].TypeValue .Price[2].TypeValue .LabelNo[2].TypeValue .TareNo .SANo .PriceMethod .ChangePrice .Discount .RETRO .BestDate .SellDate" },
            new object[] { "MT_CMD_A001_RL00_RALDAVAN", 70, ".BestDate .ChangePrice .Discount .DepartNo .ETNo .GroupNo .LabelNo[3].TypeValue .PLUName[5].TypeValue .PLUNo .Price[3].TypeValue .PriceMethod .PrintOut[0].TypeValue .PrintOut[1].TypeValue .RETRO .SANo .SellDate .TareNo" },
            new object[] { "MT_CMD_A001_torvaTor", 73, ".BestDate .ByCount .ETNo .FixWeight .GroupNo .ItemNo .LabelNo[6].TypeValue .PLUName[8].TypeValue .PLUNo .Price[6].TypeValue .PriceMethod .SellDate .TareNo" },
            new object[] { "MT_CMD_A001_torvaTor_AlroLin", 98, ".BackwardOrder .BestDate .ByCount .ETNo .FixWeight .GroupNo .ItemNo .LabelNo[0].TypeValue .PLUName[0].TypeValue .PLUNo .Price[0].TypeValue .PriceLimit .PriceMethod .SellDate .TareNo .Unit" },
            new object[] { "MT_CMD_A002_I15", 204, ".ETNo .ET[0].ETText .ET[1].ETText" },
            new object[] { "MT_CMD_A005_I15", 100, ".RunningText" },
            new object[] { "MT_CMD_A005_RL00", 100, ".RunningText" },
            new object[] { "MT_CMD_A006_bPro", 124, ".AdvNo .AdvText" },
            new object[] { "MT_CMD_A006_RL00", 62, ".AdvNo .AdvText" },
            new object[] { "MT_CMD_A007_bPro", 296, ".ByMaxOpt .Discount .Fg .Min .Pl .R .ST .X" },
            new object[] { "MT_CMD_A007_RL00", 258, ".ByMaxOpt .ST .R .X .Min .Pl .Fg" },
            new object[] { "MT_CMD_A008_I15", 20, ".DeptNo .PluNo .PrevPrice .SpecialNo .SpecialPrice .SpecialPrice2" },
            new object[] { "MT_CMD_A011_bPro", 408, ".StoreAlign .StoreFont .StoreName" },
            new object[] { "MT_CMD_A011_torvaTor", 144, ".StoreName" },
            new object[] { "MT_CMD_A012_bPro", 59, ".Password .VendorName .VendorNo" },
            new object[] { "MT_CMD_A014_bPro", 43, ".Barcodeformat .Barcodeno .Barcodetype .Count .Itemno .Parity .Price .Total .Weight" },
            new object[] { "MT_CMD_A014_I15", 20, ".Barcodeno .Barcodetype .Barcodeformat" },
            new object[] { "MT_CMD_A015_bPro", 30, ".LabelDefNo .LabelNo" },
            new object[] { "MT_CMD_A030_I15", 114, ".FundRate .MagicID .PileRate .ProductID .VipLevel[0].Sum .VipLevel[1].CardLevel .VipLevel[1].Count .VipLevel[1].DisRate" },
            new object[] { "MT_CMD_A035_bPro", 272, ".Accuracy .AppVer .Day .DepId .ErrorLog .LabelFormat .LabelPrintQtyBak .LabelPrintQtyTady .Month .PhysicalMem .PluQty .Roundtype .ScaleDetail .ScaleId .UnusedMem .Year" },
            new object[] { "MT_CMD_A036_bPro", 48, ".Discount .DiscountID" },
            new object[] { "MT_CMD_A045_RL00", 26, ".Attribute .ID .Name" },
            new object[] { "MT_CMD_A049_RL00_PeldeDor", 28, ".Attribute .Code .Name" },
            new object[] { "MT_CMD_C001_I15", 80, ".BestDate .ChangePrice .Discount .GroupNo .ItemNo .LabelNo[7].TypeValue .PLUName[9].TypeValue .PLUNo .Price[6].TypeValue .Price[7].TypeValue .Price[8].TypeValue .Price[9].TypeValue .PriceMethod .SANo .SellDate .TareNo" },
            new object[] { "MT_CMD_C002_I15", 21, ".ID .Name" },
            new object[] { "MT_CMD_C003_RL00", 62, ".ICCardNo .ShopName .ShopNo" },
            new object[] { "MT_CMD_C007_torvaTor_ElraNiaMeat", 36, ".ID .SaleWeight .TraceNo .Weight" },
            new object[] { "MT_CMD_C007_torvaTor_ElraNiaVeget", 36, ".ID .PluNo .SaleWeight .TraceNo .Weight" },
            new object[] { "MT_CMD_C007_torvaTor_PriviTia", 36, ".ID .Weight" },
            new object[] { "MT_CMD_C016_torvaTor_DortaRex", 8, ".FlowNo" },
        };

        /// <summary>
        /// Depends on Item giving equal field values on every call, because Run builds its own item
        /// for the download.
        /// </summary>
        [Theory, MemberData(nameof(RoundTrips))]
        public void DownloadThenUploadGivesTheFieldsBack(string converter, int size, string fields)
        {
            string[] lines;
            // The first 11 characters are the command, e.g. "MT_CMD_A001".
            object item = Item(converter, Entity(converter.Substring(0, 11)));
            object up = Run(converter, true, out lines).GetValue(0);
            // Characters 7 to 10 are the command code, e.g. "A001", which is the code the Sim
            // logs.
            AssertWrite(lines, converter.Substring(7, 4), size);
            Dictionary<string, string> written = Fill.Flat(item), read = Fill.Flat(up);
            foreach (string field in fields.Split(' '))
            {
                Assert.True(read.ContainsKey(field), converter + " did not read " + field);
                // The converter name and path are prefixed to both sides so a failing row names
                // itself in the assertion message.
                Assert.Equal(converter + field + "=" + written[field], converter + field + "=" + read[field]);
            }
        }

        /// <summary>
        /// Converters that only send, or whose upload is among the reports below (A011_I15 reads 72-byte records and
        /// writes 26; A033 reads the memory blocks the scale holds): the record reaches the stand-in.
        /// </summary>
        public static readonly object[][] Downloads =
        {
            new object[] { "MT_CMD_A004_I15_GalroNo", "A004", 6 },
            new object[] { "MT_CMD_A008_torvaTor", "A008", 16 },
            new object[] { "MT_CMD_A009_I15", "A009", 40 },
            new object[] { "MT_CMD_A009_torvaTor", "A009", 60 },
            new object[] { "MT_CMD_A011_I15", "A011", 26 },
            new object[] { "MT_CMD_A013_bPro", "A013", 6 },
            new object[] { "MT_CMD_A013_I15", "A013", 6 },
            new object[] { "MT_CMD_A013_RL00", "A013", 6 },
            new object[] { "MT_CMD_A021_torvaTor", "A021", 2 },
            new object[] { "MT_CMD_A028_bPro", "A028", 84 },
            new object[] { "MT_CMD_A029_RL00", "A029", 42 },
            new object[] { "MT_CMD_A032_RL00", "A032", 8 },
            new object[] { "MT_CMD_A033_RL00", "A033", 4 },
            new object[] { "MT_CMD_A038_RL00", "A038", 22 },
            new object[] { "MT_CMD_A039_bPro", "A039", 48 },
            new object[] { "MT_CMD_A041_RL00", "A041", 24 },
            new object[] { "MT_CMD_A041_RL00_TALRENIA", "A041", 24 },
            new object[] { "MT_CMD_A043_I15", "A043", 14 },
            new object[] { "MT_CMD_A047_I15", "A047", 44 },
            new object[] { "MT_CMD_A048_I15", "A048", 14 },
            new object[] { "MT_CMD_A048_torvaTor", "A048", 8 },
            new object[] { "MT_CMD_A055_I15", "039A", 30 },
            new object[] { "MT_CMD_A056_RL00", "A056", 712 },
            new object[] { "MT_CMD_C006_RL00", "C006", 26 },
            new object[] { "MT_CMD_C007_bPro_QuabeDex", "C007", 104 },
            new object[] { "MT_CMD_C007_torvaTor_AlroLin", "C007", 168 },
            new object[] { "MT_CMD_C007_torvaTor_BeiJingMideRen", "C007", 580 },
            new object[] { "MT_CMD_C007_torvaTor_QuabeDex", "C007", 104 },
            new object[] { "MT_CMD_C008_RL00", "C008", 8 },
            new object[] { "MT_CMD_C008_torvaTor", "C008", 50 },
            new object[] { "MT_CMD_C011_torvaTor", "C011", 4 },
            new object[] { "MT_CMD_C014_torvaTor_ElraNiaVeget", "C014", 12 },
            new object[] { "MT_CMD_C015_torvaTor_AlroLin", "C015", 66 },
            new object[] { "MT_CMD_C020_torvaTor", "C020", 21 },
        };

        /// <summary>
        /// Only the logged write is checked. The code column is compared as given, and for A055 it
        /// differs from the command's own code.
        /// </summary>
        [Theory, MemberData(nameof(Downloads))]
        public void DownloadReachesTheStandIn(string converter, string code, int size)
        {
            string[] lines;
            // The result is null here because no upload is queued.
            Run(converter, false, out lines);
            AssertWrite(lines, code, size);
        }

        /// <summary>
        /// Reports and sales records that only the scale writes: the stand-in is given a record (bytes 0x20 +
        /// (7i + k) mod 0x5F, with the overrides), or one per '|' of the overrides, and the upload must decode it: u8,
        /// i16, i32, cents (i32 / 100), textN, ucsN (UTF-16) and bytesN at offsets, or a plain value; [k]. names the k-th record.
        /// </summary>
        public static readonly object[][] Reports =
        {
            new object[] { "MT_CMD_A011_I15", 72, "", ".StoreNo=i32@0 .StoreAttribute=i16@4 .StoreName=text66@6" },
            new object[] { "MT_CMD_A016_bPro", 188, "0=01", ".LabelData.PaperType=u8@0 .LabelData.Year=u8@1 .LabelData.Day=u8@3 .LabelData.Label.ByCount.Counts=i32@12 .LabelData.Label.ByCount.Sum=cents@16 .LabelData.Label.Voids.Sum=cents@96 .LabelData.Label.Labels=i32@100" },
            new object[] { "MT_CMD_A018_bPro", 168, "0=01 52=00000000 104=00000000 156=00000000", ".PromReportData.PaperType=u8@0 .PromReportData.Month=u8@2 .PromReportData.PluNo=i32@4 .PromReportData.TotalPrice=i32@8 .PromReportData.PluData[1].PluData.Sum=cents@112" },
            new object[] { "MT_CMD_A019_RL00_ElraNia", 108, "", ".TradeDetails[0].PluNo=i32@4 .TradeDetails[0].OldPrice=cents@50 .TradeDetails[0].CurrentPrice=cents@54 .TradeDetails[0].TotalPrice=cents@62" },
            new object[] { "MT_CMD_A019_torvaTor_AlroLin", 200, "", ".TradeDetails[0].DepartNo=i16@4 .TradeDetails[0].ScaleNo=i16@6 .TradeDetails[0].SellType=u8@16 .TradeDetails[0].PluType=u8@17 .TradeDetails[0].BedMode=i16@36" },
            new object[] { "MT_CMD_A019_torvaTor_ElraNia", 126, "84=0000", ".TradeDetails[0].ArticleName=ucs32@24 .TradeDetails[0].PluNo=i32@4 .TradeDetails[0].OldPrice=cents@56 .TradeDetails[0].CurrentPrice=cents@60 .TradeDetails[0].TotalPrice=cents@68" },
            new object[] { "MT_CMD_A020_I15", 102, "40=000000000000000000", ".TradeDetails[0].ArticleName=text19@21 .TradeDetails[0].PluNo=i32@4 .TradeDetails[0].OldPrice=cents@50 .TradeDetails[0].CurrentPrice=cents@54 .TradeDetails[0].TotalPrice=cents@62 .TradeDetails[0].Seller=i16@74 .TradeDetails[0].ScaleNo=i16@76" },
            new object[] { "MT_CMD_A024_bPro", 168, "0=01 52=00000000 104=00000000 156=00000000", ".ReportData.Year=u8@1 .ReportData.PluNo=i32@4 .ReportData.Totaldisc=i32@8 .ReportData.PluData[0].PluData.Counts=i32@56 .ReportData.PluData[2].PluData.Sum=cents@164" },
            new object[] { "MT_CMD_A025_bPro", 928, "0=01", ".ReportData.Year=u8@1 .ReportData.WeekData[0].ThisValues=cents@24 .ReportData.WeekData[5].LastValues=cents@168 .ReportData.WeekData[6].ThisValues=cents@192" },
            new object[] { "MT_CMD_A026_bPro", 928, "0=01", ".ReportData.Month=u8@2 .ReportData.MonthData[0].ThisValues=cents@24 .ReportData.MonthData[1].LastValues=cents@56" },
            new object[] { "MT_CMD_A027_bPro", 928, "0=01", ".ReportData.Day=u8@3 .ReportData.YearData[0].ThisValues=cents@24 .ReportData.YearData[1].LastValues=cents@56 .ReportData.YearData[11].ThisValues=cents@332" },
            new object[] { "MT_CMD_A033_RL00", 516, "0=00000400|0=00020400", ".BRamBlockNo=0 .BRamData=bytes512@4 [1].BRamBlockNo=1 [1].BRamData=bytes512@4" },
        };

        /// <summary>
        /// Every byte falls between 0x20 and 0x7E, printable ASCII, and k shifts the pattern for
        /// each record. Example: with k 0, byte 0 is 0x20 and byte 1 is 0x27; with k 1, byte 0 is
        /// 0x21.
        /// </summary>
        static byte[] Pattern(int length, string overrides, int k)
        {
            byte[] record = Enumerable.Range(0, length).Select(i => (byte)(0x20 + (i * 7 + k) % 0x5F)).ToArray();
            // An override is "offset=hex". For example, "52=00000000" zeroes bytes 52 to 55. An
            // empty string gives no overrides because empty entries are removed.
            foreach (string o in overrides.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int at = int.Parse(o.Split('=')[0]);
                string hex = o.Split('=')[1];
                // A hex string of odd length drops its last digit. An override running past the
                // record's end throws IndexOutOfRangeException.
                for (int i = 0; i < hex.Length / 2; i++) record[at + i] = Convert.ToByte(hex.Substring(2 * i, 2), 16);
            }
            return record;
        }

        /// <summary>
        /// Turns a spec into the text the decoded field must show. The length is part of the kind,
        /// e.g. "text66@6" is 66 ASCII bytes starting at offset 6, so the prefix checks come before
        /// the switch.
        /// </summary>
        static string Expected(byte[] record, string spec)
        {
            // A spec without "@" is the expected value itself, e.g. "0" for BRamBlockNo.
            if (!spec.Contains("@")) return spec;
            string kind = spec.Split('@')[0];
            int at = int.Parse(spec.Split('@')[1]);
            if (kind.StartsWith("text")) return Encoding.ASCII.GetString(record, at, int.Parse(kind.Substring(4)));
            // "ucs32" means 32 bytes of UTF-16LE, which is 16 characters.
            if (kind.StartsWith("ucs")) return Encoding.Unicode.GetString(record, at, int.Parse(kind.Substring(3)));
            // BitConverter.ToString gives dash-separated hex such as "20-27-2E", so the entity's
            // byte array must flatten to the same form.
            if (kind.StartsWith("bytes")) return BitConverter.ToString(record, at, int.Parse(kind.Substring(5)));
            switch (kind)
            {
                case "u8": return record[at].ToString();
                // BitConverter reads in the host's byte order, so these expectations assume a
                // little-endian machine.
                case "i16": return BitConverter.ToInt16(record, at).ToString();
                case "i32": return BitConverter.ToInt32(record, at).ToString();
                // Every other kind, in practice "cents", is an int32 divided by 100 and printed
                // with the invariant culture: 12345 gives "123.45".
                default: return (BitConverter.ToInt32(record, at) / 100m).ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Trims a decimal so that differently scaled values compare equal: "123.40" becomes
        /// "123.4" and "5.00" becomes "5". A value without a point, like "100", keeps its zeros.
        /// </summary>
        static string Norm(string number)
        {
            return number.Contains(".") ? number.TrimEnd('0').TrimEnd('.') : number;
        }

        [Theory, MemberData(nameof(Reports))]
        public void UploadDecodesTheScalesRecord(string converter, int length, string overrides, string fields)
        {
            // Each '|' part becomes one record, with k as its index. An empty override string
            // still yields one record with k = 0.
            byte[][] records = overrides.Split('|').Select((o, k) => Pattern(length, o, k)).ToArray();
            string[] lines;
            Array up = Run(converter, true, out lines, sim =>
            {
                // The command code is parsed as hex, so "A016" becomes frame code 0xA016. The seed
                // writes the records before the agent runs, so they are waiting when the upload
                // asks.
                foreach (byte[] record in records) Frames.Write(sim.Port, Convert.ToUInt16(converter.Substring(7, 4), 16), record);
            });
            Dictionary<string, string> read = Fill.Flat(up);
            foreach (string field in fields.Split(' '))
            {
                // Fill.Flat on an array keys each element by index. A path without an index
                // therefore reads element 0: ".StoreNo" becomes "[0].StoreNo".
                string path = (field.StartsWith("[") ? "" : "[0]") + field.Split('=')[0];
                Assert.True(read.ContainsKey(path), converter + " did not read " + path);
                // The record index is the single digit after '[', so a spec can refer to at most
                // records 0 to 9. Both sides go through Norm so cents compare without trailing
                // zeros.
                Assert.Equal(converter + path + "=" + Norm(Expected(records[path[1] - '0'], field.Split('=')[1])), converter + path + "=" + Norm(read[path]));
            }
        }

        /// <summary>
        /// Texts of as many Chinese characters as their field has bytes, so longer in bytes under a multi-byte default
        /// encoding (Mono's UTF-8, a Chinese code page): the field takes the text's first bytes, the record keeps its
        /// size, and where the converter reads back, the round trip's other fields keep their values.
        /// </summary>
        public static readonly object[][] LongTexts =
        {
            new object[] { "MT_CMD_A001_8442", ".PLUName[0].TypeValue=28 .PLUName[1].TypeValue=28" },
            new object[] { "MT_CMD_A001_RL00", ".PLUName[2].TypeValue=28" },
            new object[] { "MT_CMD_A005_I15", ".RunningText=100" },
            new object[] { "MT_CMD_A005_RL00", ".RunningText=100" },
            new object[] { "MT_CMD_A006_RL00", ".AdvText=60" },
            new object[] { "MT_CMD_A029_RL00", ".FormatText=40" },
            new object[] { "MT_CMD_A038_RL00", ".Password=20" },
            new object[] { "MT_CMD_C001_I15", ".PLUName[9].TypeValue=28" },
            new object[] { "MT_CMD_C002_I15", ".Name=20" },
            new object[] { "MT_CMD_C003_RL00", ".ShopName=40" },
            new object[] { "MT_CMD_C006_RL00", ".TraceText=20" },
            new object[] { "MT_CMD_C008_RL00", ".ShopNo=6" },
            new object[] { "MT_CMD_C020_torvaTor", ".BatchNo=20" },
        };

        [Theory, MemberData(nameof(LongTexts))]
        public void TextLongerInBytesThanItsFieldFillsTheField(string converter, string texts)
        {
            // Null when the converter only downloads. The write size is then taken from Downloads
            // and nothing is read back.
            object[] roundTrip = RoundTrips.FirstOrDefault(r => (string)r[0] == converter);
            object item = Item(converter, Entity(converter.Substring(0, 11)));
            Dictionary<string, string> expected = Fill.Flat(item);
            foreach (string text in texts.Split(' '))
            {
                string field = text.Split('=')[0];
                int size = int.Parse(text.Split('=')[1]);
                // Builds exactly size characters by cycling through a six-character string. Each
                // character takes more than one byte under a multi-byte encoding, so the text's
                // byte length exceeds the field.
                string value = new string(Enumerable.Range(0, size).Select(i => "秤台标签价格"[i % 6]).ToArray());
                Fill.Set(item, field, value);
                // The expectation assumes the converter encodes with Encoding.Default and keeps
                // the first size bytes. A character cut in the middle decodes however that
                // encoding handles a partial sequence.
                expected[field] = Encoding.Default.GetString(Encoding.Default.GetBytes(value), 0, size);
            }
            string[] lines;
            // This modified item replaces the one Run would fill. The upload runs only if the
            // converter is in RoundTrips.
            Array up = Run(converter, roundTrip != null, out lines, null, item);
            AssertWrite(lines, converter.Substring(7, 4), roundTrip != null ? (int)roundTrip[1] : (int)Downloads.First(r => (string)r[0] == converter)[2]);
            if (up == null) return;
            Dictionary<string, string> read = Fill.Flat(up.GetValue(0));
            // Every round-trip path is compared, so a text overrunning its field into a neighbour
            // would show up as a changed neighbouring field.
            foreach (string field in ((string)roundTrip[2]).Split(' '))
                Assert.Equal(converter + field + "=" + expected[field], converter + field + "=" + read[field]);
        }

        /// <summary>
        /// A055 on I15: the condition group goes in blocks of 20 items (block number, group kind, then ID and PLU number
        /// per item), once as conditions and once as results; each item lands once, in its own slot, and a full last
        /// block is sent too.
        /// </summary>
        [Theory]
        [InlineData(40)]
        [InlineData(41)]
        public void PromotionGroupGoesInBlocksOfTwentyItems(int items)
        {
            // With 40 items, two blocks are filled exactly, so the last full block must still be
            // sent. With 41 items, a third block carries one item.
            using (Sim sim = new Sim("I15"))
            {
                AgentRun run = new AgentRun();
                run.Scale("S1", sim.Port, ScaleTypeEnum.I15);
                run.Data("PROMO", new MT_CMD_A055
                {
                    ID = 3, BeginDate = Fill.Time, EndDate = Fill.Time,
                    ConditionGroup = Enumerable.Range(0, items).Select(i => new PromotionGroup { PluNo = 100 + i }).ToArray()
                });
                run.Commands("S1", AgentRun.Command("DOWN", "MT_CMD_A055", ControlTypeEnum.Update, "PROMO"));
                run.Run();

                Assert.True(run.Result, string.Join("\n", run.Events));
                // A block is 164 bytes: a 4-byte header, then 20 items of 8 bytes each, with the
                // PLU number in each item's last 4 bytes. Item 19's PLU sits at 160 to 163. Frames
                // of other lengths on this code are ignored.
                List<byte[]> blocks = Frames.Read(sim.Port, 0x039B).Where(b => b.Length == 164).ToList();
                foreach (short kind in new short[] { 0, 1 })
                {
                    // Blocks are ordered by their number, and empty slots (PLU 0) are dropped. The
                    // sequence must equal 100 upward with no gap or repeat, which catches an item
                    // that is lost, duplicated or placed in the wrong block.
                    IEnumerable<int> plus = blocks.Where(b => BitConverter.ToInt16(b, 2) == kind).OrderBy(b => BitConverter.ToInt16(b, 0))
                        .SelectMany(b => Enumerable.Range(0, 20).Select(k => BitConverter.ToInt32(b, 8 + k * 8))).Where(p => p != 0);
                    Assert.Equal(Enumerable.Range(100, items), plus);
                }
            }
        }

        /// <summary>The record that a download of one C007 trace leaves on a torvaTor stand-in for a COD name.</summary>
        static byte[] TraceRecord(string cod, MT_CMD_C007 trace)
        {
            // Single() fails unless the download leaves exactly one C007 frame in the Sim.
            using (Sim sim = new Sim("torvaTor"))
            {
                AgentRun run = new AgentRun();
                run.Scale("S1", sim.Port, ScaleTypeEnum.torvaTor, cod);
                run.Data("TRACE", trace);
                run.Commands("S1", AgentRun.Command("DOWN", "MT_CMD_C007", ControlTypeEnum.Update, "TRACE"));
                run.Run();
                return Frames.Read(sim.Port, 0xC007).Single();
            }
        }

        /// <summary>
        /// C007 on torvaTor: a batch number of as many Chinese characters as its field has bytes fills the field with its
        /// first bytes, and the bytes after it, which the record leaves empty here, stay empty.
        /// </summary>
        [Theory]
        [InlineData("BeiJingMideRen", 56, 20, 76)]
        [InlineData("AlroLin", 58, 16, 78)]
        public void BatchNumberLongerInBytesThanItsFieldStaysInIt(string cod, int at, int size, int empty)
        {
            // The string is size copies of one Chinese character, so its encoded bytes outnumber
            // the field's size bytes.
            string batch = new string('批', size);
            byte[] record = TraceRecord(cod, new MT_CMD_C007 { BatchNo = batch, GenerateTime = Fill.Time, FinalTime = Fill.Time });
            // For BeiJingMideRen the field is bytes 56 to 75; for AlroLin it is bytes 58 to 73.
            Assert.Equal(Encoding.Default.GetBytes(batch).Take(size), record.Skip(at).Take(size));
            // Checks 2 × size bytes from the given offset: 76 to 115 for BeiJingMideRen and 78 to
            // 109 for AlroLin. Any overflow of the batch number would land there.
            Assert.All(record.Skip(empty).Take(2 * size), b => Assert.Equal(0, b));
        }

        /// <summary>
        /// C007 on torvaTor for BeiJingMideRen: each of the two times is packed into 32 bits (seconds / 2, minute, hour,
        /// day - 1, month - 1, two-digit year), midnight and seconds past 31 included.
        /// </summary>
        [Fact]
        public void TraceTimesArePackedFieldByField()
        {
            // Midnight tests zero hour, minute and second. 23:59:58 tests the top of each range
            // with an even second.
            byte[] record = TraceRecord("BeiJingMideRen", new MT_CMD_C007
            {
                GenerateTime = new DateTime(2026, 12, 11, 0, 0, 0), FinalTime = new DateTime(2026, 12, 31, 23, 59, 58)
            });
            // The two packed times are read as uint32 at offsets 36 and 40.
            Assert.Equal(new[] { "26 12 11 0 0 0", "26 12 31 23 59 58" }, new[] { 36, 40 }.Select(at =>
            {
                uint t = BitConverter.ToUInt32(record, at);
                // Bits 25 and up hold the year (26), bits 21 to 24 the month minus 1, bits 16 to
                // 20 the day minus 1, bits 11 to 15 the hour, bits 5 to 10 the minute and bits 0
                // to 4 the seconds halved. Example: 58 seconds is stored as 29 and read back as
                // 58. Day 31 is stored as 30.
                return string.Join(" ", t >> 25, (t >> 21 & 0xF) + 1, (t >> 16 & 0x1F) + 1, t >> 11 & 0x1F, t >> 5 & 0x3F, (t & 0x1F) * 2);
            }));
        }

        /// <summary>
        /// The header and line sizes match the A009 and A008 rows for the same model in Downloads
        /// and RoundTrips: 40/20 for I15 and 60/16 for torvaTor.
        /// </summary>
        [Theory]
        [InlineData("I15", 40, 20)]
        [InlineData("torvaTor", 60, 16)]
        public void PromotionClearsThenSendsItsHeaderAndItsLines(string model, int headerSize, int lineSize)
        {
            using (Sim sim = new Sim(model))
            {
                AgentRun run = new AgentRun();
                run.Scale("S1", sim.Port, (ScaleTypeEnum)Enum.Parse(typeof(ScaleTypeEnum), model));
                run.Data("PROMO", new MT_CMD_A042
                {
                    SpecialNo = 7, SpecialText = "Weekend", Status = 1,
                    StartDate = new DateTime(2026, 12, 12), StartTime = new DateTime(1, 1, 1, 8, 0, 0),
                    EndDate = new DateTime(2026, 12, 13), EndTime = new DateTime(1, 1, 1, 20, 0, 0),
                    SpecialPlu = new[]
                    {
                        new SpecialPluDesc { DeptNo = 1, PluNo = 101, SpecialPrice = 9.9m, SpecialPrice2 = 8.8m, PrevPrice = 12.5m },
                        new SpecialPluDesc { DeptNo = 2, PluNo = 102, SpecialPrice = 4.5m, SpecialPrice2 = 4m, PrevPrice = 5m }
                    }
                });
                // A blank A008 is the upload slot that later receives the lines read back from the
                // scale.
                run.Data("ASK", new MT_CMD_A008());
                // The download runs before the upload, so the A008 upload reads the lines the A042
                // download has just written.
                run.Commands("S1", AgentRun.Command("DOWN", "MT_CMD_A042", ControlTypeEnum.Update, "PROMO"),
                    AgentRun.Command("UP", "MT_CMD_A008", ControlTypeEnum.All, "ASK"));
                run.Run();

                // The event string must match exactly, with all three counts.
                Assert.Contains("Complete S1 DOWN 1/5/0", run.Events);
                // Takes the first five A00x lines and keeps only the text before the first comma,
                // so a suffix like ", 2 held" does not affect the order check.
                string[] frames = sim.Lines.Where(l => l.StartsWith("cmd A00")).Select(l => l.Split(',')[0]).Take(5).ToArray();
                Assert.Equal(new[]
                {
                    "cmd A009 ctrl 0 clear 0 records", "cmd A008 ctrl 0 clear 0 records", "cmd A009 ctrl 1 write 1 x " + headerSize + " bytes",
                    "cmd A008 ctrl 1 write 1 x " + lineSize + " bytes", "cmd A008 ctrl 1 write 1 x " + lineSize + " bytes"
                }, frames);
                // After the second line is written, the Sim reports holding 2 lines, so neither
                // write replaced the other.
                Assert.Contains(sim.Lines, l => l.StartsWith("cmd A008 ctrl 1 write 1 x " + lineSize + " bytes, 2 held"));
                // The read-back is checked only on I15.
                if (model == "I15")
                {
                    MT_CMD_A008[] lines = run.Read<MT_CMD_A008>("ASK");
                    // Decimals are normalized, so 4.50 prints as "4.5" and 4.00 as "4", matching
                    // the expected strings.
                    Assert.Equal(new[] { "7 1 101 9.9 8.8 12.5", "7 2 102 4.5 4 5" }, lines.Select(l => string.Join(" ", l.SpecialNo, l.DeptNo, l.PluNo,
                        Norm(l.SpecialPrice.ToString()), Norm(l.SpecialPrice2.ToString()), Norm(l.PrevPrice.ToString()))));
                }
            }
        }
    }
}
