/*
 * Packs a flag and a batch number into a 21-byte block.
 */
namespace GarsaVik.MT_CMD_C020
{
    using MTStdDataExchange;
    using MTStdDataExchange.Entity;
    using System;
    using System.Text;

    internal class MT_CMD_C020_torvaTor : AbstractConvertScaleData<MT_CMD_C020>
    {
        public MT_CMD_C020_torvaTor(MTStdScaleInfo scaleInfo, MTStdCommand command) : base(scaleInfo, command)
        {
        }

        public override byte[] ConvertData(MT_CMD_C020 scaledata, ref TransferDataParams<MT_CMD_C020> transferParam)
        {
            byte[] dst = new byte[0x15];
            if (scaledata == null)
            {
                return dst;
            }
            // The flag is reduced to 0 or 1 (Flag 5 becomes 1) and written as a 4-byte integer at
            // bytes 0–3. The batch number then overwrites bytes 1–3, so on little-endian machines
            // the flag survives in byte 0.
            BitConverter.GetBytes((scaledata.Flag == 0) ? 0 : 1).CopyTo(dst, 0);
            int length = (scaledata.BatchNo.Length < 20) ? scaledata.BatchNo.Length : 20;
            byte[] batchNoBytes = Encoding.Default.GetBytes(scaledata.BatchNo.Substring(0, length));
            // The batch number is capped at 20 bytes, so it ends exactly at the block length of
            // 21.
            Array.Copy(batchNoBytes, 0, dst, 1, Math.Min(batchNoBytes.Length, 20));
            return dst;
        }
    }
}
