/*
 * Builds a 104-byte trace record in which codes appear as right-aligned, '0'-filled text fields,
 * while weight and time are binary. Up to eight records go per transfer. DeleteAll returns 104
 * zero bytes.
 */
namespace GarsaVik.MT_CMD_C007
{
    using MTStdDataExchange;
    using MTStdDataExchange.Entity;
    using System;
    using System.Text;

    internal class MT_CMD_C007_bPro_QuabeDex : AbstractConvertScaleData<MT_CMD_C007>
    {
        public MT_CMD_C007_bPro_QuabeDex(MTStdScaleInfo scaleInfo, MTStdCommand command) : base(scaleInfo, command)
        {
        }

        public override byte[] ConvertData(MT_CMD_C007 scaledata, ref TransferDataParams<MT_CMD_C007> transferParam)
        {
            byte[] dst = new byte[104];
            transferParam.MaxDataCount = 8;
            if (scaledata == null)
            {
                return dst;
            }
            // Bytes 0–35 and 0x2E–0x51 (46–81) are prefilled with ASCII '0', so right-aligned text
            // gets leading zeros. The weight and time area at 36–45 and the bytes from 0x52 on
            // stay zero until they are written.
            for (int i = 0; i < 36; i++)
            {
                dst[i] = 0x30;
            }
            for (int j = 0x2e; j < 0x52; j++)
            {
                dst[j] = 0x30;
            }
            byte[] sourceArray = Encoding.Default.GetBytes(scaledata.ProductCode);
            int count = (sourceArray.Length < 8) ? sourceArray.Length : 8;
            // The product code, at most 8 bytes, is right-aligned to end at byte 8 and again to
            // end at byte 36. For example, "123" fills bytes 5–7, so bytes 0–7 read "00000123".
            Array.Copy(sourceArray, 0, dst, 8 - count, count);
            Array.Copy(sourceArray, 0, dst, 0x24 - count, count);
            sourceArray = Encoding.Default.GetBytes(scaledata.TraceNo);
            count = (sourceArray.Length < 20) ? sourceArray.Length : 20;
            // The trace number, up to 20 bytes, is right-aligned to end at byte 28 and again at
            // byte 66.
            Array.Copy(sourceArray, 0, dst, 0x1c - count, count);
            Array.Copy(sourceArray, 0, dst, 0x42 - count, count);
            // The weight goes through Utility.TransWeight with factor 1 and is stored as a 4-byte
            // unsigned integer at 36–39. It is followed by one byte each for year % 100, month,
            // day, hour, minute and second at 40–45; for example, year 2024 is stored as 24.
            BitConverter.GetBytes((uint) Utility.TransWeight((double)scaledata.Weight, 1L)).CopyTo(dst, 0x24);
            dst[0x28] = (byte) (scaledata.GenerateTime.Year % 100);
            dst[0x29] = (byte) scaledata.GenerateTime.Month;
            dst[0x2a] = (byte) scaledata.GenerateTime.Day;
            dst[0x2b] = (byte) scaledata.GenerateTime.Hour;
            dst[0x2c] = (byte) scaledata.GenerateTime.Minute;
            dst[0x2d] = (byte) scaledata.GenerateTime.Second;

            sourceArray = Encoding.Default.GetBytes(scaledata.BatchNo);
            count = (sourceArray.Length < 0x10) ? sourceArray.Length : 0x10;
            // The batch number, up to 16 bytes, ends at byte 82. DrifRate then takes the single
            // byte at 82, and bytes 83–103 stay zero.
            Array.Copy(sourceArray, 0, dst, 0x52 - count, count);
            dst[0x52] = (byte) scaledata.DrifRate;
            return dst;
        }

        public override byte[] DeleteAll()
        {
            byte[] buffer = new byte[104];
            buffer.Initialize();
            return buffer;
        }
    }
}
