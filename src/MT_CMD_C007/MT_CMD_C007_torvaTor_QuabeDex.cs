/*
 * Packs one packaging record into a 104-byte buffer, setting MaxDataCount to 8 even when the
 * record is null. Two text blocks, bytes 0 to 35 and 46 to 81, are pre-filled with ASCII '0'.
 * Product code, trace number and batch number are then right-aligned into them. The gap between
 * the blocks holds the binary weight and the generation time, and the drift rate goes at 82.
 */
using System;
using System.Text;
using GarsaVik;
using MTStdDataExchange.Entity;

namespace GarsaVik.MT_CMD_C007
{
    using MTStdDataExchange.Entity;

    /// <summary>
    /// 包装机
    /// </summary>
    internal class MT_CMD_C007_torvaTor_QuabeDex : AbstractConvertScaleData<MT_CMD_C007>
    {
        public MT_CMD_C007_torvaTor_QuabeDex(MTStdScaleInfo scaleInfo, MTStdCommand command)
            : base(scaleInfo, command)
        {
        }

        public override byte[] ConvertData(MT_CMD_C007 scaledata, ref TransferDataParams<MT_CMD_C007> transferParam)
        {
            byte[] buffer = new byte[104];
            transferParam.MaxDataCount = 8;

            if (scaledata == null)
            {
                return buffer;
            }

            // 0x30 is ASCII '0', so the text fields come out zero-padded on the left.
            for (int i = 0; i < 36; i++)
            {
                buffer[i] = 0x30;
            }

            for (int i = 46; i < 82; i++)
            {
                buffer[i] = 0x30;
            }

            byte[] sourceArray = System.Text.Encoding.Default.GetBytes(scaledata.ProductCode);
            int len = sourceArray.Length < 8 ? sourceArray.Length : 8;
            // Each field is right-aligned so that it ends at the given offset. Product code "123"
            // lands in bytes 5 to 7 and 33 to 35, leaving "00000" in front. Longer codes keep
            // their first 8 bytes.
            System.Array.Copy(sourceArray, 0, buffer, 8 - len, len);
            System.Array.Copy(sourceArray, 0, buffer, 36 - len, len);

            sourceArray = System.Text.Encoding.Default.GetBytes(scaledata.TraceNo);
            len = sourceArray.Length < 20 ? sourceArray.Length : 20;
            // The trace number fills 8 to 27 and 46 to 65, so it sits between the two product-code
            // copies in the first block.
            System.Array.Copy(sourceArray, 0, buffer, 28 - len, len);
            System.Array.Copy(sourceArray, 0, buffer, 66 - len, len);

            // Bytes 36 to 45 were left out of both fills, so the weight (36 to 39) and time fields
            // (40 to 45) are binary rather than text.
            System.BitConverter.GetBytes((uint)Utility.TransWeight((double)scaledata.Weight, 1L)).CopyTo(buffer, 36);
            buffer[40] = (byte)(scaledata.GenerateTime.Year % 100);
            buffer[41] = (byte)scaledata.GenerateTime.Month;
            buffer[42] = (byte)scaledata.GenerateTime.Day;
            buffer[43] = (byte)scaledata.GenerateTime.Hour;
            buffer[44] = (byte)scaledata.GenerateTime.Minute;
            buffer[45] = (byte)scaledata.GenerateTime.Second;

            sourceArray = System.Text.Encoding.Default.GetBytes(scaledata.BatchNo);
            len = sourceArray.Length < 16 ? sourceArray.Length : 16;
            // The batch number ends at byte 81, occupying at most 66 to 81.
            System.Array.Copy(sourceArray, 0, buffer, 82 - len, len);

            // Only the low 8 bits of DrifRate are kept; bytes 83 to 103 stay zero.
            buffer[82] = (byte)scaledata.DrifRate;

            return buffer;
        }

        public override byte[] DeleteAll()
        {
            byte[] buffer = new byte[104];
            buffer.Initialize();
            return buffer;
        }
    }
}
