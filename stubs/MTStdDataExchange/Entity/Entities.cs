// Stand-in for the maker's MTStdDataExchange library: the command entities and their helper classes.
using System;

namespace MTStdDataExchange.Entity
{
    public class MT_CMD_A001 : MTStdData
    {
        public int BackwardOrder { get; set; }
        public int BestDate { get; set; }
        public int ByCount { get; set; }
        public bool ChangePrice { get; set; }
        public PLUCountTypeEnum CountType { get; set; }
        public int DepartNo { get; set; }
        public bool Discount { get; set; }
        public int ETNo { get; set; }
        public decimal FixWeight { get; set; }
        public int GroupNo { get; set; }
        public string ItemNo { get; set; } = "";
        public PLULabel[] LabelNo { get; set; } = new PLULabel[0];
        public DateTime MFDate { get; set; }
        public int NFNo { get; set; }
        public PLUDesc[] PLUName { get; set; } = new PLUDesc[0];
        public int PLUNo { get; set; }
        public PLUPrice[] Price { get; set; } = new PLUPrice[0];
        public int PriceLimit { get; set; }
        public PriceMethodEnum PriceMethod { get; set; }
        public int PriceRuleNo { get; set; }
        public PLUPrintOut[] PrintOut { get; set; } = new PLUPrintOut[0];
        public bool RETRO { get; set; }
        public int SANo { get; set; }
        public int SafeHanding { get; set; }
        public int SellDate { get; set; }
        public DateTime SpEndTime { get; set; }
        public int SpMode { get; set; }
        public decimal SpPrice { get; set; }
        public DateTime SpStartTime { get; set; }
        public int StoreLogoID { get; set; }
        public int TareNo { get; set; }
        public string Unit { get; set; } = "";
    }

    public class MT_CMD_A002 : MTStdData
    {
        public ExtraText[] ET { get; set; } = new ExtraText[0];
        public int ETNo { get; set; }
    }

    public class MT_CMD_A004 : MTStdData
    {
        public PasswordTypeEnum TypeID { get; set; }
        public string TypeValue { get; set; } = "";
    }

    public class MT_CMD_A005 : MTStdData
    {
        public string RunningText { get; set; } = "";
    }

    public class MT_CMD_A006 : MTStdData
    {
        public int AdvNo { get; set; }
        public string AdvText { get; set; } = "";
    }

    public class MT_CMD_A007 : MTStdData
    {
        public int ByMaxOpt { get; set; }
        public int Discount { get; set; }
        public int Fg { get; set; }
        public int Min { get; set; }
        public int Pl { get; set; }
        public int R { get; set; }
        public int ST { get; set; }
        public int X { get; set; }
    }

    public class MT_CMD_A008 : MTStdData
    {
        public short DeptNo { get; set; }
        public int PluNo { get; set; }
        public decimal PrevPrice { get; set; }
        public short SpecialNo { get; set; }
        public decimal SpecialPrice { get; set; }
        public decimal SpecialPrice2 { get; set; }
    }

    public class MT_CMD_A009 : MTStdData
    {
        public DateTime EndDateTime { get; set; }
        public short SpecialNo { get; set; }
        public string SpecialText { get; set; } = "";
        public DateTime StartDateTime { get; set; }
        public int Status { get; set; }
    }

    public class MT_CMD_A011 : MTStdData
    {
        public int StoreAlign { get; set; }
        public short StoreAttribute { get; set; }
        public int StoreFont { get; set; }
        public string StoreName { get; set; } = "";
        public int StoreNo { get; set; }
    }

    public class MT_CMD_A012 : MTStdData
    {
        public string Password { get; set; } = "";
        public string VendorName { get; set; } = "";
        public int VendorNo { get; set; }
    }

    public class MT_CMD_A013 : MTStdData
    {
        public bool AdjustTime { get; set; }
        public DateTime CurrentTime { get; set; }
    }

