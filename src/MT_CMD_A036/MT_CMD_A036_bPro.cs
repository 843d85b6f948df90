/*
 * Converts discount entries to and from scale records and builds delete and delete-all payloads.
 * Each record holds a 16-bit discount ID at offset 0 and a 16-bit discount value at offset 42.
 * Parsing depends on the base class's VerifyData, which reports when the scale has no more
 * records.
 */
namespace GarsaVik.MT_CMD_A036
{
    using MTStdDataExchange.Entity;
    using System;
    using System.Collections.Generic;
    using System.Text;

    class MT_CMD_A036_bPro : AbstractConvertScaleData<MT_CMD_A036>
    {
        public MT_CMD_A036_bPro(MTStdScaleInfo scaleInfo, MTStdCommand command)
            : base(scaleInfo, command)
        {
        }

        public override byte[] ConvertData(MT_CMD_A036 scaledata, ref TransferDataParams<MT_CMD_A036> transferParam)
        {
            // The encoded record is 48 bytes. Every byte except 0-1 and 42-43 stays zero, and a
            // null entry is sent all zero.
            byte[] bytes = new byte[48];
            if (scaledata == null)
                return bytes;

            System.BitConverter.GetBytes((ushort)scaledata.DiscountID).CopyTo(bytes, 0);
            System.BitConverter.GetBytes((Int16)scaledata.Discount).CopyTo(bytes, 42);

            return bytes;
        }

        public override MT_CMD_A036 ConvertData(byte[] scaledata, int size, ref TransferDataParams<MT_CMD_A036> transferParam)
        {
            transferParam.FinishChar = (short)ResponseEnum.NF;
            // The parser expects 44 payload bytes, which still covers both fields, since the value
            // ends at byte 43.
            transferParam.DataLength = 44;
            byte[] data;

            var validResult = VerifyData(scaledata, size, out data, ref transferParam);

            if (validResult == VerifyResult.Finished)
            {
                transferParam.NextData = null;
                transferParam.Finished = true;
                return null;
            }
            if (validResult != VerifyResult.OK)
            {
                transferParam.Finished = false;
                return null;
            }

            // On success this method sets neither NextData nor Finished; it only returns the
            // decoded entry.
            MT_CMD_A036 discountData = new MT_CMD_A036();

            discountData.DiscountID = System.BitConverter.ToUInt16(data, 0);
            discountData.Discount = System.BitConverter.ToInt16(data, 42);


            return discountData;
        }

        public override byte[] Delete(MT_CMD_A036 scaledata, int from, int to)
        {
            byte[] bytes = new byte[12];
            // Each value is cast to Int16, so only its low 16 bits survive: a bound of 70000 is
            // sent as 4464. Bytes 6-11 stay zero.
            BitConverter.GetBytes((Int16)scaledata.DiscountID).CopyTo(bytes, 0);
            BitConverter.GetBytes((Int16)from).CopyTo(bytes, 2);
            BitConverter.GetBytes((Int16)to).CopyTo(bytes, 4);
            return bytes;
        }

        public override byte[] DeleteAll()
        {
 
            byte[] bytes = new byte[12];
            bytes.Initialize();
            return bytes;
        }
    }
}
