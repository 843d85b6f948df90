/*
 * Translates item records between the MT_CMD_A001 entity and a fixed 68-byte record in both
 * directions, and builds 12-byte delete requests. The encoder writes fields at fixed offsets, and
 * the decoder reads the same offsets back once VerifyData reports OK. Reading goes record by
 * record: each decoded record puts a new entity with the next PLUNo in transferParam.NextData and
 * leaves Finished false, until VerifyData reports Finished. Prices on both sides are scaled by 10
 * to the power Command.DecimalDigits.
 */
using System;
using System.Collections.Generic;
using System.Text;
using MTStdDataExchange.Entity;

namespace GarsaVik.MT_CMD_A001
{
    class MT_CMD_A001_RL00 : AbstractConvertScaleData<MTStdDataExchange.Entity.MT_CMD_A001>
    {
        /// <param name="scaleInfo">秤信息</param>
        /// <param name="command">MTSCP命令信息</param>
        public MT_CMD_A001_RL00(MTStdScaleInfo scaleInfo, MTStdCommand command)
            : base(scaleInfo, command)
        { 
        }
        /// <returns>秤指令数据</returns>
        public override Byte[] ConvertData(MTStdDataExchange.Entity.MT_CMD_A001 scaledata, ref TransferDataParams<MTStdDataExchange.Entity.MT_CMD_A001> transferParam)
        {
            // A null entity yields 68 zero bytes. Layout: PLUNo 0–3, ItemNo 4–16, name 17–44,
            // price 46–49, label 50, tare 51, SANo 52–53, unit or weight 54–57, group 58–59, flags
            // 60–61, BestDate 62–63, SellDate 64–65, ETNo 66–67.
            Byte[] buffer = new Byte[68];

            if (scaledata == null)
            {
                return buffer;
            }

            System.BitConverter.GetBytes(scaledata.PLUNo).CopyTo(buffer, 0);

            // ItemNo is made exactly 13 characters long. "123" becomes "0000000000123", and longer
            // values keep their last 13 characters, so the Substring below takes the whole string.
            if (scaledata.ItemNo.Length < 13)
            {
                scaledata.ItemNo = scaledata.ItemNo.PadLeft(13,'0');
            }
            else if (scaledata.ItemNo.Length > 13)
            {
                scaledata.ItemNo = scaledata.ItemNo.Substring(scaledata.ItemNo.Length - 13, 13);
            }

            int len = scaledata.ItemNo.Length < 13 ? scaledata.ItemNo.Length : 13;
            Encoding.Default.GetBytes(scaledata.ItemNo.Substring(0,len)).CopyTo(buffer, 4);

            // Only the first Root description is written, cut to 28 characters and then to 28
            // bytes.
            foreach (PLUDesc desc in scaledata.PLUName)
            {
                if (desc.TypeID == PLUDescTypeEnum.Root)
                {
                    len = desc.TypeValue.Length < 28 ? desc.TypeValue.Length : 28;
                    byte[] nameBytes = Encoding.Default.GetBytes(desc.TypeValue.Substring(0, len));
                    Array.Copy(nameBytes, 0, buffer, 17, Math.Min(nameBytes.Length, 28));
                    break;
                }
            }

            // When there are several Price1 entries, the last one wins. With DecimalDigits 2,
            // 12.345 becomes (Int32)1234.5 = 1234, so digits beyond the scale are dropped.
            foreach (PLUPrice price in scaledata.Price)
            {
                if (price.TypeID == PLUPriceTypeEnum.Price1)
                {
                    System.BitConverter.GetBytes((Int32)(price.TypeValue * (int)System.Math.Pow(10, Command.DecimalDigits))).CopyTo(buffer, 46);
                }
            }

            // Only one byte of the label value is stored.
            foreach (PLULabel label in scaledata.LabelNo)
            {
                if (label.TypeID == PLULabelEnum.fixlabel)
                {
                    buffer[50] = System.BitConverter.GetBytes(label.TypeValue)[0];
                }
            }

            buffer[51] = (byte)scaledata.TareNo;

            System.BitConverter.GetBytes((UInt16)scaledata.SANo).CopyTo(buffer, 52);

            // Bytes 54–57 hold either up to 4 bytes of unit text, for wupin items priced by count,
            // or the fixed weight as a UInt32. The decoder always reads them as a weight.
            if (scaledata.CountType == PLUCountTypeEnum.wupin && scaledata.PriceMethod == PriceMethodEnum.Count)
            {
                len = scaledata.Unit.Length < 4 ? scaledata.Unit.Length : 4;
                byte[] unitBytes = Encoding.Default.GetBytes(scaledata.Unit.Substring(0,len));
                Array.Copy(unitBytes, 0, buffer, 54, Math.Min(unitBytes.Length, 4));
            }
            else
            {
                
                System.BitConverter.GetBytes((UInt32)Utility.TransWeight((double)scaledata.FixWeight, 1)).CopyTo(buffer, 54);
            }

            System.BitConverter.GetBytes((UInt16)(scaledata.GroupNo)).CopyTo(buffer, 58);

            // PriceMethod's integer value is added unshifted, ChangePrice is bit 1, Discount bit 5
            // and RETRO bit 13. With PriceMethod 1, ChangePrice and RETRO set: 1 + 2 + 8192 =
            // 8195.
            int flags = (int)scaledata.PriceMethod + ((scaledata.ChangePrice ? 1 : 0) << 1) + ((scaledata.Discount ? 1 : 0) << 5) + ((scaledata.RETRO ? 1 : 0) << 13);

            System.BitConverter.GetBytes((UInt16)flags).CopyTo(buffer, 60);

            System.BitConverter.GetBytes((UInt16)scaledata.BestDate).CopyTo(buffer, 62);

            System.BitConverter.GetBytes((UInt16)scaledata.SellDate).CopyTo(buffer, 64);

            System.BitConverter.GetBytes((UInt16)scaledata.ETNo).CopyTo(buffer, 66);

            return buffer;
        }

