/*
 * Converts a product (PLU) record to and from a fixed 424-byte layout for one scale series, and
 * builds delete requests. ConvertData(entity) packs each field at a fixed offset.
 * ConvertData(bytes) checks the reply through VerifyData and unpacks the same offsets. It also
 * sets NextData to the following PLU number, so the caller can read records one after another
 * until VerifyData reports Finished. Prices are stored as integers scaled by Command.DecimalDigits
 * in both directions. Bytes 104-105 pack the price method, two switches and three print-out
 * settings into one field.
 */
using System;
using System.Text;

namespace GarsaVik.MT_CMD_A001
{
    #region 硕丰B-PRO系列-商品数据
    /// <summary>
    /// 硕丰B-PRO系列-商品数据
    /// </summary>
    class MT_CMD_A001_bPro : AbstractConvertScaleData<MTStdDataExchange.Entity.MT_CMD_A001>
    {
        /// <summary>
        /// 硕丰B-PRO系列-商品数据构造函数
        /// </summary>
        /// <param name="scaleInfo"></param>
        /// <param name="command"></param>
        public MT_CMD_A001_bPro(MTStdDataExchange.Entity.MTStdScaleInfo scaleInfo, MTStdDataExchange.Entity.MTStdCommand command)
            : base(scaleInfo, command) { }

