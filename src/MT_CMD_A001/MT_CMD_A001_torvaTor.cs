/*
 * Converts one PLU record to and from a fixed 73-byte record. Writing packs the record's fields at
 * fixed offsets. Reading first checks the reply through VerifyData, then unpacks the same offsets
 * and sets NextData to the following PLU number, so records are fetched one after another. Delete
 * builds a 12-byte request from a PLU number and a range, and DeleteAll returns a zeroed 73-byte
 * record. Integers go through BitConverter, so their byte order follows the host machine.
 */
using System;
using System.Text;
using GarsaVik;
using MTStdDataExchange.Entity;

namespace GarsaVik.MT_CMD_A001
{
    using MTStdDataExchange.Entity;

    /// <summary>
    /// Summary description for MT_CMD_A001_torvaTor.
    /// </summary>
    internal class MT_CMD_A001_torvaTor : AbstractConvertScaleData<MT_CMD_A001>
    {
        public MT_CMD_A001_torvaTor(MTStdScaleInfo scaleInfo, MTStdCommand command):base(scaleInfo, command)
        {
        }

        public override byte[] ConvertData(MT_CMD_A001 scaledata, ref TransferDataParams<MT_CMD_A001> transferParam)
        {
            // The layout is: 0 PLU number (4 bytes), 4 item number (13 bytes), 20 commodity name
            // (16 UTF-16 characters, 32 bytes), 52 unit price, 56 fixed weight, 60 to 69 five
            // ushort fields, 70 label, 71 price method, 72 tare number. A null record returns all
            // zeros.
            byte[] buffer = new byte[73];
            if (scaledata == null) return buffer;
            
            System.BitConverter.GetBytes(scaledata.PLUNo).CopyTo(buffer, 0);
            // Clamping the length before Substring keeps item numbers shorter than 13 characters
            // from throwing.
            int len = (scaledata.ItemNo.Length < 13 ? scaledata.ItemNo.Length : 13);
            System.Text.Encoding.Default.GetBytes(scaledata.ItemNo.Substring(0, len)).CopyTo(buffer, 4);

            // Only the first Commodity description is written, because the break stops the loop
            // there.
            foreach(PLUDesc desc in scaledata.PLUName)
            {
                if(desc.TypeID == PLUDescTypeEnum.Commodity)
                {
                    len = (desc.TypeValue.Length < 16 ? desc.TypeValue.Length : 16);
                    System.Text.Encoding.Unicode.GetBytes(desc.TypeValue.Substring(0, len)).CopyTo(buffer, 20);
                    break;
                }
            }
            // This loop has no break, so if several UnitPrice entries exist the last one is
            // written. The price is stored as a scaled integer: 12.34 with DecimalDigits 2 becomes
            // 1234, and the int cast drops any further fraction.
            foreach (PLUPrice price in scaledata.Price)
            {
                if (price.TypeID == PLUPriceTypeEnum.UnitPrice)
                {
                    int val = (int)(price.TypeValue * (decimal)Math.Pow(10, Command.DecimalDigits));
                    System.BitConverter.GetBytes(val).CopyTo(buffer, 52);
                }
            }
          
            // The reading path decodes offset 56 with the same factor, 10.
            System.BitConverter.GetBytes((uint)Utility.TransWeight((double)scaledata.FixWeight, 10L)).CopyTo(buffer, 56);
            System.BitConverter.GetBytes((ushort)scaledata.ByCount).CopyTo(buffer, 60);
            System.BitConverter.GetBytes((ushort)scaledata.GroupNo).CopyTo(buffer, 62);
            System.BitConverter.GetBytes((ushort)scaledata.BestDate).CopyTo(buffer, 64);
            System.BitConverter.GetBytes((ushort)scaledata.SellDate).CopyTo(buffer, 66);
            System.BitConverter.GetBytes((ushort)scaledata.ETNo).CopyTo(buffer, 68);
            foreach (PLULabel label in scaledata.LabelNo)
            {
                if (label.TypeID == PLULabelEnum.MainLabel)
                {
                    // Only the first byte of the label value is kept, which is the low byte on
                    // little-endian hosts. If there are several MainLabel entries, the last one
                    // wins.
                    buffer[70] = System.BitConverter.GetBytes(label.TypeValue)[0];
                }
            }
            
            // Price method and tare number are each cut to their first byte in the same way.
            buffer[71] = System.BitConverter.GetBytes((int)scaledata.PriceMethod)[0];
            buffer[72] = System.BitConverter.GetBytes(scaledata.TareNo)[0];

            return buffer;
        }

