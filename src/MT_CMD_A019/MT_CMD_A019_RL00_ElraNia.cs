/*
 * Reads sales transaction records one at a time and builds the requests for them. Writing puts the
 * flow number to fetch into an 8-byte request. Reading checks the reply with VerifyData, rejects
 * bodies shorter than 108 bytes, and unpacks one TradeDetails. It then sets NextData to FlowID
 * minus 1, so successive reads move downward through flow IDs. Delete sends the FlowID of the last
 * detail, and DeleteAll returns 8 zero bytes.
 */
using System;
using System.Text;
using System.Globalization;

using GarsaVik;
using MTStdDataExchange.Entity;

namespace GarsaVik.MT_CMD_A019
{ 
	using MTStdDataExchange.Entity;

	/// <summary>
	/// Summary description for MT_CMD_A019_RL00_ElraNia.
	/// </summary>
	internal class MT_CMD_A019_RL00_ElraNia : AbstractConvertScaleData<MT_CMD_A019>
	{
        public MT_CMD_A019_RL00_ElraNia(MTStdScaleInfo scaleInfo, MTStdCommand command) : base(scaleInfo, command)
        {
        }

        public override byte[] ConvertData(MT_CMD_A019 scaledata, ref TransferDataParams<MT_CMD_A019> transferParam)
        {
            byte[] buffer = new byte[8];
            if (scaledata == null) return buffer;

            // uint.MaxValue is replaced by 0x0FFFFFFF before being written, and the caller's
            // object is changed in place. Only bytes 0 to 3 are filled; 4 to 7 stay zero.
            if (scaledata.FlowNr == uint.MaxValue)
            {
                scaledata.FlowNr = 0x0FFFFFFF;
            }

            System.BitConverter.GetBytes(scaledata.FlowNr).CopyTo(buffer, 0);

            return buffer;
        }

