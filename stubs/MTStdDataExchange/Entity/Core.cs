// Stand-in for the maker's MTStdDataExchange library, which no registry serves: the entity classes,
// enums and XML files that GarsaVik reads and writes. Only the members that GarsaVik uses are here.
using System;

namespace MTStdDataExchange.Common
{
    // GarsaVik only names this namespace in using lines; a namespace exists for the compiler only with a type in it.
    internal static class NamespaceMarker
    {
    }
}

namespace MTStdDataExchange.Entity
{
    public class MTStdData
    {
    }

    public class MTStdScaleInfo : MTStdData
    {
        public string DeviceID { get; set; } = "";
        public int ScaleID { get; set; }
        public ScaleTypeEnum ScaleType { get; set; }
        public string NetworkIPAddress { get; set; } = "";
        public int NetworkPort { get; set; }
        public string CODName { get; set; } = "";
        public string ScaleCommType { get; set; } = "";
    }

    public class MTStdCommand : MTStdData
    {
        public string CommandID { get; set; } = "";
        public string CommandText { get; set; } = "";
        public ControlTypeEnum Control { get; set; }
        public int DecimalDigits { get; set; }
        public string MTDataGuid { get; set; } = "";
        public string Format { get; set; } = "";
        public bool IsClearData { get; set; }
    }

    public class MT_SCALE_ALL
    {
        public MTStdScaleInfo[] Items { get; set; } = new MTStdScaleInfo[0];
    }

    public class MT_CMD_ALL
    {
        public MTStdCommand[] Items { get; set; } = new MTStdCommand[0];
    }

    public class MT_CMD_Data<T> where T : MTStdData
    {
        public T[] Items { get; set; } = new T[0];
    }

    /// <summary>
    /// Scale models: one per converter family (1..255, sent in bits 4-11 of a frame's control word),
    /// and network devices from 9000 up, which are only pinged.
    /// </summary>
    public enum ScaleTypeEnum : ushort
    {
        bPro = 1,
        I15 = 2,
        RL00 = 3,
        torvaTor = 4,
        Cloth8442 = 5,
        NetDevice = 9000
    }

    /// <summary>
    /// Command controls. The low nibble goes on the wire: 0 clear, 1-3 write, 4 delete, 8 read.
    /// A and J are the short names of Update and ClearAndUpdate.
    /// </summary>
    public enum ControlTypeEnum
    {
        DeleteAll = 0x00,
        Update = 0x01,
        A = 0x01,
        ClearAndUpdate = 0x02,
        J = 0x02,
        New = 0x03,
        Delete = 0x04,
        All = 0x08,
        C = 0x0C,
        CMD_Delete = 0x10,
        CMD_Update = 0x11,
        Deleted = 0x13,
        Date = 0x18,
        CleanStore = 0x20,
        MemWrite = 0x21,
        Updated = 0x23,
        Flag1 = 0x28,
        NotKnow = 0x33,
        Flag2 = 0x38,
        None = 0x43,
        UnRead = 0x48,
        GLimitRead = 0x58,
        I081ExtDataUpload = 0x68,
        I093ExtDataUpload = 0x78,
        I081ExtDataDownload = 0x88,
        I093ExtDataDownload = 0x98
    }

    public enum ETFontSizeEnum
    {
        ESE_N = 0
    }

    public enum PLUCountTypeEnum
    {
        Normal = 0,
        Piece = 1,
        wupin = 1,
        _Weight = 2,
        Auto = 3
    }

    public enum PLUDescTypeEnum
    {
        Cashier, Print, Root, MenuLevel1, MenuLevel2, _POST_NAME1, CN, EN, Commodity, Line1
    }

    public enum PLULabelEnum
    {
        Cashier, fixlabel, FormatNo, _POST_LABEL_NO1, One, Two, MainLabel, Offset
    }

    public enum PLUPriceTypeEnum
    {
        Cashier, Price1, Price, _POST_PRICE1, Unit1, Unit2, UnitPrice, Deposit, Rebate, Discount
    }

    /// <summary>
    /// 0 priced by weight, 1 priced by count; the other names are the models' own words for the two.
    /// </summary>
    public enum PriceMethodEnum
    {
        Weight = 0,
        ByWeight = 0,
        Value = 0,
        KGPrice = 0,
        PME_ByWeight = 0,
        _UNITPRICE = 0,
        Count = 1,
        ByAmount = 1,
        CNTPrice = 1,
        PME_ByCount = 1,
        PerItem = 1,
        _TOTALPRICE = 1
    }

    public enum PrintOutEnum
    {
        _PRINT_BW, _PRINT_FLAG, One, Two, Three
    }

    public enum PrintOutValueEnum
    {
        Disable = 0,
        _NONE = 0,
        _BLACK = 1
    }

    public enum PaperTypeEnum : byte
    {
        Ticket = 0,
        Label = 1
    }

    public enum PasswordTypeEnum
    {
        Report = 0,
        Return = 1
    }

    public enum PromPartEnum
    {
        Part0 = 0, Part1 = 1, Part2 = 2, Part3 = 3, Part4 = 4, Part5 = 5
    }
}
