/*
 * Converts MT_CMD_A001 PLU records to and from a fixed 96-byte binary layout, and builds 12-byte
 * delete requests. The encoder writes each field at a fixed offset using BitConverter and the
 * platform default text encoding. The decoder first runs the inherited VerifyData and returns null
 * when it reports Finished or any result other than OK; otherwise it reads the same offsets back.
 * After each decoded record it stores a new request in transferParam.NextData with the PLU number
 * one higher. Prices are scaled by Command.DecimalDigits in both directions, so a record read back
 * matches the one sent only while that setting is unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MTStdDataExchange.Entity;

namespace GarsaVik.MT_CMD_A001
{
    using MT_CMD_A001 = MTStdDataExchange.Entity.MT_CMD_A001;

    /// 服饰专用标准机 
    class MT_CMD_A001_8442 : AbstractConvertScaleData<MT_CMD_A001>
    {
        public MT_CMD_A001_8442(MTStdScaleInfo scaleInfo, MTStdCommand command)
            : base(scaleInfo, command)
        {
        }

        /// <summary>
        /// Builds the 96-byte record field by field at fixed offsets. Bytes that no step writes
        /// stay zero, and a null PLU yields 96 zero bytes.
        /// </summary>
        public override byte[] ConvertData(MT_CMD_A001 scaledata, ref TransferDataParams<MT_CMD_A001> transferParam)
        {
            byte[] retData = new byte[96];
            if (scaledata == null)
            {
                return retData;
            }

            BitConverter.GetBytes(scaledata.PLUNo).CopyTo(retData, 0);
            // Pads ItemNo on the left with zeros to 13 characters and stores the result back on
            // the caller's object, e.g. "12345" becomes "0000000012345". A longer value is left as
            // is, and the next line keeps only its first 13 characters.
            scaledata.ItemNo = scaledata.ItemNo.PadLeft(13, '0');

            int len = scaledata.ItemNo.Length < 13 ? scaledata.ItemNo.Length : 13;
            // The item number occupies bytes 4–16; the cashier name starts right after, at 17.
            Encoding.Default.GetBytes(scaledata.ItemNo.Substring(0, len)).CopyTo(retData, 4);

            // Cashier and print names go to separate 28-byte slots, 17–44 and 45–72. Each name is
            // cut to 28 characters and then to 28 encoded bytes. If several entries share a type,
            // the last one processed overwrites the slot.
            foreach (PLUDesc pluName in scaledata.PLUName)
            {
                if (pluName.TypeID == PLUDescTypeEnum.Cashier)
                {
                    len = pluName.TypeValue.Length < 28 ? pluName.TypeValue.Length : 28;
                    byte[] nameBytes = Encoding.Default.GetBytes(pluName.TypeValue.Substring(0, len));
                    Array.Copy(nameBytes, 0, retData, 17, Math.Min(nameBytes.Length, 28));
                }
                if (pluName.TypeID == PLUDescTypeEnum.Print)
                {
                    len = pluName.TypeValue.Length < 28 ? pluName.TypeValue.Length : 28;
                    byte[] nameBytes = Encoding.Default.GetBytes(pluName.TypeValue.Substring(0, len));
                    Array.Copy(nameBytes, 0, retData, 45, Math.Min(nameBytes.Length, 28));
                }
            }

            foreach (PLUPrice price in scaledata.Price)
            {
                if (price.TypeID == PLUPriceTypeEnum.Cashier)
                {
                    // The price is multiplied by 10^DecimalDigits and truncated to an integer,
                    // e.g. 12.345 with two digits gives 1234, stored at 74–77. The decoder divides
                    // by the same factor.
                    BitConverter.GetBytes((int)(price.TypeValue * (int)Math.Pow(10, Command.DecimalDigits))).CopyTo(retData, 74);
                }
            }

            foreach (PLULabel labelNo in scaledata.LabelNo)
            {
                if (labelNo.TypeID == PLULabelEnum.Cashier)
                {
                    // Only the first byte that BitConverter produces for the label number is kept,
                    // which is the low byte on a little-endian machine.
                    retData[78] = BitConverter.GetBytes(labelNo.TypeValue)[0];
                }
            }

            retData[79] = (byte)scaledata.TareNo;

            BitConverter.GetBytes((ushort)scaledata.SANo).CopyTo(retData, 80);
            // 称重或记价
            if (scaledata.CountType == PLUCountTypeEnum.Normal && scaledata.PriceMethod == PriceMethodEnum.ByAmount)
            {
                // Bytes 82–85 are shared. A Normal count type priced by amount stores up to 4
                // bytes of unit text there; any other PLU stores the fixed weight from
                // Utility.TransWeight as an unsigned 32-bit value.
                len = scaledata.Unit.Length < 4 ? scaledata.Unit.Length : 4;
                byte[] unitBytes = Encoding.Default.GetBytes(scaledata.Unit.Substring(0, len));
                Array.Copy(unitBytes, 0, retData, 82, Math.Min(unitBytes.Length, 4));
            }
            else
            {
                BitConverter.GetBytes((uint)Utility.TransWeight((double)scaledata.FixWeight, 1)).CopyTo(retData, 82);
            }
            BitConverter.GetBytes((ushort)scaledata.GroupNo).CopyTo(retData, 86);

            // Packs the options into one 16-bit word: the price method's numeric value at bit 0,
            // ChangePrice at bit 1, Discount at bit 5 and RETRO at bit 13. For example, method 1
            // with ChangePrice and RETRO set gives 1 + 2 + 8192 = 8195.
            int flags = (int)scaledata.PriceMethod + ((scaledata.ChangePrice ? 1 : 0) << 1) + ((scaledata.Discount ? 1 : 0) << 5) + ((scaledata.RETRO ? 1 : 0) << 13);
            BitConverter.GetBytes((ushort)flags).CopyTo(retData, 88);
            // BestDate, SellDate and ETNo fill the last three 16-bit slots, 90–95, ending exactly
            // at the record length.
            BitConverter.GetBytes((ushort)scaledata.BestDate).CopyTo(retData, 90);
            BitConverter.GetBytes((ushort)scaledata.SellDate).CopyTo(retData, 92);
            BitConverter.GetBytes((ushort)scaledata.ETNo).CopyTo(retData, 94);

            return retData;
        }

        /// <summary>
        /// Decodes one received record. It returns null both when the transfer is finished and when
        /// verification fails; transferParam.Finished is true only in the first case.
        /// </summary>
        public override MT_CMD_A001 ConvertData(byte[] scaledata, int size, ref TransferDataParams<MT_CMD_A001> transferParam)
        {
            // The finish response and record length are set before VerifyData, which receives
            // transferParam by reference.
            transferParam.FinishChar = (short)ResponseEnum.NF;
            transferParam.DataLength = 96;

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
            // Creates one price, two names (cashier, then print) and one label, so the fixed slots
            // below can be filled by index.
            rtData = new MT_CMD_A001()
            {
                Price = new PLUPrice[1] { new PLUPrice() },
                PLUName = new PLUDesc[2] { new PLUDesc(), new PLUDesc() },
                     PrintOut = new PLUPrintOut[0],
                     LabelNo = new PLULabel[1] { new PLULabel() }
            };

            rtData.PLUNo = BitConverter.ToInt32(databuf, 0);
            rtData.ItemNo = Encoding.Default.GetString(databuf, 4, 13).Trim('\0');  
            rtData.PLUName[0].TypeID = PLUDescTypeEnum.Cashier;
            rtData.PLUName[0].TypeValue = Encoding.Default.GetString(databuf, 17, 28).Trim('\0');
            rtData.PLUName[1].TypeID = PLUDescTypeEnum.Print;
            rtData.PLUName[1].TypeValue = Encoding.Default.GetString(databuf, 45, 28).Trim('\0');
            rtData.Price[0].TypeID = PLUPriceTypeEnum.Cashier;
            // Reverses the encoder's scaling, e.g. a stored 1234 with two decimal digits becomes
            // 12.34.
            rtData.Price[0].TypeValue = (decimal)BitConverter.ToInt32(databuf, 74) / (decimal)Math.Pow(10, Command.DecimalDigits); 

            rtData.LabelNo[0].TypeID = PLULabelEnum.Cashier;
            rtData.LabelNo[0].TypeValue = databuf[78];
            rtData.TareNo = databuf[79];

            rtData.SANo = BitConverter.ToUInt16(databuf, 80);
            // Bytes 82–85 are always read as a fixed weight, even for a PLU whose encoder wrote
            // unit text there; Unit is not set.
            rtData.FixWeight = Utility.TransWeight(BitConverter.ToInt32(databuf, 82), 1d); 
            rtData.GroupNo = BitConverter.ToUInt16(databuf, 86);

            int flags = BitConverter.ToUInt16(databuf, 88);    // 计价方法 记价折扣变价 保价
            // Only bit 0 is taken as the price method, and it falls back to value 0 if
            // PriceMethodEnum does not define the value.
            int priceMethod = flags & 0x01;
            rtData.PriceMethod = (PriceMethodEnum)0;
            if (Enum.IsDefined(typeof(PriceMethodEnum), priceMethod))  // 防止 新机器传上来的值收银机内已经没有定义
            {
                rtData.PriceMethod = (PriceMethodEnum)priceMethod;
            }
            rtData.ChangePrice = (flags >> 1 & 0x01) == 1;
            rtData.Discount = (flags >> 5 & 0x01) == 1;
            rtData.RETRO = (flags >> 13 & 0x01) == 1;

            rtData.BestDate = BitConverter.ToUInt16(databuf, 90);
            rtData.SellDate = BitConverter.ToUInt16(databuf, 92);
            rtData.ETNo = BitConverter.ToUInt16(databuf, 94); 

            // Leaves a request for PLUNo + 1 with Finished false, so the following exchange can
            // ask for the next record.
            transferParam.NextData = new MT_CMD_A001();
            transferParam.NextData.PLUNo = rtData.PLUNo + 1;
            transferParam.Finished = false;
            return rtData;
        }

        public override byte[] Delete(MT_CMD_A001 scaledata, int from, int to)
        {
            // The delete request holds the PLU number, then from and to, each as a 32-bit integer,
            // 12 bytes in all.
            byte[] data = new byte[12];
            BitConverter.GetBytes(scaledata.PLUNo).CopyTo(data, 0);
            BitConverter.GetBytes(from).CopyTo(data, 4);
            BitConverter.GetBytes(to).CopyTo(data, 8);
            return data;
        }

        public override byte[] DeleteAll()
        {
            byte[] data = new byte[12];
            // A new byte array is already all zero, so the delete-all request is 12 zero bytes.
            data.Initialize();
            return data;
        }
    }
}
