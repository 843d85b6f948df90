/*
 * Converts MT_CMD_A001 PLU records to and from an 88-byte layout, and builds 12-byte delete
 * requests. Besides the basic PLU fields, the layout carries a special-price period, a special
 * price and mode, and a manufacture date. The encoder first normalises the item number, then
 * writes fixed offsets using BitConverter and the platform default encoding. The decoder runs the
 * inherited VerifyData, returns null when it reports Finished or anything other than OK, and
 * otherwise reads the same offsets back. Each date part is packed into one byte. The default
 * DateTime is written as zeros and read back as the default again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MTStdDataExchange.Entity;
using PRIRONOR.Framework.LogManager;

namespace GarsaVik.MT_CMD_A001
{
    using MT_CMD_A001 = MTStdDataExchange.Entity.MT_CMD_A001;

    /// <summary>
    /// 暗码数据格式
    /// </summary>
    class MT_CMD_A001_RL00_BRARITO : AbstractConvertScaleData<MT_CMD_A001>
    {
        public MT_CMD_A001_RL00_BRARITO(MTStdScaleInfo scaleInfo, MTStdCommand command)
            : base(scaleInfo, command)
        {
        }

        /// <summary>
        /// Builds the 88-byte record. A null PLU yields 88 zero bytes, and bytes that no step
        /// writes, such as 83, stay zero.
        /// </summary>
        public override byte[] ConvertData(MT_CMD_A001 scaledata, ref TransferDataParams<MT_CMD_A001> transferParam)
        {
            byte[] retData = new byte[88];
            if (scaledata == null)
            {
                return retData;
            }

            BitConverter.GetBytes(scaledata.PLUNo).CopyTo(retData, 0);

            // A 4-character item number gets "20" in front before padding, e.g. "1234" becomes
            // "201234" and then "0000000201234". These changes are stored back on the caller's
            // object.
            if (scaledata.ItemNo.Length == 4)
            {
                scaledata.ItemNo = "20" + scaledata.ItemNo;
            }
            if (scaledata.ItemNo.Length < 13)
            {
                scaledata.ItemNo = scaledata.ItemNo.PadLeft(13, '0');
            }
            else if (scaledata.ItemNo.Length > 13)
            {
                // An item number over 13 characters keeps its last 13, e.g. a 15-character value
                // loses its first two.
                scaledata.ItemNo = scaledata.ItemNo.Substring(scaledata.ItemNo.Length - 13, 13);
            }
            byte[] itemNoBuf = Encoding.Default.GetBytes(scaledata.ItemNo);
            int len = itemNoBuf.Length < 13 ? itemNoBuf.Length : 13;
            // The encoded bytes are capped at 13 so they stay within 4–16.
            Array.Copy(itemNoBuf, 0, retData, 4, len);
            // Only the first cashier-type name is written, up to 28 encoded bytes at 17–44; print
            // names have no slot in this layout.
            foreach (PLUDesc pluName in scaledata.PLUName)
            {
                if (pluName.TypeID == PLUDescTypeEnum.Cashier)
                {
                    byte[] pluNameBuf = Encoding.Default.GetBytes(pluName.TypeValue);
                    len = pluNameBuf.Length < 28 ? pluNameBuf.Length : 28;
                    Array.Copy(pluNameBuf, 0, retData, 17, len);
                    break;
                }
            }

            foreach (PLUPrice price in scaledata.Price)
            {
                if (price.TypeID == PLUPriceTypeEnum.Cashier)
                {
                    // The price is multiplied by 10^DecimalDigits and truncated, e.g. 9.999 with
                    // two digits becomes 999, stored at 46–49.
                    BitConverter.GetBytes((int)(price.TypeValue * (int)Math.Pow(10, Command.DecimalDigits))).CopyTo(retData, 46);
                }
            }

            foreach (PLULabel labelNo in scaledata.LabelNo)
            {
                if (labelNo.TypeID == PLULabelEnum.Cashier)
                {
                    // Only the first byte of the label number is kept.
                    retData[50] = BitConverter.GetBytes(labelNo.TypeValue)[0];
                }
            }
            retData[51] = (byte)scaledata.TareNo;

            BitConverter.GetBytes((ushort)scaledata.SANo).CopyTo(retData, 52);
            // 称重或记价
            if (scaledata.CountType == PLUCountTypeEnum.Normal && scaledata.PriceMethod == PriceMethodEnum.ByAmount)
            {
                // Bytes 54–57 hold up to 4 bytes of unit text for a Normal, amount-priced PLU. Any
                // other PLU stores the fixed weight from Utility.TransWeight there as an unsigned
                // 32-bit value.
                byte[] unitBuf = Encoding.Default.GetBytes(scaledata.Unit);
                len = unitBuf.Length < 4 ? unitBuf.Length : 4;
                Array.Copy(unitBuf, 0, retData, 54, len);
            }
            else
            {
                BitConverter.GetBytes((uint)Utility.TransWeight((double)scaledata.FixWeight, 1)).CopyTo(retData, 54);
            }
            BitConverter.GetBytes((ushort)scaledata.GroupNo).CopyTo(retData, 58); 
            // Option word at 60–61: price method at bit 0, ChangePrice at bit 1, Discount at bit
            // 5, RETRO at bit 13.
            int flags = (int)scaledata.PriceMethod + ((scaledata.ChangePrice ? 1 : 0) << 1) + ((scaledata.Discount ? 1 : 0) << 5) + ((scaledata.RETRO ? 1 : 0) << 13);
            BitConverter.GetBytes((ushort)flags).CopyTo(retData, 60);
            BitConverter.GetBytes((ushort)scaledata.BestDate).CopyTo(retData, 62);
            BitConverter.GetBytes((ushort)scaledata.SellDate).CopyTo(retData, 64);
            BitConverter.GetBytes((ushort)scaledata.ETNo).CopyTo(retData, 66);
            // new DateTime() equals DateTime.MinValue and serves as the marker for an unset date.
            DateTime zeroTime = new DateTime();  
            // An unset special-price start is sent as five zero bytes. The decoder cannot parse
            // that and turns it back into the default DateTime.
            if (scaledata.SpStartTime == zeroTime)
            {
                retData[68] = 0;
                retData[69] = 0;
                retData[70] = 0;
                retData[71] = 0;
                retData[72] = 0;
            }
            else
            {
                // The "%y" format gives the year without century and without a leading zero, e.g.
                // 2024 gives "24" and 2005 gives "5", so it fits one byte. Month, day, hour and
                // minute follow at 69–72.
                retData[68] = Byte.Parse(scaledata.SpStartTime.ToString("%y"));
                retData[69] = (byte)scaledata.SpStartTime.Month;
                retData[70] = (byte)scaledata.SpStartTime.Day;
                retData[71] = (byte)scaledata.SpStartTime.Hour;
                retData[72] = (byte)scaledata.SpStartTime.Minute;
            }

            if (scaledata.SpEndTime == zeroTime)
            {
                retData[73] = 0;
                retData[74] = 0;
                retData[75] = 0;
                retData[76] = 0;
                retData[77] = 0;
            }
            else
            {
                // The end time uses the same five-byte layout (year, month, day, hour, minute) at
                // 73–77.
                retData[73] = Byte.Parse(scaledata.SpEndTime.ToString("%y"));
                retData[74] = (byte)scaledata.SpEndTime.Month;
                retData[75] = (byte)scaledata.SpEndTime.Day;
                retData[76] = (byte)scaledata.SpEndTime.Hour;
                retData[77] = (byte)scaledata.SpEndTime.Minute;
            } 
            // The special price is scaled like the normal price and stored at 78–81. SpMode takes
            // byte 82, and byte 83 stays zero.
            BitConverter.GetBytes((int)(scaledata.SpPrice * (int)Math.Pow(10, Command.DecimalDigits))).CopyTo(retData, 78);
            retData[82] = (byte)scaledata.SpMode;
            // The manufacture date keeps the full year as 16 bits at 84–85, then month and day. An
            // unset date is all zeros, which the decoder maps back to DateTime.MinValue.
            if (scaledata.MFDate == zeroTime)
            {
                BitConverter.GetBytes((ushort)0).CopyTo(retData, 84);
                retData[86] = 0;
                retData[87] = 0;
            }
            else
            {
                DateTime MFDate = scaledata.MFDate;
                BitConverter.GetBytes((ushort)MFDate.Year).CopyTo(retData, 84);
                retData[86] = (byte)scaledata.MFDate.Month;
                retData[87] = (byte)scaledata.MFDate.Day;
            }
            return retData;
        }

        /// <summary>
        /// Decodes one 88-byte record. A Finished result sets Finished true, any other non-OK
        /// result sets it false, and both return null.
        /// </summary>
        public override MT_CMD_A001 ConvertData(byte[] scaledata, int size, ref TransferDataParams<MT_CMD_A001> transferParam)
        {
            // The finish response and record length are set before VerifyData, which receives
            // transferParam by reference.
            transferParam.FinishChar = (short)ResponseEnum.NF;
            transferParam.DataLength = 88;

            MT_CMD_A001 rtData = null;

            byte[] databuf;
            VerifyResult ret = VerifyData(scaledata, size,out databuf,ref transferParam);

            if (ret == VerifyResult.Finished)
            {
                transferParam.NextData = null;
                transferParam.Finished = true;
                return null;
            }
            
            if (ret != VerifyResult.OK)
            {
                transferParam.Finished = false;
                return null;
            }
            // Only one name slot is created, matching the single cashier name in this layout.
            rtData = new MT_CMD_A001()
            {
                Price = new PLUPrice[1] { new PLUPrice() },
                PLUName = new PLUDesc[1] { new PLUDesc() },
                     PrintOut = new PLUPrintOut[0],
                     LabelNo = new PLULabel[1] { new PLULabel() }
            };

            rtData.PLUNo = BitConverter.ToInt32(databuf, 0);
            rtData.ItemNo = Encoding.Default.GetString(databuf, 4, 13).Trim('\0');  
            rtData.PLUName[0].TypeID = PLUDescTypeEnum.Cashier;
            rtData.PLUName[0].TypeValue = Encoding.Default.GetString(databuf, 17, 28).Trim('\0');
            rtData.Price[0].TypeID = PLUPriceTypeEnum.Cashier;
            rtData.Price[0].TypeValue = (decimal)BitConverter.ToInt32(databuf, 46) / (decimal)Math.Pow(10, Command.DecimalDigits); 

            rtData.LabelNo[0].TypeID = PLULabelEnum.Cashier;
            rtData.LabelNo[0].TypeValue = databuf[50];
            rtData.TareNo = databuf[51];

            rtData.SANo = BitConverter.ToUInt16(databuf, 52);
            // Bytes 54–57 are always decoded as a fixed weight; unit text is not read back.
            rtData.FixWeight = Utility.TransWeight(BitConverter.ToInt32(databuf, 54), 1d); 
            rtData.GroupNo = BitConverter.ToUInt16(databuf, 58);

            int flags = BitConverter.ToUInt16(databuf, 60);    // 计价方法 记价折扣变价 保价
            // Only bit 0 gives the price method, which falls back to 0 if the enum does not define
            // that value.
            int priceMethod = flags & 0x01;
            rtData.PriceMethod = (PriceMethodEnum)0;
            if (Enum.IsDefined(typeof(PriceMethodEnum), priceMethod))  // 防止 新机器传上来的值收银机内已经没有定义
            {
                rtData.PriceMethod = (PriceMethodEnum)priceMethod;
            }
            rtData.ChangePrice = (flags >> 1 & 0x01) == 1;
            rtData.Discount = (flags >> 5 & 0x01) == 1;
            rtData.RETRO = (flags >> 13 & 0x01) == 1;

            rtData.BestDate = BitConverter.ToUInt16(databuf, 62);
            rtData.SellDate = BitConverter.ToUInt16(databuf, 64);
            rtData.ETNo = BitConverter.ToUInt16(databuf, 66);

            // Each date part is one raw byte, so the bytes 24, 3, 5, 14, 30 give "24-3-5
            // 14:30:00". Parsing with zh-CN then expands the two-digit year by that culture's
            // calendar.
            const string dateStr = "{0}-{1}-{2} {3}:{4}:00"; 
            string SpStartTimeStr = string.Format(dateStr, databuf[68], databuf[69], databuf[70], databuf[71], databuf[72]);
            string SpEndTimeStr = string.Format(dateStr, databuf[73], databuf[74], databuf[75], databuf[76], databuf[77]);
            System.Globalization.CultureInfo provider = new System.Globalization.CultureInfo("zh-CN", false);
            DateTime SpStartTime = new DateTime();  
            // A failed parse, including the all-zero form of an unset time, leaves the default
            // DateTime and logs the text that failed.
            if (!DateTime.TryParse(SpStartTimeStr, provider, System.Globalization.DateTimeStyles.None, out SpStartTime))
            {
                SpStartTime = new DateTime();
                MTLogger.WriteLog("DateTime Error " + SpStartTimeStr);
            }

            DateTime SpEndTime = new DateTime(); 
            if (!DateTime.TryParse(SpEndTimeStr, provider, System.Globalization.DateTimeStyles.None, out SpEndTime))
            {
                SpEndTime = new DateTime();
                MTLogger.WriteLog("DateTime Error " + SpEndTimeStr);
            }
            rtData.SpStartTime = SpStartTime; 
            rtData.SpEndTime = SpEndTime;
            // The special price is divided by 10^DecimalDigits, reversing the encoder.
            rtData.SpPrice = (decimal)BitConverter.ToInt32(databuf, 78) / (decimal)Math.Pow(10, Command.DecimalDigits);
            rtData.SpMode = databuf[82];
            ushort MFYear = BitConverter.ToUInt16(databuf, 84);
            // Year 0 means no manufacture date. DateTime.MinValue equals the encoder's zero
            // marker, so an unset date round-trips.
            if (MFYear == 0)
            {
                rtData.MFDate = DateTime.MinValue;
            }
            else
            {
                rtData.MFDate = new DateTime(MFYear, databuf[86], databuf[87], 0, 0, 0);
            }

            // Sets up a request for PLUNo + 1 with Finished left false.
            transferParam.NextData = new MT_CMD_A001();
            transferParam.NextData.PLUNo = rtData.PLUNo + 1;
            transferParam.Finished = false;
            return rtData;
        }

        public override byte[] Delete(MT_CMD_A001 scaledata, int from, int to)
        {
            // The delete request holds the PLU number, from and to as 32-bit integers, 12 bytes in
            // all.
            byte[] data = new byte[12];
            BitConverter.GetBytes(scaledata.PLUNo).CopyTo(data, 0);
            BitConverter.GetBytes(from).CopyTo(data, 4);
            BitConverter.GetBytes(to).CopyTo(data, 8);
            return data;
        }

        public override byte[] DeleteAll()
        {
            // A fresh byte array is already zero, giving a 12-byte all-zero delete-all request.
            byte[] data = new byte[12];
            data.Initialize();
            return data;
        }
    }
}