        public override MT_CMD_A019 ConvertData(byte[] scaledata, int size, ref TransferDataParams<MT_CMD_A019> transferParam)
        {
            // These settings are handed to VerifyData by ref: at most one record per reply and NF
            // as the finish code.
            transferParam.MaxDataCount = 1;
            transferParam.FinishChar = (short)ResponseEnum.NF;
            transferParam.DataLength = 0;

            byte[] data;
            VerifyResult vResult = VerifyData(scaledata, size, out data, ref transferParam);
            if (vResult == VerifyResult.Finished)
            {
                transferParam.NextData = null;
                transferParam.Finished = true;
                return null;
            }
            if (vResult != VerifyResult.OK)
            {
                transferParam.Finished = false;
                return null;
            }
            if (data.Length < 108)
            {
                transferParam.Finished = false;
                return null;
            }


            MT_CMD_A019 TradeData = new MT_CMD_A019();
            TradeData.TradeSubTotal = new TradeSubTotal();
            TradeData.TradeDetails = new TradeDetails[0];

            // The high 16 bits hold the flow number and the low 16 bits hold the sequence number.
            // For example, 0x00050003 gives FlowNr 5 and SeqNr 3.
            uint FlowID = System.BitConverter.ToUInt32(data, 0);

            TradeData.FlowNr = FlowID >> 16;

            // This replaces the objects created just above and leaves room for exactly one detail.
            TradeData.TradeSubTotal = new TradeSubTotal();
            TradeData.TradeDetails = new TradeDetails[1];
            TradeDetails detail = new TradeDetails();

            detail.FlowID = FlowID;
            detail.FlowNr = (int)(FlowID >> 16);
            detail.SeqNr = (int)FlowID & 0xFFFF;

            detail.PluNo = System.BitConverter.ToInt32(data, 4);
            // ArticleNo keeps any NUL padding, while ArticleName is cut at its first NUL.
            detail.ArticleNo = System.Text.Encoding.Default.GetString(data, 8, 13);
            detail.ArticleName = System.Text.Encoding.Default.GetString(data, 21, 28);
            if (detail.ArticleName.IndexOf("\0") >= 0) detail.ArticleName = detail.ArticleName.Substring(0, detail.ArticleName.IndexOf("\0"));

            // Prices are scaled integers divided by 10 to the power of DecimalDigits.
            detail.OldPrice = (decimal)System.BitConverter.ToInt32(data, 50) / (decimal)Math.Pow(10, this.Command.DecimalDigits);
            detail.CurrentPrice = (decimal)System.BitConverter.ToInt32(data, 54) / (decimal)Math.Pow(10, this.Command.DecimalDigits);
            detail.Weight = Utility.TransWeight(System.BitConverter.ToInt32(data, 58), 1d);

            detail.TotalPrice = (decimal)System.BitConverter.ToInt32(data, 62) / (decimal)Math.Pow(10, this.Command.DecimalDigits);
            int pricemethod = System.BitConverter.ToInt16(data, 66);
            // Code 51 means count pricing, and any other value is treated as weight. For count
            // pricing, the same four bytes at 58 are re-read as Count and Weight is set to zero.
            detail.PriceMethod = pricemethod == 51 ? PriceMethodEnum.Count : PriceMethodEnum.Weight;
            if (detail.PriceMethod == PriceMethodEnum.Count)
            {
                detail.Count = System.BitConverter.ToInt32(data, 58);
                detail.Weight = 0;
            }
            // The text is byte 70, byte 69 and byte 68 joined by dashes, then bytes 71 to 73
            // joined by colons, parsed with zh-CN culture. If parsing fails the result is
            // DateTime.MinValue.
            IFormatProvider format = new CultureInfo("zh-CN", false);

            string TradeTime = data[70].ToString() + "-" + data[69].ToString() + "-" + data[68].ToString();
            TradeTime += " " + data[71].ToString() + ":" + data[72].ToString() + ":" + data[73].ToString();
            DateTime time;
            if (!DateTime.TryParse(TradeTime, format, DateTimeStyles.None, out time)) time = DateTime.MinValue; 
            detail.TradeTime = time;

            detail.Seller = System.BitConverter.ToInt16(data, 74);
            detail.ScaleNo = System.BitConverter.ToInt16(data, 76);
            detail.SellType = System.BitConverter.ToInt16(data, 78);
            detail.PluType = data[80];
            detail.PaperType = data[81];
            detail.ShopNum = System.Text.Encoding.Default.GetString(data, 82, 6);
            // The test is > 0, so a field whose first byte is NUL keeps its full length. TraceCode
            // is handled the same way.
            if (detail.ShopNum.IndexOf("\0") > 0) detail.ShopNum = detail.ShopNum.Substring(0, detail.ShopNum.IndexOf("\0"));
            detail.TraceCode = System.Text.Encoding.Default.GetString(data, 88, 20);
            if (detail.TraceCode.IndexOf("\0") > 0) detail.TraceCode = detail.TraceCode.Substring(0, detail.TraceCode.IndexOf("\0"));

            TradeData.TradeDetails[0] = detail;

            transferParam.NextData = new MT_CMD_A019();
            // NextData holds the whole FlowID minus 1, not the shifted flow number. For example,
            // 0x00050003 leads to 0x00050002.
            transferParam.NextData.FlowNr = FlowID-1;
            transferParam.Finished = false;

            return TradeData;
        }

        /// <summary>
        /// Only the FlowID of the last detail is sent. An empty TradeDetails array sends 0.
        /// </summary>
        public override byte[] Delete(MT_CMD_A019 scaledata, int from, int to)
        {
            byte[] buffer = new byte[4];

            uint FlowID = 0;
            foreach (TradeDetails detail in scaledata.TradeDetails)
            {
                FlowID = detail.FlowID;
            }
            System.BitConverter.GetBytes(FlowID).CopyTo(buffer, 0);

            return buffer;
        }

        public override byte[] DeleteAll()
        {
            byte[] buffer = new byte[8];
            buffer.Initialize();
            return buffer;
        }
	}
}
