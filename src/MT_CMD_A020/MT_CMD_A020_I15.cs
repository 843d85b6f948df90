/*
 * Reads sales transaction records from the scale one 102-byte record at a time and groups them
 * into whole transactions. The first 4 bytes of each record hold the flow number in the high 16
 * bits and a sequence number in the low 16 bits. Byte 83 decides whether the rest is one item line
 * or the subtotal. DataProcess buffers records that share a flow number and passes ArrangeData's
 * merged transaction to the caller when sequence 1 arrives or the flow number changes.
 * PrepareDeleteData rebuilds the record keys of a merged transaction.
 */
using System;
using System.Collections.Generic;
using System.Text;

using PRIRONOR.Framework.LogManager;

using MTStdDataExchange;
using MTStdDataExchange.Entity;

namespace GarsaVik.MT_CMD_A020
{
    internal class MT_CMD_A020_I15 : AbstractConvertScaleData<MTStdDataExchange.Entity.MT_CMD_A020>
    {
        public MT_CMD_A020_I15(MTStdScaleInfo scaleInfo,
                 MTStdCommand command)
            : base(scaleInfo, command)
        {
        }

        #region AbstractConvertScaleData<MT_CMD_A020> 成员

        /// <summary>
        /// 转换数据为byte数组
        /// </summary>
        /// <param name="scaledata">数据</param>
        public override byte[] ConvertData(MTStdDataExchange.Entity.MT_CMD_A020 scaledata, ref TransferDataParams<MTStdDataExchange.Entity.MT_CMD_A020> transferParam)
        {
            // Request frame is 8 bytes with the requested FlowNr at offset 0; a null entity yields
            // all zeros.
            byte[] byts = new byte[8];
            if (scaledata == null)
            {
                return byts;
            }

            System.BitConverter.GetBytes(scaledata.FlowNr).CopyTo(byts, 0);
            return byts;
        }