    public class MT_CMD_A014 : MTStdData
    {
        public string Barcodeformat { get; set; } = "";
        public int Barcodeno { get; set; }
        public int Barcodetype { get; set; }
        public int Count { get; set; }
        public int Itemno { get; set; }
        public int Parity { get; set; }
        public int Price { get; set; }
        public int Total { get; set; }
        public int Weight { get; set; }
    }

    public class MT_CMD_A015 : MTStdData
    {
        public int LabelDefNo { get; set; }
        public int LabelNo { get; set; }
    }

    public class MT_CMD_A016 : MTStdData
    {
        public int Day { get; set; }
        public LabelRsp LabelData { get; set; } = new LabelRsp();
        public int Rep { get; set; }
        public TicketRsp TicketData { get; set; } = new TicketRsp();
    }

    public class MT_CMD_A018 : MTStdData
    {
        public int Day { get; set; }
        public PromPartEnum Part { get; set; }
        public int PluNo { get; set; }
        public PromReportData PromReportData { get; set; } = new PromReportData();
        public int TotalPrice { get; set; }
    }

    public class MT_CMD_A019 : MTStdData
    {
        public uint FlowNr { get; set; }
        public TradeDetails[] TradeDetails { get; set; } = new TradeDetails[0];
        public TradeSubTotal TradeSubTotal { get; set; } = new TradeSubTotal();
    }

    public class MT_CMD_A020 : MTStdData
    {
        public uint FlowNr { get; set; }
        public TradeDetails[] TradeDetails { get; set; } = new TradeDetails[0];
        public TradeSubTotal TradeSubTotal { get; set; } = new TradeSubTotal();
    }

    public class MT_CMD_A021 : MTStdData
    {
        public int ScaleNo { get; set; }
    }

    public class MT_CMD_A024 : MTStdData
    {
        public int Day { get; set; }
        public int Part { get; set; }
        public int PluNo { get; set; }
        public VRReportData ReportData { get; set; } = new VRReportData();
    }

    public class MT_CMD_A025 : MTStdData
    {
        public WeekReportData ReportData { get; set; } = new WeekReportData();
        public int Week { get; set; }
    }

    public class MT_CMD_A026 : MTStdData
    {
        public int Month { get; set; }
        public MonthReportData ReportData { get; set; } = new MonthReportData();
    }

    public class MT_CMD_A027 : MTStdData
    {
        public YearReportData ReportData { get; set; } = new YearReportData();
        public int Year { get; set; }
    }

    public class MT_CMD_A028 : MTStdData
    {
        public int TraceNo { get; set; }
        public string TraceText { get; set; } = "";
    }

    public class MT_CMD_A029 : MTStdData
    {
        public int FormatNo { get; set; }
        public string FormatText { get; set; } = "";
    }

    public class MT_CMD_A030 : MTStdData
    {
        public int FundRate { get; set; }
        public int MagicID { get; set; }
        public string Password { get; set; } = "";
        public int PileRate { get; set; }
        public int ProductID { get; set; }
        public VipLevelInfo[] VipLevel { get; set; } = new VipLevelInfo[0];
    }

    public class MT_CMD_A032 : MTStdData
    {
        public string CodePassword { get; set; } = "";
    }

    public class MT_CMD_A033 : MTStdData
    {
        public int BRamBlockNo { get; set; }
        public byte[] BRamData { get; set; } = new byte[0];
    }

    public class MT_CMD_A035 : MTStdData
    {
        public string Accuracy { get; set; } = "";
        public string AppVer { get; set; } = "";
        public int Day { get; set; }
        public int DepId { get; set; }
        public string ErrorLog { get; set; } = "";
        public int LabelFormat { get; set; }
        public int LabelPrintQtyBak { get; set; }
        public int LabelPrintQtyTady { get; set; }
        public int Month { get; set; }
        public int PhysicalMem { get; set; }
        public int PluQty { get; set; }
        public int Roundtype { get; set; }
        public string ScaleDetail { get; set; } = "";
        public int ScaleId { get; set; }
        public int UnusedMem { get; set; }
        public int Year { get; set; }
    }

