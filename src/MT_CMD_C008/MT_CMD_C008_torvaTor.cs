/*
 * Packs a shop record into a 50-byte block. The short value 1 goes at bytes 0–1, bytes 2–3 stay
 * zero, the shop number takes up to 6 bytes at 4, and the name is stored as UTF-16 from byte 10.
 * Up to eight records go per transfer.
 */
namespace GarsaVik.MT_CMD_C008
{
    using MTStdDataExchange;
    using MTStdDataExchange.Entity;
    using System;
    using System.Text;

    internal class MT_CMD_C008_torvaTor : AbstractConvertScaleData<MT_CMD_C008>
    {
        public MT_CMD_C008_torvaTor(MTStdScaleInfo scaleInfo, MTStdCommand command) : base(scaleInfo, command)
        {
        }

        public override byte[] ConvertData(MT_CMD_C008 scaledata, ref TransferDataParams<MT_CMD_C008> transferParam)
        {
            byte[] nameBytes;
            byte[] dst = new byte[50];
            transferParam.MaxDataCount = 8;
            if (scaledata == null)
            {
                return dst;
            }
            BitConverter.GetBytes((short) 1).CopyTo(dst, 0);

            byte[] sourceArray = Encoding.Default.GetBytes(scaledata.ShopNo);
            int count = (sourceArray.Length < 6) ? sourceArray.Length : 6;
            Array.Copy(sourceArray, 0, dst, 4, count);

            nameBytes = Encoding.Unicode.GetBytes(scaledata.ShopName);
            // The 40-byte cap equals 20 UTF-16 code units, so the name ends at byte 50 at most. A
            // shorter name leaves trailing zero bytes.
            count = (nameBytes.Length < 40) ? nameBytes.Length : 40;
            Array.Copy(nameBytes, 0, dst, 10, count);
            return dst;
        }
    }
}
