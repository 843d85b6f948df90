/*
 * Maps one PLU record (MT_CMD_A001) to and from a fixed 120-byte body. BitConverter writes and
 * reads its integers in host byte order. The outgoing ConvertData fills the fields at fixed
 * offsets and returns an all-zero body for a null record. The incoming ConvertData first sets
 * FinishChar and DataLength and calls the base VerifyData. It then decodes the same offsets and
 * puts the next PLU number into NextData. Delete and DeleteAll build the 12-byte bodies for a PLU
 * range and for a clear-all.
 */
using System;
using System.Collections.Generic;
using System.Text;
using GarsaVik;

namespace GarsaVik.MT_CMD_A001
{
    using MTStdDataExchange.Entity;

    class MT_CMD_A001_RL00_FENRIVIK : AbstractConvertScaleData<MTStdDataExchange.Entity.MT_CMD_A001>
    {
        public MT_CMD_A001_RL00_FENRIVIK(MTStdScaleInfo scaleInfo, MTStdCommand command)
            : base(scaleInfo, command)
        {

        }

        /// <summary>
        /// Writes into the caller's record as well as into the buffer: ItemNo is padded or cut, and
        /// GroupNo and ETNo are forced to 1 and 0. Text fields that end early leave zero bytes
        /// behind, and the reading side trims these off.
        /// </summary>
        public override byte[] ConvertData(MT_CMD_A001 scaledata, ref GarsaVik.TransferDataParams<MT_CMD_A001> transferParam)
        {
            byte[] buffer = new byte[120];
            if (scaledata == null)
            {
                return buffer;
            }
            //PLU号
            BitConverter.GetBytes(scaledata.PLUNo).CopyTo(buffer, 0);
            //商品码
            if (scaledata.ItemNo.Length < 13)
            {
                // Example: "12345" becomes "0000000012345".
                scaledata.ItemNo = scaledata.ItemNo.PadLeft(13, '0');
            }
            else if (scaledata.ItemNo.Length > 13)
            {
                // Keeps the last 13 characters, so a 14-character code loses its first character.
                scaledata.ItemNo = scaledata.ItemNo.Substring(scaledata.ItemNo.Length - 13, 13);
            }
            byte[] itemNoBytes = Encoding.Default.GetBytes(scaledata.ItemNo);
            // Encoding.Default can give more bytes than characters, so the copy is capped at 13
            // bytes to stay inside offsets 4–16.
            int nameLen = itemNoBytes.Length < 13 ? itemNoBytes.Length : 13;
            Array.Copy(itemNoBytes, 0, buffer, 4, nameLen);
            //一级菜单
            byte[] nameBytes;
            foreach (PLUDesc Menu1 in scaledata.PLUName)
            {
                // Only the first MenuLevel1 name is used, because the break skips the rest. It
                // gets at most 40 bytes at offset 17, so offset 57 stays zero.
                if (Menu1.TypeID == PLUDescTypeEnum.MenuLevel1)
                {
                    nameBytes = Encoding.Default.GetBytes(Menu1.TypeValue);
                    nameLen = nameBytes.Length < 40 ? nameBytes.Length : 40;
                    Array.Copy(nameBytes, 0, buffer, 17, nameLen);
                    break;
                }
            }
            //单价
            foreach (PLUPrice price in scaledata.Price)
            {
                if (price.TypeID == PLUPriceTypeEnum.Price)
                {
                    // The price is scaled to an integer by 10^DecimalDigits, and the cast
                    // truncates: with 2 digits, 12.345 becomes 1234. The loop has no break, so the
                    // last Price entry wins.
                    BitConverter.GetBytes((int)(price.TypeValue * (int)Math.Pow(10, Command.DecimalDigits))).CopyTo(buffer, 58);
                }
            }
            //标签格式
            foreach (PLULabel label in scaledata.LabelNo)
            {
                if (label.TypeID == PLULabelEnum.FormatNo)
                {
                    // Only the first byte from BitConverter is kept, which is the low byte on
                    // little-endian hosts. As with the price, the last FormatNo entry wins.
                    buffer[62] = BitConverter.GetBytes(label.TypeValue)[0];
                }
            }
            //皮重号
            buffer[63] = (byte)scaledata.TareNo;
            //附加码
            BitConverter.GetBytes((UInt16)scaledata.SANo).CopyTo(buffer, 64);
            //定量重量(计数，价格)
            //计数
            byte[] unitBytes;
            // Offsets 66–69 hold the unit text only for piece-counted items priced by count, and
            // the fixed weight otherwise. The reading side always decodes them as a weight.
            if (scaledata.CountType == PLUCountTypeEnum.Piece && scaledata.PriceMethod == PriceMethodEnum.Count)
            {
                unitBytes = Encoding.Default.GetBytes(scaledata.Unit);
                nameLen = unitBytes.Length < 4 ? unitBytes.Length : 4;
                Array.Copy(unitBytes, 0, buffer, 66, nameLen);
            }
            else//称重
            {
                BitConverter.GetBytes((UInt32)Utility.TransWeight((double)scaledata.FixWeight, 1L)).CopyTo(buffer, 66);
            }
            //组号
            scaledata.GroupNo = 1;
            // The group written is always 1, because the line above overwrites whatever the record
            // held.
            BitConverter.GetBytes((UInt16)scaledata.GroupNo).CopyTo(buffer, 70);
            //标志1
            int flag1 = (int)scaledata.PriceMethod + ((scaledata.ChangePrice ? 1 : 0) << 1) + ((scaledata.Discount ? 1 : 0) << 5) + ((scaledata.RETRO ? 1 : 0) << 13);
            // Bit 0 takes PriceMethod's value, bit 1 ChangePrice, bit 5 Discount and bit 13 RETRO.
            // Example: a PriceMethod value of 1 with ChangePrice and RETRO set gives 1 + 2 + 8192
            // = 8195, stored as bytes 0x03 0x20.
            BitConverter.GetBytes((UInt16)flag1).CopyTo(buffer, 72);
            //保质期
            BitConverter.GetBytes((UInt16)scaledata.BestDate).CopyTo(buffer, 74);
            //限售期
            BitConverter.GetBytes((UInt16)scaledata.SellDate).CopyTo(buffer, 76);
            //效验和
            scaledata.ETNo = 0;
            // The 8-byte write covers offsets 78–85, so the second-level menu copy below must run
            // after it to keep its first four bytes. The reading side reads back only four bytes
            // here.
            BitConverter.GetBytes((UInt64)scaledata.ETNo).CopyTo(buffer, 78);

            //二级菜单名
            foreach (PLUDesc Menu2 in scaledata.PLUName)
            {
                if (Menu2.TypeID == PLUDescTypeEnum.MenuLevel2)
                {
                    nameBytes = Encoding.Default.GetBytes(Menu2.TypeValue);
                    nameLen = nameBytes.Length < 38 ? nameBytes.Length : 38;
                    // At most 38 bytes, filling offsets 82–119 up to the end of the body.
                    Array.Copy(nameBytes, 0, buffer, 82, nameLen);
                    break;
                }
            }
            return buffer;
        }