    public class MT_CMD_A036 : MTStdData
    {
        public short Discount { get; set; }
        public ushort DiscountID { get; set; }
    }

    public class MT_CMD_A038 : MTStdData
    {
        public string Password { get; set; } = "";
        public int PasswordType { get; set; }
        public int SubCode { get; set; }
    }

    public class MT_CMD_A039 : MTStdData
    {
        public int TraceNo { get; set; }
        public string TraceText { get; set; } = "";
    }

    public class MT_CMD_A041 : MTStdData
    {
        public int FormatNo { get; set; }
        public string FormatText { get; set; } = "";
    }

    public class MT_CMD_A042 : MTStdData
    {
        public DateTime EndDate { get; set; }
        public DateTime EndTime { get; set; }
        public short SpecialNo { get; set; }
        public SpecialPluDesc[] SpecialPlu { get; set; } = new SpecialPluDesc[0];
        public string SpecialText { get; set; } = "";
        public DateTime StartDate { get; set; }
        public DateTime StartTime { get; set; }
        public int Status { get; set; }
    }

    public class MT_CMD_A043 : MTStdData
    {
        public int PluNo { get; set; }
        public decimal Price { get; set; }
    }

    public class MT_CMD_A045 : MTStdData
    {
        public int Attribute { get; set; }
        public int ID { get; set; }
        public string Name { get; set; } = "";
    }

    public class MT_CMD_A047 : MTStdData
    {
        public int ChangePriceNr { get; set; }
        public DateTime ChangeTime { get; set; }
        public int PluNo { get; set; }
        public decimal Price { get; set; }
        public int Status { get; set; }
    }

    public class MT_CMD_A048 : MTStdData
    {
        public int DeptNr { get; set; }
        public int KeyNr { get; set; }
        public int Level { get; set; }
        public int PluNo { get; set; }
    }

    public class MT_CMD_A049 : MTStdData
    {
        public short Attribute { get; set; }
        public string Code { get; set; } = "";
        public string Name { get; set; } = "";
    }

    public class MT_CMD_A050 : MTStdData
    {
        public string OtherInfo { get; set; } = "";
        public int ScaleNo { get; set; }
        public ScaleTypeEnum ScaleType { get; set; }
    }

    public class MT_CMD_A055 : MTStdData
    {
        public DateTime BeginDate { get; set; }
        public decimal Condition { get; set; }
        public PromotionGroup[] ConditionGroup { get; set; } = new PromotionGroup[0];
        public int ConditionType { get; set; }
        public DateTime EndDate { get; set; }
        public int ID { get; set; }
        public decimal Result { get; set; }
        public int ResultLimit { get; set; }
        public int ResultType { get; set; }
    }

    public class MT_CMD_A056 : MTStdData
    {
        public string LabelFilePath { get; set; } = "";
        public byte LabelNo { get; set; }
    }

    public class MT_CMD_C001 : MTStdData
    {
        public ushort BestDate { get; set; }
        public bool ChangePrice { get; set; }
        public bool Discount { get; set; }
        public int ETNo { get; set; }
        public decimal FixWeight { get; set; }
        public ushort GroupNo { get; set; }
        public string ItemNo { get; set; } = "";
        public PLULabel[] LabelNo { get; set; } = new PLULabel[0];
        public ushort NFNo { get; set; }
        public PLUDesc[] PLUName { get; set; } = new PLUDesc[0];
        public int PLUNo { get; set; }
        public PLUPrice[] Price { get; set; } = new PLUPrice[0];
        public PriceMethodEnum PriceMethod { get; set; }
        public PLUPrintOut[] PrintOut { get; set; } = new PLUPrintOut[0];
        public ushort SANo { get; set; }
        public ushort SellDate { get; set; }
        public int TareNo { get; set; }
    }

    public class MT_CMD_C002 : MTStdData
    {
        public int ID { get; set; }
        public string Name { get; set; } = "";
    }

