/*
 * Converts MT_CMD_A001 PLU records to and from a 98-byte layout, and builds 12-byte delete
 * requests. The name and unit are written as UTF-16 (Encoding.Unicode), while the item number uses
 * the platform default encoding. The fixed weight is scaled with factor 10, the piece count has
 * its own field, and the price method takes a whole byte. Decoding runs the inherited VerifyData
 * first and returns null when it reports Finished or anything other than OK. Otherwise it reads
 * the same offsets back and prepares a request for the next PLU number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MTStdDataExchange.Entity;

namespace GarsaVik.MT_CMD_A001
{
    using MT_CMD_A001 = MTStdDataExchange.Entity.MT_CMD_A001;

    /// <summary>
    /// CASHIER_20211119版本32字节，但同时支持收银机必须要发生效期和效期类型
    /// 最简终端机型--专售标准机--通常意义上的"标准机"
    /// </summary>
    class MT_CMD_A001_torvaTor_AlroLin : AbstractConvertScaleData<MT_CMD_A001>
    {
        public MT_CMD_A001_torvaTor_AlroLin(MTStdScaleInfo scaleInfo, MTStdCommand command)
            : base(scaleInfo, command)
        {
        }

        /// <summary>
        /// Builds the 98-byte record. A null PLU gives 98 zero bytes, and unwritten bytes such as
        /// 73–75 stay zero.
        /// </summary>
        public override byte[] ConvertData(MT_CMD_A001 scaledata, ref TransferDataParams<MT_CMD_A001> transferParam)
        {

            byte[] retData = new byte[98];
            if (scaledata == null)
            {
                return retData;
            }

            BitConverter.GetBytes(scaledata.PLUNo).CopyTo(retData, 0);

            // The item number is not padded here; it is only cut to its first 13 characters and
            // written at offset 4.
            int len = scaledata.ItemNo.Length < 13 ? scaledata.ItemNo.Length : 13;
            Encoding.Default.GetBytes(scaledata.ItemNo.Substring(0, len)).CopyTo(retData, 4);

            foreach (PLUDesc pluName in scaledata.PLUName)
            {
                if (pluName.TypeID == PLUDescTypeEnum.Cashier)
                {
                    len = pluName.TypeValue.Length < 16 ? pluName.TypeValue.Length : 16;
                    // Writes only the first cashier name, cut to 16 characters; as UTF-16 that is
                    // at most 32 bytes, filling 20–51.
                    Encoding.Unicode.GetBytes(pluName.TypeValue.Substring(0, len)).CopyTo(retData, 20);
                    break;
                }
            }

            foreach (PLUPrice price in scaledata.Price)
            {
                if (price.TypeID == PLUPriceTypeEnum.Cashier)
                {
                    // The price is multiplied by 10^DecimalDigits and truncated to an integer at
                    // 52–55.
                    BitConverter.GetBytes((int)(price.TypeValue * (int)Math.Pow(10, Command.DecimalDigits))).CopyTo(retData, 52);
                }
            }
            // The fixed weight goes through Utility.TransWeight with factor 10 into 56–59; the
            // decoder uses the same factor.
            BitConverter.GetBytes((uint)Utility.TransWeight((double)scaledata.FixWeight, 10)).CopyTo(retData, 56);
            // ByCount, GroupNo, BestDate, SellDate and ETNo follow as 16-bit values at 60–69.
            BitConverter.GetBytes((ushort)scaledata.ByCount).CopyTo(retData, 60);
            BitConverter.GetBytes((ushort)scaledata.GroupNo).CopyTo(retData, 62);
            BitConverter.GetBytes((ushort)scaledata.BestDate).CopyTo(retData, 64);
            BitConverter.GetBytes((ushort)scaledata.SellDate).CopyTo(retData, 66);
            BitConverter.GetBytes((ushort)scaledata.ETNo).CopyTo(retData, 68);
            foreach (PLULabel labelNo in scaledata.LabelNo)
            {
                if (labelNo.TypeID == PLULabelEnum.Cashier)
                {
                    retData[70] = BitConverter.GetBytes(labelNo.TypeValue)[0];
                }
            }
            // The price method is sent as a single byte, the low byte of its numeric value.
            retData[71] = BitConverter.GetBytes((int)scaledata.PriceMethod)[0];
            retData[72] = BitConverter.GetBytes(scaledata.TareNo)[0];
            // GroupNo is written a second time at 76, in the width of its own type. The decoder
            // reads it from here as a 32-bit value.
            BitConverter.GetBytes(scaledata.GroupNo).CopyTo(retData, 76);

            len = scaledata.Unit.Length < 8 ? scaledata.Unit.Length : 8;
            // The unit text is cut to 8 characters, at most 16 UTF-16 bytes, at 80–95.
            Encoding.Unicode.GetBytes(scaledata.Unit.Substring(0, len)).CopyTo(retData, 80);

            // The low bytes of PriceLimit and BackwardOrder close the record at 96 and 97.
            retData[96] = BitConverter.GetBytes(scaledata.PriceLimit)[0];
            retData[97] = BitConverter.GetBytes(scaledata.BackwardOrder)[0];

            return retData;
        }

        /// <summary>
        /// Decodes one 98-byte record. A Finished result sets Finished true, any other non-OK
        /// result sets it false, and both return null.
        /// </summary>
        public override MT_CMD_A001 ConvertData(byte[] scaledata, int size, ref TransferDataParams<MT_CMD_A001> transferParam)
        {
            transferParam.FinishChar = (short)ResponseEnum.NF;
            transferParam.DataLength = 98;

            MT_CMD_A001 rtData = null;

            byte[] databuf;
            VerifyResult ret = VerifyData(scaledata, size, out databuf, ref transferParam);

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
            rtData = new MT_CMD_A001
            {
                Price = new PLUPrice[1] { new PLUPrice() },
                PLUName = new PLUDesc[1] { new PLUDesc() },
                PrintOut = new PLUPrintOut[0],
                LabelNo = new PLULabel[1] { new PLULabel() }
            };

            rtData.PLUNo = BitConverter.ToInt32(databuf, 0);
            rtData.ItemNo = Encoding.Default.GetString(databuf, 4, 13).Trim('\0');
            rtData.PLUName[0].TypeID = PLUDescTypeEnum.Cashier;
            // Reads 32 bytes as UTF-16 and drops the zero padding characters.
            rtData.PLUName[0].TypeValue = Encoding.Unicode.GetString(databuf, 20, 32).Trim('\0');
            rtData.Price[0].TypeID = PLUPriceTypeEnum.Cashier;
            rtData.Price[0].TypeValue = (decimal)BitConverter.ToInt32(databuf, 52) / (decimal)Math.Pow(10, Command.DecimalDigits); 
            rtData.FixWeight = Utility.TransWeight(BitConverter.ToInt32(databuf, 56), 10d);
            rtData.ByCount = BitConverter.ToUInt16(databuf, 60);
            rtData.GroupNo = BitConverter.ToUInt16(databuf, 62);
            rtData.BestDate = BitConverter.ToUInt16(databuf, 64);
            rtData.SellDate = BitConverter.ToUInt16(databuf, 66);
            rtData.ETNo = BitConverter.ToUInt16(databuf, 68);
            rtData.LabelNo[0].TypeID = PLULabelEnum.Cashier;
            rtData.LabelNo[0].TypeValue =databuf[70];
            // The whole byte is the price method, with 0 used when PriceMethodEnum does not define
            // it.
            int priceMethod = databuf[71];
            rtData.PriceMethod = (PriceMethodEnum)0;
            if (Enum.IsDefined(typeof(PriceMethodEnum), priceMethod))  // 防止 新机器传上来的值收银机内已经没有定义
            {
                rtData.PriceMethod = (PriceMethodEnum)priceMethod;
            }
            rtData.TareNo = databuf[72];
            // This second GroupNo read overrides the value taken from 62.
            rtData.GroupNo = BitConverter.ToInt32(databuf, 76);
            rtData.Unit = Encoding.Unicode.GetString(databuf, 80, 16).Trim('\0');
            rtData.PriceLimit = databuf[96];
            rtData.BackwardOrder = databuf[97];
            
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
