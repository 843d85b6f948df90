/*
 * Pulls sales records from the scale one 200-byte reply at a time and regroups them into
 * transactions. Each request carries a flow number, and each reply decodes either as one trade
 * detail line or, when its sell-type byte is 5, as a subtotal, then names the next flow id to
 * request. DataProcess buffers the decoded replies in the shared transfer parameters, grouped by
 * FlowNr, and when a group closes it places a merged transaction built by ArrangeData in RecvData.
 * Delete and DeleteAll build the erase requests for one flow number or for all records.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MTStdDataExchange.Entity;
using MTStdDataExchange.Common;
using System.Globalization;

namespace GarsaVik.MT_CMD_A019
{
    using MTStdDataExchange.Entity;

    /// <summary>
    /// 销售数据
    /// </summary>
    class MT_CMD_A019_torvaTor_AlroLin : AbstractConvertScaleData<MT_CMD_A019>
    {
        public MT_CMD_A019_torvaTor_AlroLin(MTStdScaleInfo scaleInfo, MTStdCommand command)
            : base(scaleInfo, command)
        {
        }

        /// <summary>
        /// 转换成电子秤指令数据
        /// </summary>
        /// <param name="scaledata"></param>
        /// <returns></returns>
        public override byte[] ConvertData(MT_CMD_A019 scaledata, ref TransferDataParams<MT_CMD_A019> transferParam)
        {
            // The request layout puts FlowNr at offset 0 and leaves the rest of the 200 bytes
            // zero; a null record sends all zeros.
            byte[] buffer = new byte[200];

            if (scaledata == null)
            {
                return buffer;
            }

            BitConverter.GetBytes(scaledata.FlowNr).CopyTo(buffer, 0);

            return buffer;
        }

        /// <summary>
        /// 解析电子秤数据
        /// </summary>
        /// <param name="scaledata"></param>
        /// <returns></returns>
        public override MT_CMD_A019 ConvertData(byte[] scaledata, int size, ref TransferDataParams<MT_CMD_A019> transferParam)
        {
            // No fixed DataLength is given to VerifyData here; the reply length is checked
            // explicitly after verification.
            transferParam.MaxDataCount = 1;
            transferParam.FinishChar = (short)ResponseEnum.NF;
            transferParam.DataLength = 0;

            byte[] buffer;
            VerifyResult result = VerifyData(scaledata, size, out buffer, ref transferParam);
            if (result == VerifyResult.Finished)
            {
                transferParam.NextData = null;
                transferParam.Finished = true;
                return null;
            }
            else if (result != VerifyResult.OK)
            {
                transferParam.Finished = false;
                return null;
            }

            // 数据长度检验
            if (buffer.Length < 200)
            {
                // A reply shorter than 200 bytes is dropped without finishing, because the fields
                // read below reach up to offset 195.
                transferParam.Finished = false;
                return null;
            }

            // 接收数据处理
            MT_CMD_A019 ret = new MT_CMD_A019();
            ret.TradeSubTotal = new TradeSubTotal();
            // Both parts start non-null and empty, so DataProcess and ArrangeData can test
            // TradeDetails.Length directly.
            ret.TradeDetails = new TradeDetails[0];

            // 共用的部分

            // 流水号
            uint flowid = BitConverter.ToUInt32(buffer, 0);
            // The 32-bit flow id packs three fields: bits 15 and up hold FlowNr, bits 9 to 14 the
            // seller, and bits 0 to 8 the sequence number. A flowid of 98818 (3 << 15 | 1 << 9 |
            // 2) gives FlowNr 3, seller 1 and SeqNr 2.
            ret.FlowNr = ((flowid >> 15));

            // A sell type of 5 marks a subtotal record; any other value is read as a detail line.
            if (buffer[16] != 5) // 交易明细
            {
                ret.TradeDetails = new TradeDetails[1];

                TradeDetails tradeDetails = new TradeDetails();
                tradeDetails.FlowID = flowid;
                tradeDetails.FlowNr = (int)(flowid >> 15);
                tradeDetails.SeqNr = ((int)flowid & 511);
                tradeDetails.DepartNo = BitConverter.ToInt16(buffer, 4);
                tradeDetails.ScaleNo = BitConverter.ToInt16(buffer, 6);

                IFormatProvider ifp = new CultureInfo("zh-CN", false);
                // The date and time are rebuilt as text from bytes 8 to 13 and parsed with the
                // zh-CN culture; bytes that form no valid date give DateTime.MinValue.
                string strDate = buffer[8].ToString() + "-" + buffer[9].ToString() + "-" + buffer[10].ToString();
                string strTime = strDate + " " + buffer[11].ToString() + ":" + buffer[12].ToString() + ":" + buffer[13].ToString();
                DateTime tradeTime;
                if (!DateTime.TryParse(strTime, ifp, DateTimeStyles.None, out tradeTime))
                {
                    tradeTime = DateTime.MinValue;
                }
                tradeDetails.TradeTime = tradeTime;
                tradeDetails.SellType = buffer[16];
                tradeDetails.PluType = buffer[17];
                tradeDetails.PaperType = buffer[18];
                tradeDetails.PriceType = buffer[19];
                tradeDetails.VIPCardNr = Encoding.Default.GetString(buffer, 20, 16).Trim('\0');
                tradeDetails.BedMode = BitConverter.ToInt16(buffer, 36);
                tradeDetails.BedSubMode = BitConverter.ToInt16(buffer, 38);

                // 重量带3位小数
                if (buffer[17] == 0 || buffer[17] == 3 || buffer[17] == 1)
                {
                    // PLU types 0, 1 and 3 store a weight at offset 40, and other types store a
                    // piece count there, so only one of Weight and Count gets set.
                    tradeDetails.Weight = Utility.TransWeight(BitConverter.ToInt32(buffer, 40), 10.0);
                }
                else
                {
                    tradeDetails.Count = BitConverter.ToInt32(buffer, 40);
                }

                tradeDetails.ByCount = BitConverter.ToInt32(buffer, 44);
                tradeDetails.DiscountRate = BitConverter.ToInt32(buffer, 48);

                // The price fields at offsets 52 to 80 are integers scaled by 10 to the power of
                // the command's decimal digits; a raw 2599 with DecimalDigits 2 gives 25.99.
                tradeDetails.CurrentPrice = (Decimal)BitConverter.ToInt32(buffer, 52) / (Decimal)Math.Pow(10, Command.DecimalDigits);
                tradeDetails.PricePercent = (Decimal)BitConverter.ToInt32(buffer, 56) / (Decimal)Math.Pow(10, Command.DecimalDigits);
                tradeDetails.PriceSharp = (Decimal)BitConverter.ToInt32(buffer, 60) / (Decimal)Math.Pow(10, Command.DecimalDigits);
                tradeDetails.TotalPrice = (Decimal)BitConverter.ToInt32(buffer, 64) / (Decimal)Math.Pow(10, Command.DecimalDigits);
                tradeDetails.TotalPricePercent = (Decimal)BitConverter.ToInt32(buffer, 68) / (Decimal)Math.Pow(10, Command.DecimalDigits);
                tradeDetails.TotalPriceSharp = (Decimal)BitConverter.ToInt32(buffer, 72) / (Decimal)Math.Pow(10, Command.DecimalDigits);
                tradeDetails.TotalPriceCut = (Decimal)BitConverter.ToInt32(buffer, 76) / (Decimal)Math.Pow(10, Command.DecimalDigits);
                tradeDetails.TotalPriceRound = (Decimal)BitConverter.ToInt32(buffer, 80) / (Decimal)Math.Pow(10, Command.DecimalDigits);

                // The fixed weight uses the same TransWeight factor as Weight, while Tare stays a
                // raw integer.
                tradeDetails.FixWeight = Utility.TransWeight(BitConverter.ToInt32(buffer, 84), 10.0);
                tradeDetails.Tare = BitConverter.ToInt32(buffer, 88);
                tradeDetails.TareType = BitConverter.ToInt16(buffer, 92);
                tradeDetails.Taxs = BitConverter.ToInt16(buffer, 96);
                tradeDetails.PluNo = BitConverter.ToInt32(buffer, 100);

                tradeDetails.Cheque = BitConverter.ToInt32(buffer, 104);
                tradeDetails.CreditCard = BitConverter.ToInt32(buffer, 108);
                tradeDetails.Voucher = BitConverter.ToInt32(buffer, 112);
                tradeDetails.Cash = BitConverter.ToInt32(buffer, 116);

                // The document number is 13 bytes at 120 and the batch number 16 bytes at 134,
                // both in the default code page; the trace code is 40 bytes of UTF-16 at 150 (20
                // characters). Zero padding is trimmed from all three.
                tradeDetails.DocNo = Encoding.Default.GetString(buffer, 120, 13).Trim('\0');
                tradeDetails.BatchNo = Encoding.Default.GetString(buffer, 134, 16).Trim('\0');
                tradeDetails.TraceCode = Encoding.Unicode.GetString(buffer, 150, 40).Trim('\0');
                tradeDetails.GroupNo = BitConverter.ToInt32(buffer, 192);
                tradeDetails.Seller = ((int)flowid >> 9) & 63; // 售货员(图)
                ret.TradeDetails[0] = tradeDetails;
            }
            else // 小计
            {
                // The subtotal reuses the header, VIP card, discount, total-price, tax and payment
                // offsets of a detail line and leaves TradeDetails empty, which is how later code
                // tells the two kinds apart.
                ret.TradeSubTotal = new TradeSubTotal();

                TradeSubTotal tradeSubTotal = new TradeSubTotal();
                tradeSubTotal.FlowID = flowid;
                tradeSubTotal.FlowNr = (int)(flowid >> 15);
                tradeSubTotal.SeqNr = (int)flowid & 511;
                tradeSubTotal.DepartNo = BitConverter.ToInt16(buffer, 4);
                tradeSubTotal.ScaleNo = BitConverter.ToInt16(buffer, 6);

                IFormatProvider ifp = new CultureInfo("zh-CN", false);
                string strDate = buffer[8].ToString() + "-" + buffer[9].ToString() + "-" + buffer[10].ToString();
                string strTime = strDate + " " + buffer[11].ToString() + ":" + buffer[12].ToString() + ":" + buffer[13].ToString();
                DateTime tradeTime;
                if (!DateTime.TryParse(strTime, ifp, DateTimeStyles.None, out tradeTime))
                {
                    tradeTime = DateTime.MinValue;
                }
                tradeSubTotal.TradeTime = tradeTime;
                tradeSubTotal.SellType = buffer[16];
                tradeSubTotal.VIPCardNr = Encoding.Default.GetString(buffer, 20, 16).Trim('\0');
                tradeSubTotal.BedMode = BitConverter.ToInt16(buffer, 36);
                tradeSubTotal.BedSubMode = BitConverter.ToInt16(buffer, 38);

                tradeSubTotal.DiscountRate = BitConverter.ToInt32(buffer, 48);

                tradeSubTotal.TotalPrice = (Decimal)BitConverter.ToInt32(buffer, 64) / (Decimal)Math.Pow(10, Command.DecimalDigits);
                tradeSubTotal.TotalPricePercent = (Decimal)BitConverter.ToInt32(buffer, 68) / (Decimal)Math.Pow(10, Command.DecimalDigits);
                tradeSubTotal.TotalPriceSharp = (Decimal)BitConverter.ToInt32(buffer, 72) / (Decimal)Math.Pow(10, Command.DecimalDigits);
                tradeSubTotal.TotalPriceCut = (Decimal)BitConverter.ToInt32(buffer, 76) / (Decimal)Math.Pow(10, Command.DecimalDigits);
                tradeSubTotal.TotalPriceRound = (Decimal)BitConverter.ToInt32(buffer, 80) / (Decimal)Math.Pow(10, Command.DecimalDigits);

                tradeSubTotal.Taxs = BitConverter.ToInt16(buffer, 96);

                tradeSubTotal.Cheque = BitConverter.ToInt32(buffer, 104);
                tradeSubTotal.CreditCard = BitConverter.ToInt32(buffer, 108);
                tradeSubTotal.Voucher = BitConverter.ToInt32(buffer, 112);
                tradeSubTotal.Cash = BitConverter.ToInt32(buffer, 116);

                tradeSubTotal.Seller = ((int)flowid >> 9) & 63; // 售货员(图)
                ret.TradeSubTotal = tradeSubTotal;
            }

            transferParam.NextData = new MT_CMD_A019();
            // The next request carries the raw flow id minus one, not the shifted FlowNr; for a
            // flowid of 98818 it asks for 98817.
            transferParam.NextData.FlowNr = flowid - 1;
            transferParam.Finished = false;

            return ret;
        }

        /// <summary>
        /// Returns true only when RecvData has just been set to a completed transaction; BuffList
        /// holds the replies of the transaction that is still being collected.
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

            // The first reply of a group is only stored, even when its sequence number is already
            // 1.
            if (transferParam.BuffList.Count == 0)
            {
                transferParam.BuffList.Add(recvData);
            }
            else if (transferParam.BuffList[transferParam.BuffList.Count - 1].FlowNr == recvData.FlowNr)
            {
                // 将数据放入列表中
                transferParam.BuffList.Add(recvData);

                // 判断流水号是否是结束
                int seq = recvData.TradeDetails.Length > 0 ? recvData.TradeDetails[0].SeqNr : recvData.TradeSubTotal.SeqNr;
                // A reply with sequence number 1 closes the current group: the buffered replies
                // are merged and the buffer restarts empty.
                if (seq == 1)
                {
                    transferParam.RecvData = ArrangeData(transferParam.BuffList);
                    transferParam.BuffList = new List<MT_CMD_A019>();
                    return true;
                }
            }
            else
            {
                // A different FlowNr means the previous group ended without a sequence-1 reply, so
                // it is merged and emitted, and the new reply starts the next group. This branch
                // needs a non-empty buffer, so ArrangeData is never given an empty list.
                transferParam.RecvData = ArrangeData(transferParam.BuffList);
                transferParam.BuffList = new List<MT_CMD_A019>();
                transferParam.BuffList.Add(recvData);
                return true;
            }

            return false;
        }

        public override byte[] Delete(MT_CMD_A019 scaledata, int from, int to)
        {
            // Delete sends only the flow number; the from and to bounds are not used for this
            // scale type.
            byte[] buffer = new byte[4];
            BitConverter.GetBytes(scaledata.FlowNr).CopyTo(buffer, 0);

            return buffer;
        }

        public override byte[] DeleteAll()
        {
            // DeleteAll sends eight zero bytes.
            byte[] buffer = new byte[8];
            buffer.Initialize();

            return buffer;
        }

        /// <summary>
        /// 数据整理
        /// </summary>
        /// <param name="dataList"></param>
        /// <returns></returns>
        private MT_CMD_A019 ArrangeData(List<MT_CMD_A019> dataList)
        {
            // FlowNr is taken from the first reply of the group, detail lines keep the order in
            // which they were buffered, and if several subtotals appear, the last one is kept.
            MT_CMD_A019 ret = new MT_CMD_A019();
            List<TradeDetails> list = new List<TradeDetails>();

            ret.FlowNr = dataList[0].FlowNr;

            foreach (MT_CMD_A019 data in dataList)
            {
                if (data.TradeDetails.Length > 0)
                {
                    list.Add(data.TradeDetails[0]);
                }
                else
                {
                    ret.TradeSubTotal = data.TradeSubTotal;
                }
            }

            ret.TradeDetails = list.ToArray();
            return ret;
        }
    }
}