        public override MTStdDataExchange.Entity.MT_CMD_A020 ConvertData(byte[] scaledata, int size, ref TransferDataParams<MTStdDataExchange.Entity.MT_CMD_A020> transferParam)
        {
            // Each reply carries a single record of 102 bytes.
            transferParam.MaxDataCount = 1;
            transferParam.FinishChar = (short)ResponseEnum.NF;
            transferParam.DataLength = 102;

            byte[] byts;
            VerifyResult vResult = this.VerifyData(scaledata, size, out byts, ref transferParam);
            if (vResult == VerifyResult.Finished)
            {
                transferParam.NextData = null;
                transferParam.Finished = true;
                return null;
            }
            else if (vResult != VerifyResult.OK)
            {
                transferParam.Finished = false;
                return null;
            }

            MTStdDataExchange.Entity.MT_CMD_A020 recvData = new MTStdDataExchange.Entity.MT_CMD_A020();
            recvData.TradeSubTotal = new TradeSubTotal();
            recvData.TradeDetails = new TradeDetails[0];
            // Combined key: for example, 0x00050003 splits into flow 5 and sequence 3.
            UInt32 recordNr = System.BitConverter.ToUInt32(byts, 0);
            recvData.FlowNr = recordNr >> 16;

            // A byte 83 of 1 marks a subtotal record, and any other value an item line; only one
            // of TradeDetails (length 1) or TradeSubTotal is filled, and the other keeps its empty
            // default.
            if (byts[83] != 1)
            {
                recvData.TradeDetails = new TradeDetails[1];
                TradeDetails tradeDetails = new TradeDetails();
                tradeDetails.FlowNr = (int)(recordNr >> 16);
                tradeDetails.SeqNr = (int)recordNr & 0x0000ffff;


                tradeDetails.PluNo = System.BitConverter.ToInt32(byts, 4);
                // ArticleNo is taken as 13 raw bytes and keeps any zero padding, whereas
                // ArticleName is trimmed of zero characters.
                tradeDetails.ArticleNo = System.Text.Encoding.Default.GetString(byts, 8, 13);
                tradeDetails.ArticleName = System.Text.Encoding.Default.GetString(byts, 21, 28).Trim('\0');
                // Money fields are integers scaled by 10^DecimalDigits: 1250 with 2 digits gives
                // 12.50.
                tradeDetails.OldPrice = System.BitConverter.ToInt32(byts, 50) / (decimal)Math.Pow(10, Command.DecimalDigits);
                tradeDetails.CurrentPrice = System.BitConverter.ToInt32(byts, 54) / (decimal)Math.Pow(10, Command.DecimalDigits);
                tradeDetails.Weight = Utility.TransWeight(System.BitConverter.ToInt32(byts, 58), 1.0);
                tradeDetails.TotalPrice = System.BitConverter.ToInt32(byts, 62) / (decimal)Math.Pow(10, Command.DecimalDigits);
                tradeDetails.Count = System.BitConverter.ToInt16(byts, 66);
                // A count of zero means pricing by weight; any other count means pricing by piece.
                tradeDetails.PriceMethod = tradeDetails.Count == 0 ? PriceMethodEnum.PME_ByWeight : PriceMethodEnum.PME_ByCount;
                System.IFormatProvider iFormat = new System.Globalization.CultureInfo("zh-CN", false);
                // The date is stored as day, month and year at bytes 68..70 and the time as hour,
                // minute and second at 71..73; the joined text is parsed with zh-CN rules, and
                // text that does not parse yields DateTime.MinValue.
                string strDate = byts[70].ToString() + "-" + byts[69].ToString() + "-" + byts[68].ToString();
                string strTime = strDate + " " + byts[71].ToString() + ":" + byts[72].ToString() + ":" + byts[73].ToString();
                DateTime dtDate;
                if (!System.DateTime.TryParse(strTime, iFormat, System.Globalization.DateTimeStyles.None, out dtDate))
                {
                    dtDate = System.DateTime.MinValue;
                }
                tradeDetails.TradeTime = dtDate;
                tradeDetails.Seller = System.BitConverter.ToInt16(byts, 74);
                tradeDetails.ScaleNo = System.BitConverter.ToInt16(byts, 76);
                tradeDetails.SellType = System.BitConverter.ToInt16(byts, 78);
                tradeDetails.PluType = byts[80];
                tradeDetails.PaperType = byts[81];
                tradeDetails.Discount = byts[82];
                tradeDetails.Payment = byts[83];
                tradeDetails.VIPNr = System.BitConverter.ToInt32(byts, 84);
                recvData.TradeDetails[0] = tradeDetails;
            }
            else
            {
                // The subtotal layout reads offsets 4..83 differently from the item layout and
                // adds VIP and reserved fields up to offset 101.
                recvData.TradeSubTotal.FlowNr = (int)(recordNr >> 16);
                recvData.TradeSubTotal.SeqNr = (int)recordNr & 0x0000FFFF;
                recvData.TradeSubTotal.TotalPrice = System.BitConverter.ToInt32(byts, 4) / (decimal)Math.Pow(10, Command.DecimalDigits);
                recvData.TradeSubTotal.ECardNo = System.Text.Encoding.Default.GetString(byts, 8, 10);
                recvData.TradeSubTotal.SubNoCashSum1 = System.BitConverter.ToInt32(byts, 18) / (decimal)Math.Pow(10, Command.DecimalDigits);
                recvData.TradeSubTotal.SubNoCashSum2 = System.BitConverter.ToInt32(byts, 22) / (decimal)Math.Pow(10, Command.DecimalDigits);
                recvData.TradeSubTotal.SubNoCashSum3 = System.BitConverter.ToInt32(byts, 26) / (decimal)Math.Pow(10, Command.DecimalDigits);
                recvData.TradeSubTotal.SubNoCashSum4 = System.BitConverter.ToInt32(byts, 30) / (decimal)Math.Pow(10, Command.DecimalDigits);
                recvData.TradeSubTotal.SubNoCashSum5 = System.BitConverter.ToInt32(byts, 34) / (decimal)Math.Pow(10, Command.DecimalDigits);
                recvData.TradeSubTotal.SubNoCashSum6 = System.BitConverter.ToInt32(byts, 38) / (decimal)Math.Pow(10, Command.DecimalDigits);
                recvData.TradeSubTotal.SubNoCashSum7 = System.BitConverter.ToInt32(byts, 42) / (decimal)Math.Pow(10, Command.DecimalDigits);
                recvData.TradeSubTotal.SubNoCashSum8 = System.BitConverter.ToInt32(byts, 46) / (decimal)Math.Pow(10, Command.DecimalDigits);
                recvData.TradeSubTotal.TotDisSum = System.BitConverter.ToInt32(byts, 50) / (decimal)Math.Pow(10, Command.DecimalDigits);
                recvData.TradeSubTotal.NoCashSum = System.BitConverter.ToInt32(byts, 54) / (decimal)Math.Pow(10, Command.DecimalDigits);
                recvData.TradeSubTotal.CashSum = System.BitConverter.ToInt32(byts, 58) / (decimal)Math.Pow(10, Command.DecimalDigits);
                recvData.TradeSubTotal.TotalPricePercent = System.BitConverter.ToInt32(byts, 62) / (decimal)Math.Pow(10, Command.DecimalDigits);
                recvData.TradeSubTotal.TotalPriceRound = System.BitConverter.ToInt16(byts, 66) / (decimal)Math.Pow(10, Command.DecimalDigits);
                recvData.TradeSubTotal.CardNr1 = System.BitConverter.ToInt32(byts, 38);
                recvData.TradeSubTotal.CardNr2 = System.BitConverter.ToInt32(byts, 42);
                System.IFormatProvider iFormat = new System.Globalization.CultureInfo("zh-CN", false);

                string strDate = byts[70].ToString() + "-" + byts[69].ToString() + "-" + byts[68].ToString();
                string strTime = strDate + " " + byts[71].ToString() + ":" + byts[72].ToString() + ":" + byts[73].ToString();
                DateTime dtDate;
                if (!System.DateTime.TryParse(strTime, iFormat, System.Globalization.DateTimeStyles.None, out dtDate))
                {
                    dtDate = System.DateTime.MinValue;
                }
                recvData.TradeSubTotal.TradeTime = dtDate;
                recvData.TradeSubTotal.Seller = System.BitConverter.ToUInt16(byts, 74);
                recvData.TradeSubTotal.ScaleNo = System.BitConverter.ToUInt16(byts, 76);
                recvData.TradeSubTotal.SellType = System.BitConverter.ToUInt16(byts, 78);
                recvData.TradeSubTotal.NoCashSumFlag = byts[80];
                recvData.TradeSubTotal.Discount = byts[82];
                recvData.TradeSubTotal.Payment = byts[83];

                recvData.TradeSubTotal.VipNr = System.BitConverter.ToInt32(byts, 84);
                recvData.TradeSubTotal.VipTotalDot = System.BitConverter.ToInt32(byts, 88);
                recvData.TradeSubTotal.VipVoidDot = System.BitConverter.ToInt32(byts, 92);
                recvData.TradeSubTotal.Reserved1 = System.BitConverter.ToInt16(byts, 96);
                recvData.TradeSubTotal.Reserved2 = System.BitConverter.ToInt32(byts, 98);
                recvData.TradeSubTotal.SubNoCashSum9 = System.BitConverter.ToInt32(byts, 98) / (decimal)Math.Pow(10, Command.DecimalDigits);
            }

            // NextData.FlowNr carries the full combined key minus one, so 0x00050003 asks for
            // 0x00050002, and 0x00050000 asks for 0x0004FFFF in the previous flow.
            transferParam.NextData = new MTStdDataExchange.Entity.MT_CMD_A020();
            transferParam.NextData.FlowNr = recordNr - 1;
            transferParam.Finished = false;

            return recvData;
        }