    public class MT_CMD_C003 : MTStdData
    {
        public string ICCardNo { get; set; } = "";
        public string ShopName { get; set; } = "";
        public int ShopNo { get; set; }
    }

    public class MT_CMD_C006 : MTStdData
    {
        public int DeptNo { get; set; }
        public int TraceNo { get; set; }
        public string TraceText { get; set; } = "";
    }

    public class MT_CMD_C007 : MTStdData
    {
        public string AbattoirNo { get; set; } = "";
        public int AllowSale { get; set; }
        public string Area { get; set; } = "";
        public string BatchNo { get; set; } = "";
        public string Description { get; set; } = "";
        public int DrifRate { get; set; }
        public DateTime FinalTime { get; set; }
        public DateTime GenerateTime { get; set; }
        public int ID { get; set; }
        public int PluNo { get; set; }
        public string ProductCode { get; set; } = "";
        public decimal SaleWeight { get; set; }
        public int Saledays { get; set; }
        public string TraceNo { get; set; } = "";
        public int TranceNoGroup { get; set; }
        public decimal Weight { get; set; }
    }

    public class MT_CMD_C008 : MTStdData
    {
        public string ShopName { get; set; } = "";
        public string ShopNo { get; set; } = "";
    }

    public class MT_CMD_C011 : MTStdData
    {
        public int WeightControl { get; set; }
    }

    public class MT_CMD_C014 : MTStdData
    {
        public int BackwordNr { get; set; }
        public DateTime InDate { get; set; }
        public int PluNo { get; set; }
        public int SellPercent { get; set; }
    }

    public class MT_CMD_C015 : MTStdData
    {
        public string Code { get; set; } = "";
        public string Description { get; set; } = "";
    }

    public class MT_CMD_C016 : MTStdData
    {
        public int FlowNo { get; set; }
    }

    public class MT_CMD_C020 : MTStdData
    {
        public string BatchNo { get; set; } = "";
        public int Flag { get; set; }
    }

    public class ExtraText
    {
        public int ETFieldID { get; set; }
        public ETFontSizeEnum ETFont { get; set; }
        public string ETText { get; set; } = "";
    }

    public class LabelRsp
    {
        public int Day { get; set; }
        public LabelsData Label { get; set; } = new LabelsData();
        public int Month { get; set; }
        public PaperTypeEnum PaperType { get; set; }
        public int Year { get; set; }
    }

    public class LabelsData
    {
        public SalesData ByCount { get; set; } = new SalesData();
        public SalesData ByLarge { get; set; } = new SalesData();
        public SalesData ByWeight { get; set; } = new SalesData();
        public SalesData Disc { get; set; } = new SalesData();
        public SalesData DiscPer { get; set; } = new SalesData();
        public int Labels { get; set; }
        public SalesData ModiPrice { get; set; } = new SalesData();
        public SalesData NoPluSales { get; set; } = new SalesData();
        public SalesData PluSales { get; set; } = new SalesData();
        public SalesData TotalDisc { get; set; } = new SalesData();
        public SalesData TotalDiscPer { get; set; } = new SalesData();
        public SalesData TotalRound { get; set; } = new SalesData();
        public SalesData Voids { get; set; } = new SalesData();
    }

    public class MonthReportData
    {
        public int Day { get; set; }
        public int Month { get; set; }
        public ReportItem[] MonthData { get; set; } = new ReportItem[0];
        public PaperTypeEnum PaperType { get; set; }
        public int Year { get; set; }
    }

    public class PLUDesc
    {
        public PLUDescTypeEnum TypeID { get; set; }
        public string TypeValue { get; set; } = "";
    }

    public class PLULabel
    {
        public PLULabelEnum TypeID { get; set; }
        public int TypeValue { get; set; }
    }

    public class PLUPrice
    {
        public PLUPriceTypeEnum TypeID { get; set; }
        public decimal TypeValue { get; set; }
    }

