/*
 * Converts a MT_CMD_A001 product record to and from a fixed 70-byte layout in BitConverter byte
 * order, and builds 12-byte delete requests. The writing ConvertData fills fields at fixed offsets
 * and leaves anything it does not set as zero. The reading ConvertData first passes the reply
 * through VerifyData and then decodes the same offsets back into a new record. After each decoded
 * record, transferParam.NextData holds the next PLU number and Finished stays false. A Finished
 * verify result clears NextData and sets Finished instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using MTStdDataExchange.Entity;

namespace GarsaVik.MT_CMD_A001
{
    using MTStdDataExchange.Entity;

    internal class MT_CMD_A001_RL00_RALDAVAN : AbstractConvertScaleData<MT_CMD_A001>
    {
        public MT_CMD_A001_RL00_RALDAVAN(MTStdScaleInfo scaleInfo, MTStdCommand command)
            : base(scaleInfo, command)
        {
        }

        /// <summary>
        /// Layout: PLUNo 0-3, ItemNo 4-16, name 17-44, price 46-49, label 50, tare 51, SANo 52-53,
        /// unit or fixed weight 54-57, GroupNo 58-59, display-mode flags 60-61, then BestDate,
        /// SellDate, ETNo and DepartNo in two bytes each from 62. A null record yields 70 zero
        /// bytes, and byte 45 is never written.
        /// </summary>
        public override byte[] ConvertData(MT_CMD_A001 scaledata, ref TransferDataParams<MT_CMD_A001> transferParam)
        {
            byte[] send = new byte[70];

            if (scaledata == null)
            {
                return send;
            }

            BitConverter.GetBytes(scaledata.PLUNo).CopyTo(send, 0);

            // ItemNo is forced to exactly 13 characters and written back onto the passed record.
            // "12345" becomes "0000000012345", and a 15-character value keeps only its last 13
            // characters.
            if (scaledata.ItemNo.Length < 13)
            {
                scaledata.ItemNo = scaledata.ItemNo.PadLeft(13, '0');
            }
            else if (scaledata.ItemNo.Length > 13)
            {
                scaledata.ItemNo = scaledata.ItemNo.Substring(scaledata.ItemNo.Length - 13, 13);
            }

            byte[] itemNoByte = System.Text.Encoding.Default.GetBytes(scaledata.ItemNo);
            // The default code page may give more than one byte per character, so the copy is
            // still capped at 13 bytes.
            int size = itemNoByte.Length < 13 ? itemNoByte.Length : 13;
            Array.Copy(itemNoByte, 0, send, 4, size);


            // Only the first name entry of type _POST_NAME1 is used, cut to 28 bytes.
            foreach (PLUDesc pluDesc in scaledata.PLUName)
            {
                if (pluDesc.TypeID == PLUDescTypeEnum._POST_NAME1)
                {
                    byte[] pluNameByte = System.Text.Encoding.Default.GetBytes(pluDesc.TypeValue);
                    size = pluNameByte.Length < 28 ? pluNameByte.Length : 28;
                    Array.Copy(pluNameByte, 0, send, 17, size);
                    break;
                }
            }

            foreach (PLUPrice price in scaledata.Price)
            {
                if (price.TypeID == PLUPriceTypeEnum._POST_PRICE1)
                {
                    // The price is scaled to an integer by Command.DecimalDigits and truncated:
                    // with 2 digits, 12.34 becomes 1234. The loop has no break, so if several
                    // entries are _POST_PRICE1, the last one written is what stays.
                    BitConverter.GetBytes((int)(price.TypeValue * (int)Math.Pow(10, Command.DecimalDigits))).CopyTo(send, 46);
                }
            }

            foreach (PLULabel label in scaledata.LabelNo)
            {
                if (label.TypeID == PLULabelEnum._POST_LABEL_NO1)
                {
                    // Only the first byte from BitConverter is kept, which on a little-endian
                    // machine is the low-order byte: 258 is stored as 2.
                    send[50] = BitConverter.GetBytes(label.TypeValue)[0];
                }
            }

            send[51] = (byte)scaledata.TareNo;
            BitConverter.GetBytes((ushort)scaledata.SANo).CopyTo(send, 52);

            // Bytes 54-57 hold the unit text (up to 4 bytes) only for weighed items priced by unit
            // price. Every other item stores the fixed weight there instead.
            if (scaledata.CountType == PLUCountTypeEnum._Weight && scaledata.PriceMethod == PriceMethodEnum._UNITPRICE)
            {
                byte[] pluUnit = System.Text.Encoding.Default.GetBytes(scaledata.Unit);
                size = pluUnit.Length < 4 ? pluUnit.Length : 4;
                Array.Copy(pluUnit, 0, send, 54, size);
            }
            else
            {
                BitConverter.GetBytes((uint)Utility.TransWeight((double)scaledata.FixWeight, 1)).CopyTo(send, 54);
            }

            BitConverter.GetBytes((ushort)scaledata.GroupNo).CopyTo(send, 58);

            // In the display-mode word, PriceMethod's numeric value fills the low bits,
            // ChangePrice is bit 1, Discount bit 5 and RETRO bit 13. The two print-out flags take
            // bits 14 and 15. With price method 0 and both ChangePrice and Discount set, the value
            // is 2 + 32 = 34, and adding RETRO gives 8226.
            int dispMode = (int)scaledata.PriceMethod + ((scaledata.ChangePrice ? 1 : 0) << 1)
                + ((scaledata.Discount ? 1 : 0) << 5)
                + ((scaledata.RETRO ? 1 : 0) << 13);

            foreach (PLUPrintOut printOut in scaledata.PrintOut)
            {
                if (printOut.TypeID == PrintOutEnum._PRINT_BW)
                {
                    // Any nonzero print-out value counts as set.
                    dispMode += ((int)printOut.TypeValue == 0 ? 0 : 1) << 14;
                }
                if (printOut.TypeID == PrintOutEnum._PRINT_FLAG)
                {
                    dispMode += ((int)printOut.TypeValue == 0 ? 0 : 1) << 15;
                }
            }

            // Only the low 16 bits are kept, which covers every bit up to 15.
            BitConverter.GetBytes((ushort)dispMode).CopyTo(send, 60);

            BitConverter.GetBytes((ushort)scaledata.BestDate).CopyTo(send, 62);
            BitConverter.GetBytes((ushort)scaledata.SellDate).CopyTo(send, 64);
            BitConverter.GetBytes((ushort)scaledata.ETNo).CopyTo(send, 66);
            BitConverter.GetBytes((ushort)scaledata.DepartNo).CopyTo(send, 68);

            return send;
        }

        public override MT_CMD_A001 ConvertData(byte[] scaledata, int size, ref TransferDataParams<MT_CMD_A001> transferParam)
        {
            #region 数据验证
            // The reply must be a 70-byte record with NF as finish character. VerifyData returns
            // the record bytes through body.
            transferParam.FinishChar = (short)ResponseEnum.NF;
            transferParam.DataLength = 70;

            byte[] body;
            VerifyResult result = VerifyData(scaledata, size, out body, ref transferParam);
            // Finished means no record comes back and NextData is cleared. Any other non-OK result
            // returns null with Finished false.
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
            #endregion

            // Each collection gets one entry, or two for print-out, because the packed record
            // holds one name, one price and one label.
            MT_CMD_A001 plu = new MT_CMD_A001();
            plu.Price = new PLUPrice[1] { new PLUPrice() };
            plu.PLUName = new PLUDesc[1] { new PLUDesc() };
            plu.PrintOut = new PLUPrintOut[2] { new PLUPrintOut(), new PLUPrintOut() };
            plu.LabelNo = new PLULabel[1] { new PLULabel() };

            plu.PLUNo = BitConverter.ToInt32(body, 0);

            plu.ItemNo = System.Text.Encoding.Default.GetString(body, 4, 13).Trim('\x00');

            plu.PLUName[0].TypeID = PLUDescTypeEnum._POST_NAME1;
            plu.PLUName[0].TypeValue = System.Text.Encoding.Default.GetString(body, 17, 28).Trim('\x00');

            plu.Price[0].TypeID = PLUPriceTypeEnum._POST_PRICE1;
            // Reverses the write scaling: 1234 with 2 decimal digits reads back as 12.34.
            plu.Price[0].TypeValue = Convert.ToDecimal(BitConverter.ToInt32(body, 46)) / (decimal)Math.Pow(10, Command.DecimalDigits);

            plu.LabelNo[0].TypeID = PLULabelEnum._POST_LABEL_NO1;
            plu.LabelNo[0].TypeValue = body[50];

            plu.TareNo = body[51];
            plu.SANo = BitConverter.ToUInt16(body, 52);
            // Bytes 54-57 are always decoded here as fixed weight, whichever of unit or weight was
            // written.
            plu.FixWeight = Utility.TransWeight(BitConverter.ToInt32(body, 54), 1.0);
            plu.GroupNo = BitConverter.ToUInt16(body, 58);

            // Only bit 0 gives the price method. If that value is not defined in PriceMethodEnum,
            // the method stays _TOTALPRICE.
            int dispMode = (body[60]) & 0x01;
            plu.PriceMethod = PriceMethodEnum._TOTALPRICE;
            if (Enum.IsDefined(typeof(PriceMethodEnum), dispMode))
            {
                plu.PriceMethod = (PriceMethodEnum)dispMode;
            }

            plu.ChangePrice = (((body[60]) >> 1) & 0x01) == 0x01;
            plu.Discount = (((body[60]) >> 5) & 0x01) == 0x01;
            plu.RETRO = (((BitConverter.ToUInt16(body, 60)) >> 13) & 0x01) == 0x01;

            plu.PrintOut[0].TypeID = PrintOutEnum._PRINT_BW;
            // Bits 14 and 15 need the full 16-bit word, unlike the low flags that are read from
            // byte 60 alone. A set bit becomes _BLACK and a clear one _NONE.
            bool blackWhite = (((BitConverter.ToUInt16(body, 60)) >> 14) & 0x01) == 0x01;
            plu.PrintOut[0].TypeValue = PrintOutValueEnum._NONE;
            if (blackWhite)
                plu.PrintOut[0].TypeValue = PrintOutValueEnum._BLACK;

            plu.PrintOut[1].TypeID = PrintOutEnum._PRINT_FLAG;
            bool flag = (((BitConverter.ToUInt16(body, 60)) >> 15) & 0x01) == 0x01;
            plu.PrintOut[1].TypeValue = PrintOutValueEnum._NONE;
            if (flag)
                plu.PrintOut[1].TypeValue = PrintOutValueEnum._BLACK;

            plu.BestDate = BitConverter.ToUInt16(body, 62);

            plu.SellDate = BitConverter.ToUInt16(body, 64);
            plu.ETNo = BitConverter.ToUInt16(body, 66);
            plu.DepartNo = BitConverter.ToUInt16(body, 68);

            // NextData holds the following PLU number, e.g. 42 after PLU 41.
            transferParam.NextData = new MT_CMD_A001();
            transferParam.NextData.PLUNo = plu.PLUNo + 1;
            transferParam.Finished = false;

            return plu;
        }

        /// <summary>
        /// The delete request is 12 bytes: the record's PLUNo, then from and to as 4-byte integers.
        /// </summary>
        public override byte[] Delete(MT_CMD_A001 scaledata, int from, int to)
        {
            byte[] send = new byte[12];
            BitConverter.GetBytes(scaledata.PLUNo).CopyTo(send, 0);
            BitConverter.GetBytes(from).CopyTo(send, 4);
            BitConverter.GetBytes(to).CopyTo(send, 8);
            return send;
        }

        /// <summary>
        /// Sends 12 zero bytes, since a new byte array already starts zeroed.
        /// </summary>
        public override byte[] DeleteAll()
        {
            byte[] send = new byte[12];
            send.Initialize();
            return send;
        }
    }
}
