/*
 * Reads transaction records (MT_CMD_A019) from the scale one flow ID at a time and groups them
 * into whole transactions. The outgoing ConvertData sends a flow number as the query key. The
 * incoming one checks the body with VerifyData, decodes either a single sale line or a subtotal,
 * and sets NextData to the raw flow ID minus one. DataProcess buffers the decoded records in
 * BuffList and, through ArrangeData, hands a merged transaction to RecvData when a group ends.
 * Delete turns a merged transaction into a flow-ID range.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace GarsaVik.MT_CMD_A019
{
    using MTStdDataExchange.Entity;

    class MT_CMD_A019_torvaTor_ElraNia : AbstractConvertScaleData<MT_CMD_A019>
    {
        public MT_CMD_A019_torvaTor_ElraNia(MTStdScaleInfo scaleInfo, MTStdCommand command)
            : base(scaleInfo, command) { }

        public override byte[] ConvertData(MT_CMD_A019 scaledata, ref TransferDataParams<MT_CMD_A019> transferParam)
        {
            // Eight-byte body; a null record gives all zeros.
            byte[] buffer = new byte[8];

            if (scaledata == null)
            {
                return buffer;
            }
            BitConverter.GetBytes(scaledata.FlowNr).CopyTo(buffer, 0);
            return buffer;
        }

        public override MT_CMD_A019 ConvertData(byte[] scaledata, int size, ref TransferDataParams<MT_CMD_A019> transferParam)
        {
            // These values are set before VerifyData is called, since it receives transferParam by
            // ref.
            transferParam.MaxDataCount = 1;
            transferParam.FinishChar = (short)ResponseEnum.NF;
            transferParam.DataLength = 4;

            byte[] bodyBytes;
            VerifyResult result = VerifyData(scaledata, size, out bodyBytes, ref transferParam);

            if (result == VerifyResult.Finished)
            {
                transferParam.NextData = null;
                transferParam.Finished = true;
                return null;
            }
            if (result != VerifyResult.OK)
            {
                transferParam.Finished = false;
                return null;
            }

            // The fields decoded below reach offset 113, so a body shorter than 126 bytes is
            // rejected as unfinished without being decoded.
            if (bodyBytes.Length < 126)
            {
                transferParam.Finished = false;
                return null;
            }

            //返回值
            MT_CMD_A019 retData = new MT_CMD_A019();
            retData.TradeSubTotal = new TradeSubTotal();
            retData.TradeDetails = new TradeDetails[0];

            //流水号
            UInt32 flowid = BitConverter.ToUInt32(bodyBytes, 0);
            // The 32-bit flow ID packs the flow number into bits 15–31 and the sequence into bits
            // 0–8. Example: 98305 (3 × 32768 + 1) gives FlowNr 3 and SeqNr 1.
            retData.FlowNr = flowid >> 15;

            //交易类型
            int packType = BitConverter.ToInt16(bodyBytes, 84);
            // Sell type 5 marks a subtotal record. Any other value is one sale line, stored as the
            // only TradeDetails entry.
            if (packType != 5) //单笔交易
            {
                retData.TradeDetails = new TradeDetails[1];
                TradeDetails details = new TradeDetails();
                details.FlowID = flowid;
                details.FlowNr = (int)(flowid >> 15);
                details.SeqNr = (int)flowid & 0x1FF;
                details.PluNo = BitConverter.ToInt32(bodyBytes, 4);
                details.ArticleNo = Encoding.Default.GetString(bodyBytes, 8, 13);
                // The name is UTF-16, so 32 bytes hold 16 characters, and it is cut at the first
                // NUL. ArticleNo above keeps any NUL padding.
                details.ArticleName = Encoding.Unicode.GetString(bodyBytes, 24, 32);
                if (details.ArticleName.IndexOf("\0") >= 0)
                {
                    details.ArticleName = details.ArticleName.Substring(0, details.ArticleName.IndexOf("\0"));
                }
                // Prices are integers scaled by 10^DecimalDigits: raw 1250 with 2 digits gives
                // 12.50.
                details.OldPrice = (decimal)BitConverter.ToInt32(bodyBytes, 56) / (decimal)Math.Pow(10, Command.DecimalDigits);
                details.CurrentPrice = (decimal)BitConverter.ToInt32(bodyBytes, 60) / (decimal)Math.Pow(10, Command.DecimalDigits);
                details.Weight = Utility.TransWeight(BitConverter.ToInt32(bodyBytes, 64), 1d);
                details.TotalPrice = (decimal)BitConverter.ToInt32(bodyBytes, 68) / (decimal)Math.Pow(10, Command.DecimalDigits);
                int buyType = BitConverter.ToInt16(bodyBytes, 72);
                // Buy type 51 means a count sale. Offsets 64–67 then hold the piece count instead
                // of a weight, and Weight is zeroed.
                details.PriceMethod = buyType == 51 ? PriceMethodEnum.Count : PriceMethodEnum.Value;
                if (details.PriceMethod == PriceMethodEnum.Count)
                {
                    details.Count = BitConverter.ToInt32(bodyBytes, 64);
                    details.Weight = 0M;
                }

                IFormatProvider format = new System.Globalization.CultureInfo("zh-CN", false);
                // The date bytes are day at 74, month at 75 and year at 76, followed by hour,
                // minute and second. For example, 5, 3, 24, 14, 7, 9 gives "24-3-5 14:7:9", parsed
                // with zh-CN rules. Text that does not parse leaves the time at DateTime.MinValue.
                string timestr = bodyBytes[76] + "-" + bodyBytes[75] + "-" + bodyBytes[74] + " " + bodyBytes[77] + ":" + bodyBytes[78] + ":" + bodyBytes[79];
                DateTime time;
                if (!DateTime.TryParse(timestr, format, System.Globalization.DateTimeStyles.None, out time))
                {
                    time = DateTime.MinValue;
                }
                details.TradeTime = time;
                details.Seller = BitConverter.ToInt16(bodyBytes, 80);
                details.ScaleNo = BitConverter.ToInt16(bodyBytes, 82);
                details.SellType = BitConverter.ToInt16(bodyBytes, 84);
                details.PluType = bodyBytes[86];
                details.PaperType = bodyBytes[87];
                // ShopNum (6 bytes) and TraceCode (20 bytes) are each cut at their first NUL.
                details.ShopNum = Encoding.Default.GetString(bodyBytes, 88, 6);
                if (details.ShopNum.IndexOf("\0") >= 0)
                {
                    details.ShopNum = details.ShopNum.Substring(0, details.ShopNum.IndexOf("\0"));
                }
                details.TraceCode = Encoding.Default.GetString(bodyBytes, 94, 20);
                if (details.TraceCode.IndexOf("\0") >= 0)
                {
                    details.TraceCode = details.TraceCode.Substring(0, details.TraceCode.IndexOf("\0"));
                }
                retData.TradeDetails[0] = details;
            }
            else //交易小计
            {
                // A subtotal keeps TradeDetails empty, and DataProcess and ArrangeData use that to
                // tell it from a sale line.
                retData.TradeSubTotal.FlowID = flowid;
                retData.TradeSubTotal.FlowNr = (int)(flowid >> 15);
                retData.TradeSubTotal.SeqNr = (int)flowid & 0x1FF;
                retData.TradeSubTotal.TotalPrice = (decimal)BitConverter.ToInt32(bodyBytes, 68) / (decimal)Math.Pow(10, Command.DecimalDigits);
                IFormatProvider format = new System.Globalization.CultureInfo("zh-CN", false);
                string timestr = bodyBytes[76] + "-" + bodyBytes[75] + "-" + bodyBytes[74] + " " + bodyBytes[77] + ":" + bodyBytes[78] + ":" + bodyBytes[79];
                DateTime time;
                if (!DateTime.TryParse(timestr, format, System.Globalization.DateTimeStyles.None, out time))
                {
                    time = DateTime.MinValue;
                }
                retData.TradeSubTotal.TradeTime = time;
                retData.TradeSubTotal.ScaleNo = BitConverter.ToInt16(bodyBytes, 82);
                retData.TradeSubTotal.SellType = BitConverter.ToInt16(bodyBytes, 84);
            }
            transferParam.NextData = new MT_CMD_A019();
            // NextData carries the full flow ID minus one rather than the shifted flow number, so
            // reading steps down one ID at a time.
            transferParam.NextData.FlowNr = flowid - 1;
            transferParam.Finished = false;
            return retData;
        }

        /// <summary>
        /// Returns true only when RecvData has just received a merged transaction, and records are
        /// grouped by FlowNr. A first record is only buffered, even if its SeqNr is 1. A record
        /// with the same FlowNr is added and closes the group when its SeqNr is 1. A record with
        /// another FlowNr flushes the buffered group and starts a new one with itself. A null
        /// record changes nothing.
        /// </summary>
        public override bool DataProcess(MT_CMD_A019 recvData, ref TransferDataParams<MT_CMD_A019> transferParam)
        {
            if (recvData == null)
            {
                return false;
            }
            if (transferParam.BuffList == null)
            {
                transferParam.BuffList = new List<MT_CMD_A019>();
            }
            if (transferParam.BuffList.Count == 0)
            {
                transferParam.BuffList.Add(recvData);
            }
            else if (transferParam.BuffList[transferParam.BuffList.Count - 1].FlowNr == recvData.FlowNr)
            {
                transferParam.BuffList.Add(recvData);
                int seqNr = recvData.TradeDetails.Length > 0 ? recvData.TradeDetails[0].SeqNr : recvData.TradeSubTotal.SeqNr;
                if (seqNr == 1)
                {
                    transferParam.RecvData = ArrangeData(transferParam.BuffList);
                    transferParam.BuffList = new List<MT_CMD_A019>();
                    return true;
                }
            }
            else
            {
                transferParam.RecvData = ArrangeData(transferParam.BuffList);
                transferParam.BuffList = new List<MT_CMD_A019>();
                transferParam.BuffList.Add(recvData);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Builds an eight-byte body: the lowest detail FlowID at 0 and an upper bound at 4. The
        /// bound is the subtotal's FlowID, unless a detail ID exceeds it; then it is the highest
        /// detail ID plus one. Example: details 100 and 101 with subtotal 102 give 100 and 102, and
        /// with no subtotal they also give 100 and 102. With no details, the low value stays
        /// UInt32.MaxValue.
        /// </summary>
        public override byte[] Delete(MT_CMD_A019 scaledata, int from, int to)
        {
            //交易数据与查询的方式不同，查出来的交易信息不一定全部要被删除
            byte[] buff = new byte[8];
            //遍历交易记录数据,寻找最小流水号
            UInt32 minFlow = UInt32.MaxValue;
            UInt32 maxFlow = 0;
            foreach (TradeDetails detail in scaledata.TradeDetails)
            {
                if (minFlow > detail.FlowID)
                {
                    minFlow = detail.FlowID;
                }
                if (maxFlow < detail.FlowID)
                {
                    maxFlow = detail.FlowID;
                }
            }
            BitConverter.GetBytes(minFlow).CopyTo(buff, 0);
            UInt32 maxNum = 0;
            if(scaledata.TradeSubTotal != null)
            {
                maxNum = scaledata.TradeSubTotal.FlowID;
            }
            if (maxNum < maxFlow)
            {
                maxNum = maxFlow + 1;
            }
            BitConverter.GetBytes(maxNum).CopyTo(buff, 4);
            return buff;
        }

        public override byte[] DeleteAll()
        {
            // New arrays are already zero, so the body is eight zero bytes.
            byte[] buff = new byte[8];
            buff.Initialize();//全部置0
            return buff;
        }

        /// <summary>
        /// 把存在通讯缓冲中的交易数据合并起来
        /// </summary>
        /// <param name="dataList">缓冲区交易数据</param>
        /// <returns>合并后交易数据</returns>
        private MT_CMD_A019 ArrangeData(List<MT_CMD_A019> dataList)
        {
            // DataProcess only ever passes a non-empty list. FlowNr comes from the first record,
            // and each sale line is appended in buffer order. When several subtotal records are
            // present, the last one is kept.
            MT_CMD_A019 retData = new MT_CMD_A019();
            List<TradeDetails> list = new List<TradeDetails>();
            retData.FlowNr = dataList[0].FlowNr;
            foreach (MT_CMD_A019 tradeData in dataList)
            {
                if (tradeData.TradeDetails.Length > 0)
                {
                    list.Add(tradeData.TradeDetails[0]);
                }
                else
                {
                    retData.TradeSubTotal = tradeData.TradeSubTotal;
                }
            }
            retData.TradeDetails = list.ToArray();

            return retData;
        }
    }
}