    public class PLUPrintOut
    {
        public PrintOutEnum TypeID { get; set; }
        public PrintOutValueEnum TypeValue { get; set; }
    }

    public class PluSalesData
    {
        public SalesData PluData { get; set; } = new SalesData();
        public string PluName { get; set; } = "";
        public PriceMethodEnum PriceMethod { get; set; }
    }

    public class PromData
    {
        public decimal PromRat { get; set; }
        public decimal Sum { get; set; }
    }

    public class PromReportData
    {
        public int Day { get; set; }
        public int Month { get; set; }
        public PaperTypeEnum PaperType { get; set; }
        public PluSalesData[] PluData { get; set; } = new PluSalesData[0];
        public int PluNo { get; set; }
        public int TotalPrice { get; set; }
        public int Year { get; set; }
    }

    public class PromotionGroup
    {
        public int PluNo { get; set; }
    }

    public class ReportItem
    {
        public decimal LastValues { get; set; }
        public string Name { get; set; } = "";
        public decimal ThisValues { get; set; }
    }

    public class SalesData
    {
        public decimal Counts { get; set; }
        public decimal Sum { get; set; }
    }

    public class SpecialPluDesc
    {
        public short DeptNo { get; set; }
        public int PluNo { get; set; }
        public decimal PrevPrice { get; set; }
        public decimal SpecialPrice { get; set; }
        public decimal SpecialPrice2 { get; set; }
    }

    public class TicketRsp
    {
        public int Day { get; set; }
        public int Month { get; set; }
        public PaperTypeEnum PaperType { get; set; }
        public TicketsData Ticket { get; set; } = new TicketsData();
        public int Year { get; set; }
    }

    public class TicketsData
    {
        public SalesData Awards { get; set; } = new SalesData();
        public SalesData ByCount { get; set; } = new SalesData();
        public SalesData ByLarge { get; set; } = new SalesData();
        public SalesData ByWeight { get; set; } = new SalesData();
        public SalesData Disc { get; set; } = new SalesData();
        public SalesData DiscPer { get; set; } = new SalesData();
        public SalesData DrawAwards { get; set; } = new SalesData();
        public SalesData ModiPrice { get; set; } = new SalesData();
        public SalesData NoPluSales { get; set; } = new SalesData();
        public SalesData NoPrinted { get; set; } = new SalesData();
        public SalesData[] PayType { get; set; } = new SalesData[0];
        public SalesData PluSales { get; set; } = new SalesData();
        public SalesData Printed { get; set; } = new SalesData();
        public PromData PromTotal { get; set; } = new PromData();
        public SalesData Refuses { get; set; } = new SalesData();
        public int Taxs { get; set; }
        public int Ticket { get; set; }
        public SalesData TotalDisc { get; set; } = new SalesData();
        public SalesData TotalDiscPer { get; set; } = new SalesData();
        public SalesData TotalRound { get; set; } = new SalesData();
        public SalesData Voids { get; set; } = new SalesData();
    }

    public class TradeDetails
    {
        public string ArticleName { get; set; } = "";
        public string ArticleNo { get; set; } = "";
        public string BatchNo { get; set; } = "";
        public short BedMode { get; set; }
        public short BedSubMode { get; set; }
        public int ByCount { get; set; }
        public int Cash { get; set; }
        public int Cheque { get; set; }
        public int Count { get; set; }
        public int CreditCard { get; set; }
        public decimal CurrentPrice { get; set; }
        public short DepartNo { get; set; }
        public int Discount { get; set; }
        public int DiscountRate { get; set; }
        public string DocNo { get; set; } = "";
        public decimal FixWeight { get; set; }
        public uint FlowID { get; set; }
        public int FlowNr { get; set; }
        public int GroupNo { get; set; }
        public decimal OldPrice { get; set; }
        public int PaperType { get; set; }
        public int Payment { get; set; }
        public int PluNo { get; set; }
        public int PluType { get; set; }
        public PriceMethodEnum PriceMethod { get; set; }
        public decimal PricePercent { get; set; }
        public decimal PriceSharp { get; set; }
        public int PriceType { get; set; }
        public int ScaleNo { get; set; }
        public int SellType { get; set; }
        public int Seller { get; set; }
        public int SeqNr { get; set; }
        public string ShopNum { get; set; } = "";
        public int Tare { get; set; }
        public short TareType { get; set; }
        public short Taxs { get; set; }
        public decimal TotalPrice { get; set; }
        public decimal TotalPriceCut { get; set; }
        public decimal TotalPricePercent { get; set; }
        public decimal TotalPriceRound { get; set; }
        public decimal TotalPriceSharp { get; set; }
        public string TraceCode { get; set; } = "";
        public DateTime TradeTime { get; set; }
        public string VIPCardNr { get; set; } = "";
        public int VIPNr { get; set; }
        public int Voucher { get; set; }
        public decimal Weight { get; set; }
    }