        /// <summary>
        /// Returns true only when a finished transaction has been put in RecvData. Sequence 1
        /// closes a flow, and a change of flow number flushes the buffer, with the new record
        /// starting the next buffer. A record that arrives into an empty buffer is only stored,
        /// even if its sequence is 1.
        /// </summary>
        public override bool DataProcess(MTStdDataExchange.Entity.MT_CMD_A020 recvData, ref TransferDataParams<MTStdDataExchange.Entity.MT_CMD_A020> transferParam)
        {
            if (recvData == null)
            {
                return false;
            }
            if (transferParam.BuffList == null)
            {
                transferParam.BuffList = new List<MTStdDataExchange.Entity.MT_CMD_A020>();
            }

            if (transferParam.BuffList.Count == 0)
            {
                transferParam.BuffList.Add(recvData);
            }
            else if (transferParam.BuffList[transferParam.BuffList.Count - 1].FlowNr == recvData.FlowNr)
            {
                transferParam.BuffList.Add(recvData);

                // Item records carry the sequence in TradeDetails[0], and subtotal records carry
                // it in TradeSubTotal.
                int seqNo = recvData.TradeDetails.Length > 0 ? recvData.TradeDetails[0].SeqNr : recvData.TradeSubTotal.SeqNr;
                if (seqNo == 1)
                {
                    transferParam.RecvData = this.ArrangeData(transferParam.BuffList);
                    // Starts an empty buffer for the next flow.
                    transferParam.BuffList = new List<MTStdDataExchange.Entity.MT_CMD_A020>();
                    return true;
                }
            }
            else
            {
                transferParam.RecvData = this.ArrangeData(transferParam.BuffList);
                transferParam.BuffList = new List<MTStdDataExchange.Entity.MT_CMD_A020>();
                transferParam.BuffList.Add(recvData);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Builds one 8-byte frame per item line plus one for the subtotal, each holding (FlowNr
        /// &lt;&lt; 16) + SeqNr at offset 0; flow 5 with sequence 3 gives 0x00050003. Any exception
        /// is logged, and the frames built so far are returned.
        /// </summary>
        public override List<byte[]> PrepareDeleteData(MTStdDataExchange.Entity.MT_CMD_A020 recvData)
        {
            List<byte[]> byts = new List<byte[]>();
            try
            {
                if (recvData.TradeDetails != null && recvData.TradeDetails.Length > 0)
                {
                    foreach (TradeDetails detail in recvData.TradeDetails)
                    {
                        byte[] b = new byte[8];
                        System.BitConverter.GetBytes(((uint)(detail.FlowNr << 16) + detail.SeqNr)).CopyTo(b, 0);
                        byts.Add(b);
                    }
                }

                if (recvData.TradeSubTotal != null)
                {
                    byte[] b = new byte[8];
                    System.BitConverter.GetBytes(((uint)(recvData.TradeSubTotal.FlowNr << 16) + recvData.TradeSubTotal.SeqNr)).CopyTo(b, 0);
                    byts.Add(b);
                }
            }
            catch (Exception e)
            {
                MTLogger.WriteLog(e.Message);
            }

            // Reversing puts the subtotal frame first, followed by the item frames in the reverse
            // of their merged order.
            byts.Reverse();
            return byts;
        }
        #endregion

        /// <summary>
        /// 整理数据，按顺序复制
        /// </summary>
        /// <param name="dataList"></param>
        /// <returns></returns>
        private MTStdDataExchange.Entity.MT_CMD_A020 ArrangeData(List<MTStdDataExchange.Entity.MT_CMD_A020> dataList)
        {
            // Takes the flow number from the first buffered record, keeps item lines in buffer
            // order, and uses the last subtotal record it sees as TradeSubTotal.
            MTStdDataExchange.Entity.MT_CMD_A020 bakRecvData = new MTStdDataExchange.Entity.MT_CMD_A020();
            System.Collections.Generic.List<TradeDetails> tradeDetailsList = new List<TradeDetails>();

            bakRecvData.FlowNr = dataList[0].FlowNr;


            foreach(MTStdDataExchange.Entity.MT_CMD_A020 recvData in dataList)
            {
                if (recvData.TradeDetails.Length > 0)
                {
                    tradeDetailsList.Add(recvData.TradeDetails[0]);
                }
                else
                {
                    bakRecvData.TradeSubTotal = recvData.TradeSubTotal;
                }
            }
            bakRecvData.TradeDetails = tradeDetailsList.ToArray();
            return bakRecvData;
        }
    }
}