        public override MT_CMD_A001 ConvertData(byte[] scaledata, int size, ref TransferDataParams<MT_CMD_A001> transferParam)
        {
            // These are set before VerifyData, which takes transferParam by ref. They declare
            // 73-byte records and NF as the finish code.
            transferParam.FinishChar = (short)ResponseEnum.NF;
            transferParam.DataLength = 73;

            byte[] data;
            VerifyResult vResult = VerifyData(scaledata, size, out data, ref transferParam);
            // Finished clears NextData and marks the transfer done. Any other result that is not
            // OK returns null while leaving Finished false.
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

            // The arrays are given single elements so that index 0 can be filled below. PrintOut
            // stays empty.
            MT_CMD_A001 PLUData = new MT_CMD_A001();
            PLUData.Price = new PLUPrice[] { new PLUPrice() };
            PLUData.PLUName = new PLUDesc[] { new PLUDesc() };
            PLUData.PrintOut = new PLUPrintOut[] { };
            PLUData.LabelNo = new PLULabel[] { new PLULabel() };

            PLUData.PLUNo = System.BitConverter.ToInt32(data, 0);
            // Trim strips NUL padding from both ends of the field.
            PLUData.ItemNo = System.Text.Encoding.Default.GetString(data, 4, 13).Trim((char)0x0);

            PLUData.PLUName[0].TypeID = PLUDescTypeEnum.Commodity;
            PLUData.PLUName[0].TypeValue = System.Text.Encoding.Unicode.GetString(data, 20, 32).Trim((char)0x0);

            PLUData.Price[0].TypeID = PLUPriceTypeEnum.UnitPrice;
            // This reverses the write scaling: 1234 with DecimalDigits 2 gives 12.34.
            PLUData.Price[0].TypeValue = (decimal)System.BitConverter.ToInt32(data, 52) / (decimal)Math.Pow(10, Command.DecimalDigits);

            PLUData.FixWeight = Utility.TransWeight(System.BitConverter.ToInt32(data, 56), 10d); 
            PLUData.ByCount = System.BitConverter.ToUInt16(data, 60);
            PLUData.GroupNo = System.BitConverter.ToUInt16(data, 62);
            PLUData.BestDate = System.BitConverter.ToUInt16(data, 64);
            PLUData.SellDate = System.BitConverter.ToUInt16(data, 66);
            PLUData.ETNo = System.BitConverter.ToUInt16(data, 68);
            PLUData.LabelNo[0].TypeID = PLULabelEnum.MainLabel;
            PLUData.LabelNo[0].TypeValue = data[70];

            // A price method byte that is not a defined enum value falls back to Weight.
            int pricemethod = data[71];
            PLUData.PriceMethod = PriceMethodEnum.Weight;
            if (Enum.IsDefined(typeof(PriceMethodEnum), pricemethod)) PLUData.PriceMethod = (PriceMethodEnum)pricemethod;

            PLUData.TareNo = data[72];

            // NextData requests the next PLU number, so after PLU 25 the next read targets 26.
            transferParam.NextData = new MT_CMD_A001();
            transferParam.NextData.PLUNo = PLUData.PLUNo + 1;
            transferParam.Finished = false;

            return PLUData;
        }

        /// <summary>
        /// The request is 12 bytes: PLU number, from and to, each 4 bytes.
        /// </summary>
        public override byte[] Delete(MT_CMD_A001 scaledata, int from, int to)
        {
            byte[] buffer = new byte[12];
            System.BitConverter.GetBytes(scaledata.PLUNo).CopyTo(buffer, 0);
            System.BitConverter.GetBytes(from).CopyTo(buffer, 4);
            System.BitConverter.GetBytes(to).CopyTo(buffer, 8);

            return buffer;
        }


        /// <summary>
        /// new already zero-fills the buffer, so the returned record is all zeros.
        /// </summary>
        public override byte[] DeleteAll()
        {
            byte[] buffer = new byte[73];
            buffer.Initialize();
            return buffer;
        }
    }
}