        /// <summary>
        /// Returns null in two cases: when VerifyData reports the end of the data (Finished is set
        /// true and NextData cleared), and when the bytes fail verification (Finished false). Only
        /// a decoded record sets NextData.
        /// </summary>
        public override MT_CMD_A001 ConvertData(byte[] scaledata, int size, ref GarsaVik.TransferDataParams<MT_CMD_A001> transferParam)
        {

            transferParam.FinishChar = (short)ResponseEnum.NF;
            transferParam.DataLength = 120;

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

            //返回值
            MT_CMD_A001 retData = new MT_CMD_A001();
            // The arrays are pre-sized and then filled by index below: one price, two names (level
            // 1 and level 2), no print-outs and one label.
            retData.Price = new PLUPrice[]{ new PLUPrice()};
            retData.PLUName = new PLUDesc[] { new PLUDesc(), new PLUDesc() };
            retData.PrintOut = new PLUPrintOut[0];
            retData.LabelNo = new PLULabel[] { new PLULabel() };

            //PLU号
            retData.PLUNo = BitConverter.ToInt32(bodyBytes, 0);
            //PLU码
            retData.ItemNo = Encoding.Default.GetString(bodyBytes, 4, 13).Trim(new char[] { '\0' });
            //一级菜单
            retData.PLUName[0].TypeID = PLUDescTypeEnum.MenuLevel1;
            retData.PLUName[0].TypeValue = Encoding.Default.GetString(bodyBytes, 17, 40).Trim(new char[] { '\0' });
            //单价
            retData.Price[0].TypeID = PLUPriceTypeEnum.Price;
            // Reverses the scaling used when writing: raw 1234 with 2 decimal digits gives 12.34.
            retData.Price[0].TypeValue = (decimal)BitConverter.ToInt32(bodyBytes, 58) / (decimal)Math.Pow(10, Command.DecimalDigits);
            //标签号
            retData.LabelNo[0].TypeID = PLULabelEnum.FormatNo;
            retData.LabelNo[0].TypeValue = bodyBytes[62];
            //皮重号
            retData.TareNo = bodyBytes[63];
            //附加码
            retData.SANo = BitConverter.ToUInt16(bodyBytes, 64);
            //固定重量或单价或计数
            retData.FixWeight = Utility.TransWeight(BitConverter.ToInt32(bodyBytes, 66), 1d);
            //标志
            retData.GroupNo = BitConverter.ToUInt16(bodyBytes, 70);
            //标志1
            int flag = bodyBytes[72] & 1;
            // Bit 0 alone gives the price method. If that number is not a defined PriceMethodEnum
            // value, the method stays Value.
            retData.PriceMethod = PriceMethodEnum.Value;
            if (Enum.IsDefined(typeof(PriceMethodEnum), flag))
            {
                retData.PriceMethod = (PriceMethodEnum)flag;
            }
            retData.ChangePrice = ((bodyBytes[72] >> 1) & 1) == 1;
            retData.Discount = ((bodyBytes[72] >> 5) & 1) == 1;
            // ChangePrice and Discount sit in the low byte, but bit 13 lies in the high byte, so
            // RETRO reads the whole 16-bit word.
            retData.RETRO = ((BitConverter.ToUInt16(bodyBytes, 72) >> 13) & 1) == 1;
            //保质期
            retData.BestDate = BitConverter.ToUInt16(bodyBytes, 74);
            //限售期
            retData.SellDate = BitConverter.ToUInt16(bodyBytes, 76);
            //效验和
            retData.ETNo = BitConverter.ToInt32(bodyBytes, 78);
            //二级菜单
            retData.PLUName[1].TypeID = PLUDescTypeEnum.MenuLevel2;
            retData.PLUName[1].TypeValue = Encoding.Default.GetString(bodyBytes, 82, 38).Trim(new char[] { '\0' });

            transferParam.NextData = new MT_CMD_A001();
            // The next request key is the following PLU number.
            transferParam.NextData.PLUNo = retData.PLUNo + 1;
            transferParam.Finished = false;
            return retData;
        }

        /// <summary>
        /// Builds a 12-byte body with the PLU number at 0, then the from and to values at 4 and 8.
        /// </summary>
        public override byte[] Delete(MT_CMD_A001 scaledata, int from, int to)
        {
            byte[] buff = new byte[12];
            //提取主码
            BitConverter.GetBytes(scaledata.PLUNo).CopyTo(buff, 0);
            BitConverter.GetBytes(from).CopyTo(buff, 4);
            BitConverter.GetBytes(to).CopyTo(buff, 8);
            return buff;
        }
        
        public override byte[] DeleteAll()
        {
            byte[] buff = new byte[12];
            // A new byte array is already zero-filled, so the 12 bytes returned are all zero.
            buff.Initialize();//全部置0
            return buff;
        }
    }
}
