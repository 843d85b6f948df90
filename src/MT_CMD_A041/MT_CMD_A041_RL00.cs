/*
 * Packs a scale format record into fixed-size byte blocks: a 24-byte block with the format number
 * and up to 20 bytes of text for updates, and 12-byte blocks for deleting one format or all
 * formats.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace GarsaVik.MT_CMD_A041
{
    using MTStdDataExchange.Entity;

    internal class MT_CMD_A041_RL00 : AbstractConvertScaleData<MT_CMD_A041>
    {
        public MT_CMD_A041_RL00(MTStdScaleInfo scaleInfo, MTStdCommand command)
            : base(scaleInfo, command)
        { }

        /// <summary>
        /// 对数据进行转换
        /// </summary>
        public override byte[] ConvertData(MT_CMD_A041 scaledata, ref TransferDataParams<MT_CMD_A041> transferParam)
        {
            // Null data yields the full 24-byte block left all zero, so callers always get a block
            // of this length.
            byte[] barr = new byte[24];
            if (scaledata == null)
            {
                return barr;
            }

            BitConverter.GetBytes(scaledata.FormatNo).CopyTo(barr, 0);
            // The text is cut to 20 characters before encoding, and the copy below is cut again to
            // 20 bytes, because one character can encode to more than one byte.
            int max = scaledata.FormatText.Length < 20 ? scaledata.FormatText.Length : 20;
            byte[] textBytes = Encoding.Default.GetBytes(scaledata.FormatText.Substring(0, max));
            Array.Copy(textBytes, 0, barr, 4, Math.Min(textBytes.Length, 20));
            return barr;
        }

        public override byte[] Delete(MT_CMD_A041 scaledata, int from, int to)
        {
            byte[] barr = new byte[12];
            // Only the format number is written; the rest of the 12-byte block stays zero.
            BitConverter.GetBytes(scaledata.FormatNo).CopyTo(barr, 0);
            return barr;
        }
        public override byte[] DeleteAll()
        {
            // The delete-all block is 12 zero bytes.
            byte[] barr = new byte[12];
            barr.Initialize();
            return barr;
        }
    }
}