        #region 转化-商品数据
        /// <summary>
        /// 转化-商品数据
        /// </summary>
        /// <param name="scaledata"></param>
        /// <param name="transferParam"></param>
        /// <returns></returns>
        public override byte[] ConvertData(MTStdDataExchange.Entity.MT_CMD_A001 scaledata, ref TransferDataParams<MTStdDataExchange.Entity.MT_CMD_A001> transferParam)
        {
            // The record is always 424 bytes, and a null entity yields an all-zero record.
            byte[] rels = new byte[424];
            if (scaledata == null)
                return rels;

            // Bytes 0-3 hold the PLU number as Int32.
            BitConverter.GetBytes(scaledata.PLUNo).CopyTo(rels, 0);
            // The item number is at most 13 characters in the system default code page, starting
            // at byte 4. Byte 19 holds the department.
            int len = scaledata.ItemNo.Length < 13 ? scaledata.ItemNo.Length : 13;
            Encoding.Default.GetBytes(scaledata.ItemNo.Substring(0, len)).CopyTo(rels, 4);
            rels[19] = (byte)scaledata.DepartNo;
            // Names are written as UTF-16, two bytes per character. The CN name takes up to 28
            // characters (56 bytes, offsets 20-75) and the EN name up to 150 characters (300
            // bytes, offsets 124-423). Other description types are ignored, and a repeated type
            // overwrites the earlier one.
            foreach (MTStdDataExchange.Entity.PLUDesc pn in scaledata.PLUName)
            {
                if (pn.TypeID == MTStdDataExchange.Entity.PLUDescTypeEnum.CN)
                {
                    len = pn.TypeValue.Length < 28 ? pn.TypeValue.Length : 28;
                    Encoding.Unicode.GetBytes(pn.TypeValue.Substring(0, len)).CopyTo(rels, 20);
                }
                if (pn.TypeID == MTStdDataExchange.Entity.PLUDescTypeEnum.EN)
                {
                    len = pn.TypeValue.Length < 150 ? pn.TypeValue.Length : 150;
                    Encoding.Unicode.GetBytes(pn.TypeValue.Substring(0, len)).CopyTo(rels, 124);
                }
            }
            // Prices are multiplied by 10^DecimalDigits and cast to Int32, so digits beyond that
            // are truncated: 12.345 with 2 digits gives 1234. Unit1 goes to offset 76 and Unit2 to
            // offset 80.
            foreach (MTStdDataExchange.Entity.PLUPrice p in scaledata.Price)
            {
                if (p.TypeID == MTStdDataExchange.Entity.PLUPriceTypeEnum.Unit1)
                    BitConverter.GetBytes((Int32)(p.TypeValue * (decimal)Math.Pow(10, Command.DecimalDigits))).CopyTo(rels, 76);
                if (p.TypeID == MTStdDataExchange.Entity.PLUPriceTypeEnum.Unit2)
                    BitConverter.GetBytes((Int32)(p.TypeValue * (decimal)Math.Pow(10, Command.DecimalDigits))).CopyTo(rels, 80);
            }

            // Only the lowest byte of each label number is kept: One goes to byte 84 and Two to
            // byte 85.
            foreach (MTStdDataExchange.Entity.PLULabel lbno in scaledata.LabelNo)
            {
                if (lbno.TypeID == MTStdDataExchange.Entity.PLULabelEnum.One)
                {
                    rels[84] = BitConverter.GetBytes(lbno.TypeValue)[0];
                }
                if (lbno.TypeID == MTStdDataExchange.Entity.PLULabelEnum.Two)
                {
                    rels[85] = BitConverter.GetBytes(lbno.TypeValue)[0];
                }
            }

            // Byte 86 holds the tare number, byte 87 the price rule, and bytes 88-91 SANo.
            rels[86] = (byte)scaledata.TareNo;
            rels[87] = (byte)scaledata.PriceRuleNo;
            BitConverter.GetBytes(scaledata.SANo).CopyTo(rels, 88);
            // Offset 92 holds the unit text only for automatically counted items priced per count.
            // Every other item puts its fixed weight there, converted through Utility.TransWeight
            // with factor 10000.
            if (scaledata.CountType == MTStdDataExchange.Entity.PLUCountTypeEnum.Auto &&
                scaledata.PriceMethod == MTStdDataExchange.Entity.PriceMethodEnum.CNTPrice)
            {
                len = scaledata.Unit.Length < 4 ? scaledata.Unit.Length : 4;
                Encoding.Unicode.GetBytes(scaledata.Unit.Substring(0, len)).CopyTo(rels, 92);
            }
            else
                BitConverter.GetBytes((UInt32)Utility.TransWeight((double)scaledata.FixWeight, 10000)).CopyTo(rels, 92);
            // Group number is at 96, ByCount as a 16-bit value at 100, then one byte each for
            // SafeHanding (102) and StoreLogoID (103).
            BitConverter.GetBytes(scaledata.GroupNo).CopyTo(rels, 96);
            BitConverter.GetBytes((UInt16)scaledata.ByCount).CopyTo(rels, 100);
            rels[102] = (byte)scaledata.SafeHanding;
            rels[103] = (byte)scaledata.StoreLogoID;
            // Price method uses bits 0-1, ChangePrice bit 2 and Discount bit 3. Print-outs One,
            // Two and Three add their values at bits 4, 8 and 12. Example: method value 1,
            // ChangePrice true, Discount false and One = 2 give 1 + 4 + 32 = 37.
            int flags = (int)scaledata.PriceMethod + ((scaledata.ChangePrice ? 1 : 0) << 2) + ((scaledata.Discount ? 1 : 0) << 3);
            foreach (MTStdDataExchange.Entity.PLUPrintOut po in scaledata.PrintOut)
            {
                if (po.TypeID == MTStdDataExchange.Entity.PrintOutEnum.One)
                {
                    flags += ((int)po.TypeValue << 4);
                }
                if (po.TypeID == MTStdDataExchange.Entity.PrintOutEnum.Two)
                {
                    flags += ((int)po.TypeValue << 8);
                }
                if (po.TypeID == MTStdDataExchange.Entity.PrintOutEnum.Three)
                {
                    flags += ((int)po.TypeValue << 12);
                }
            }
            // The flags are written as Int32 over bytes 104-107, but the reader uses only bytes
            // 104 and 105.
            BitConverter.GetBytes(flags).CopyTo(rels, 104);
            // BestDate, SellDate, ETNo and NFNo follow at 108, 112, 116 and 120, and each is read
            // back as Int32.
            BitConverter.GetBytes(scaledata.BestDate).CopyTo(rels, 108);
            BitConverter.GetBytes(scaledata.SellDate).CopyTo(rels, 112);
            BitConverter.GetBytes(scaledata.ETNo).CopyTo(rels, 116);
            BitConverter.GetBytes(scaledata.NFNo).CopyTo(rels, 120);
            return rels;
        }
        #endregion