    public class TradeSubTotal
    {
        public short BedMode { get; set; }
        public short BedSubMode { get; set; }
        public int CardNr1 { get; set; }
        public int CardNr2 { get; set; }
        public int Cash { get; set; }
        public decimal CashSum { get; set; }
        public int Cheque { get; set; }
        public int CreditCard { get; set; }
        public short DepartNo { get; set; }
        public int Discount { get; set; }
        public int DiscountRate { get; set; }
        public string ECardNo { get; set; } = "";
        public uint FlowID { get; set; }
        public int FlowNr { get; set; }
        public decimal NoCashSum { get; set; }
        public int NoCashSumFlag { get; set; }
        public int Payment { get; set; }
        public short Reserved1 { get; set; }
        public int Reserved2 { get; set; }
        public int ScaleNo { get; set; }
        public int SellType { get; set; }
        public int Seller { get; set; }
        public int SeqNr { get; set; }
        public decimal SubNoCashSum1 { get; set; }
        public decimal SubNoCashSum2 { get; set; }
        public decimal SubNoCashSum3 { get; set; }
        public decimal SubNoCashSum4 { get; set; }
        public decimal SubNoCashSum5 { get; set; }
        public decimal SubNoCashSum6 { get; set; }
        public decimal SubNoCashSum7 { get; set; }
        public decimal SubNoCashSum8 { get; set; }
        public decimal SubNoCashSum9 { get; set; }
        public short Taxs { get; set; }
        public decimal TotDisSum { get; set; }
        public decimal TotalPrice { get; set; }
        public decimal TotalPriceCut { get; set; }
        public decimal TotalPricePercent { get; set; }
        public decimal TotalPriceRound { get; set; }
        public decimal TotalPriceSharp { get; set; }
        public DateTime TradeTime { get; set; }
        public string VIPCardNr { get; set; } = "";
        public int VipNr { get; set; }
        public int VipTotalDot { get; set; }
        public int VipVoidDot { get; set; }
        public int Voucher { get; set; }
    }

    public class VRReportData
    {
        public int Day { get; set; }
        public int Month { get; set; }
        public PaperTypeEnum PaperType { get; set; }
        public PluSalesData[] PluData { get; set; } = new PluSalesData[0];
        public int PluNo { get; set; }
        public int Totaldisc { get; set; }
        public int Year { get; set; }
    }

    public class VipLevelInfo
    {
        public int CardLevel { get; set; }
        public int Count { get; set; }
        public int DisRate { get; set; }
        public decimal Sum { get; set; }
    }

    public class WeekReportData
    {
        public int Day { get; set; }
        public int Month { get; set; }
        public PaperTypeEnum PaperType { get; set; }
        public ReportItem[] WeekData { get; set; } = new ReportItem[0];
        public int Year { get; set; }
    }

    public class YearReportData
    {
        public int Day { get; set; }
        public int Month { get; set; }
        public PaperTypeEnum PaperType { get; set; }
        public int Year { get; set; }
        public ReportItem[] YearData { get; set; } = new ReportItem[0];
    }
}