        public override MTStdDataExchange.Entity.MT_CMD_A001 ConvertData(byte[] scaledata,int size,ref TransferDataParams<MTStdDataExchange.Entity.MT_CMD_A001> transferParam)
        {
            // These are set before VerifyData, which receives transferParam by ref.
            transferParam.FinishChar = (short)ResponseEnum.NF;
            transferParam.DataLength = 68;

            byte[] result;
            var verifyResult = VerifyData(scaledata, size, out result, ref transferParam);
            
            // Finished ends the transfer. Any other non-OK result means the record is incomplete,
            // so null is returned with Finished false.
            if (verifyResult == VerifyResult.Finished)
            {
                transferParam.NextData = null;
                transferParam.Finished = true;
                return null;
            }
            
            if (verifyResult != VerifyResult.OK)
            {
                //数据没有完成
                transferParam.Finished = false;
                return null;
            }

            // Each collection gets one entry filled from its fixed slot.
            MTStdDataExchange.Entity.MT_CMD_A001 retData = new MTStdDataExchange.Entity.MT_CMD_A001();
            retData.Price = new PLUPrice[1];
            retData.Price[0] = new PLUPrice();
            retData.PLUName = new PLUDesc[1];
            retData.PLUName[0] = new PLUDesc();
            retData.PrintOut = new PLUPrintOut[0] ;//这段通讯不需要传打印字段到秤中
            retData.LabelNo = new PLULabel[1];
            retData.LabelNo[0] = new PLULabel();
            retData.PLUNo = BitConverter.ToInt32(result, 0);
            retData.ItemNo = Encoding.Default.GetString(result, 4, 13).Trim(new char[]{'\0'});
            retData.PLUName[0].TypeID = PLUDescTypeEnum.Root;
            retData.PLUName[0].TypeValue = Encoding.Default.GetString(result, 17, 28).Trim(new char[] { '\0' });
            retData.Price[0].TypeID = PLUPriceTypeEnum.Price1;
            // Reverses the encoder's scaling: 1234 with DecimalDigits 2 gives 12.34.
            retData.Price[0].TypeValue = (decimal)BitConverter.ToInt32(result, 46)/(int)Math.Pow(10,Command.DecimalDigits);
            retData.LabelNo[0].TypeID = PLULabelEnum.fixlabel;
            retData.LabelNo[0].TypeValue = result[50];
            retData.TareNo = result[51];
            retData.SANo = BitConverter.ToUInt16(result, 52);
            retData.FixWeight = Utility.TransWeight(BitConverter.ToInt32(result, 54),1d);
            retData.GroupNo = BitConverter.ToUInt16(result, 58);
            // Only bit 0 is taken as the price method, and ByWeight is kept if that value is not a
            // defined member.
            UInt16 priceMethod = (UInt16)(result[60] & 0x0001)  ;
            retData.PriceMethod = PriceMethodEnum.ByWeight;
            if (Enum.IsDefined(typeof(PriceMethodEnum), (int)priceMethod))
            {
                retData.PriceMethod = (PriceMethodEnum)priceMethod; 
            } 

            retData.ChangePrice = ((result[60] >> 1) & 0x0001) == 1;
            retData.Discount = ((result[60] >> 5) & 0x0001) == 1;
            // Bit 13 lies in byte 61, so the whole 16-bit word is read.
            retData.RETRO = ((BitConverter.ToUInt16(result, 60) >> 13) & 0x0001) == 1;
            retData.BestDate = BitConverter.ToUInt16(result, 62);
            retData.SellDate = BitConverter.ToUInt16(result, 64);
            retData.ETNo = BitConverter.ToUInt16(result, 66);

            // The next request asks for the following PLU number.
            transferParam.NextData = new MTStdDataExchange.Entity.MT_CMD_A001();
            transferParam.NextData.PLUNo = retData.PLUNo + 1;
            transferParam.Finished = false;
            return retData;
        }

        /// <param name="from">起始序号</param>
        /// <param name="to">结束序号</param>
        public override Byte[] Delete(MTStdDataExchange.Entity.MT_CMD_A001 scaledata, int from, int to)
        {
            // PLUNo, from and to go in as 4-byte integers at offsets 0, 4 and 8.
            Byte[] buffer = new Byte[12];

            System.BitConverter.GetBytes(scaledata.PLUNo).CopyTo(buffer, 0);
            System.BitConverter.GetBytes(from).CopyTo(buffer, 4);
            System.BitConverter.GetBytes(to).CopyTo(buffer, 8);

            return buffer;
        }

        /// <returns>全部删除的秤指令数据</returns>
        public override Byte[] DeleteAll()
        {
            // A new byte array is already all zero, so all three fields are 0.
            Byte[] buffer = new Byte[12];
            buffer.Initialize();//将所有值置为零,删除全部
            return buffer;
        }
    }
}