        #region 转化-商品数据
        /// <summary>
        /// 直接转化-商品数据
        /// </summary>
        /// <param name="scaledata"></param>
        /// <param name="transferParam"></param>
        /// <returns></returns>
        public override MTStdDataExchange.Entity.MT_CMD_A001 ConvertData(byte[] scaledata, int size, ref TransferDataParams<MTStdDataExchange.Entity.MT_CMD_A001> transferParam)
        {
            // Both values are set before VerifyData, which takes transferParam by reference: the
            // NF response code as the finish marker and 424 as the record length.
            transferParam.FinishChar = (short)ResponseEnum.NF;
            transferParam.DataLength = 424;
            byte[] recvData;
            VerifyResult res = VerifyData(scaledata, size, out recvData, ref transferParam);
            // Finished means no more records, so NextData is cleared to stop reading. Any other
            // non-OK result returns null with Finished false.
            if (res == VerifyResult.Finished)
            {
                transferParam.NextData = null;
                transferParam.Finished = true;
                return null;
            }
            if (res != VerifyResult.OK)
            {
                transferParam.Finished = false;
                return null;
            }

            // The arrays are built with fixed slots (two names, two prices, three print-outs, two
            // labels) because each slot is filled from a fixed offset below.
            MTStdDataExchange.Entity.MT_CMD_A001 rels = new MTStdDataExchange.Entity.MT_CMD_A001();
            rels.Price = new MTStdDataExchange.Entity.PLUPrice[2] { new MTStdDataExchange.Entity.PLUPrice(), new MTStdDataExchange.Entity.PLUPrice() };
            rels.PLUName = new MTStdDataExchange.Entity.PLUDesc[2] { new MTStdDataExchange.Entity.PLUDesc(), new MTStdDataExchange.Entity.PLUDesc() };
            rels.PrintOut = new MTStdDataExchange.Entity.PLUPrintOut[3] { new MTStdDataExchange.Entity.PLUPrintOut(), new MTStdDataExchange.Entity.PLUPrintOut(), new MTStdDataExchange.Entity.PLUPrintOut() };
            rels.LabelNo = new MTStdDataExchange.Entity.PLULabel[2] { new MTStdDataExchange.Entity.PLULabel(), new MTStdDataExchange.Entity.PLULabel() };
            rels.PLUNo = BitConverter.ToInt32(recvData, 0);
            // Text fields are read at their full width, and the NUL padding is trimmed.
            rels.ItemNo = System.Text.Encoding.Default.GetString(recvData, 4, 13).Trim('\0');
            rels.DepartNo = recvData[19];
            rels.PLUName[0].TypeID = MTStdDataExchange.Entity.PLUDescTypeEnum.CN;
            rels.PLUName[0].TypeValue = System.Text.Encoding.Unicode.GetString(recvData, 20, 56).Trim('\0');
            rels.PLUName[1].TypeID = MTStdDataExchange.Entity.PLUDescTypeEnum.EN;
            rels.PLUName[1].TypeValue = System.Text.Encoding.Unicode.GetString(recvData, 124, 300).Trim('\0');
            rels.Price[0].TypeID = MTStdDataExchange.Entity.PLUPriceTypeEnum.Unit1;
            // Dividing by 10^DecimalDigits undoes the send scaling: 1234 with 2 digits reads back
            // as 12.34.
            rels.Price[0].TypeValue = (decimal)BitConverter.ToInt32(recvData, 76) / (decimal)Math.Pow(10, Command.DecimalDigits);
            rels.Price[1].TypeID = MTStdDataExchange.Entity.PLUPriceTypeEnum.Unit2;
            rels.Price[1].TypeValue = (decimal)BitConverter.ToInt32(recvData, 80) / (decimal)Math.Pow(10, Command.DecimalDigits);
            rels.LabelNo[0].TypeID = MTStdDataExchange.Entity.PLULabelEnum.One;
            rels.LabelNo[0].TypeValue = recvData[84];
            rels.LabelNo[1].TypeID = MTStdDataExchange.Entity.PLULabelEnum.Two;
            rels.LabelNo[1].TypeValue = recvData[85];
            rels.TareNo = recvData[86];
            rels.PriceRuleNo = recvData[87];
            rels.SANo = BitConverter.ToInt32(recvData, 88);
            // Offset 92 is always read as the fixed weight.
            rels.FixWeight = Utility.TransWeight(BitConverter.ToInt32(recvData, 92), 10000d);
            rels.GroupNo = BitConverter.ToInt32(recvData, 96);
            rels.ByCount = BitConverter.ToInt16(recvData, 100);
            rels.SafeHanding = recvData[102];
            rels.StoreLogoID = recvData[103];
            // Price method is the low two bits of byte 104. A value that is not a defined enum
            // member falls back to KGPrice.
            int priceMethod = recvData[104] & 0x03;
            rels.PriceMethod = MTStdDataExchange.Entity.PriceMethodEnum.KGPrice;
            if (Enum.IsDefined(typeof(MTStdDataExchange.Entity.PriceMethodEnum), priceMethod))
                rels.PriceMethod = (MTStdDataExchange.Entity.PriceMethodEnum)priceMethod;

            // Bits 2 and 3 of byte 104 restore ChangePrice and Discount.
            rels.ChangePrice = ((recvData[104] >> 2) & 0x01) == 1;
            rels.Discount = ((recvData[104] >> 3) & 0x01) == 1;
            rels.PrintOut[0].TypeID = MTStdDataExchange.Entity.PrintOutEnum.One;
            // The three print-outs are the high nibble of byte 104 and the low and high nibbles of
            // byte 105, which are bits 4, 8 and 12 of the sent flags. Undefined values become
            // Disable. Example: byte 105 = 0x21 gives Two = 1 and Three = 2.
            int printOut1 = (recvData[104] >> 4);
            rels.PrintOut[0].TypeValue = MTStdDataExchange.Entity.PrintOutValueEnum.Disable;
            if (Enum.IsDefined(typeof(MTStdDataExchange.Entity.PrintOutValueEnum), printOut1))
                rels.PrintOut[0].TypeValue = (MTStdDataExchange.Entity.PrintOutValueEnum)printOut1;
            rels.PrintOut[1].TypeID = MTStdDataExchange.Entity.PrintOutEnum.Two;
            int printOut2 = (recvData[105] & 0x0F);
            rels.PrintOut[1].TypeValue = MTStdDataExchange.Entity.PrintOutValueEnum.Disable;
            if (Enum.IsDefined(typeof(MTStdDataExchange.Entity.PrintOutValueEnum), printOut2))
                rels.PrintOut[1].TypeValue = (MTStdDataExchange.Entity.PrintOutValueEnum)printOut2;
            rels.PrintOut[2].TypeID = MTStdDataExchange.Entity.PrintOutEnum.Three;
            int printOut3 = (recvData[105] >> 4);
            rels.PrintOut[2].TypeValue = MTStdDataExchange.Entity.PrintOutValueEnum.Disable;
            if (Enum.IsDefined(typeof(MTStdDataExchange.Entity.PrintOutValueEnum), printOut3))
                rels.PrintOut[2].TypeValue = (MTStdDataExchange.Entity.PrintOutValueEnum)printOut3;

            rels.BestDate = BitConverter.ToInt32(recvData, 108);
            rels.SellDate = BitConverter.ToInt32(recvData, 112);
            rels.ETNo = BitConverter.ToInt32(recvData, 116);
            rels.NFNo = BitConverter.ToInt32(recvData, 120);

            // NextData carries the next PLU number (16 after reading 15), so the caller requests
            // the following record. Finished stays false until VerifyData reports the end.
            transferParam.NextData = new MTStdDataExchange.Entity.MT_CMD_A001();
            transferParam.NextData.PLUNo = rels.PLUNo + 1;
            transferParam.Finished = false;
            return rels;
        }
        #endregion

        #region 删除-商品指定数据
        /// <summary>
        /// 删除-商品指定数据
        /// </summary>
        /// <param name="scaledata"></param>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <returns></returns>
        public override byte[] Delete(MTStdDataExchange.Entity.MT_CMD_A001 scaledata, int from, int to)
        {
            // The delete request is 12 bytes: the PLU number, then from and to as Int32 at offsets
            // 4 and 8.
            byte[] rels = new byte[12];
            BitConverter.GetBytes(scaledata.PLUNo).CopyTo(rels, 0);
            BitConverter.GetBytes(from).CopyTo(rels, 4);
            BitConverter.GetBytes(to).CopyTo(rels, 8);
            return rels;
        }
        #endregion

        #region 删除-商品数据
        /// <summary>
        /// 删除-商品数据
        /// </summary>
        /// <returns></returns>
        public override byte[] DeleteAll()
        {
            // A new byte array is already zeroed, and Initialize leaves byte elements unchanged,
            // so delete-all is 12 zero bytes.
            byte[] rels = new byte[12];
            rels.Initialize();
            return rels;
        }
        #endregion
    }
    #endregion
}
