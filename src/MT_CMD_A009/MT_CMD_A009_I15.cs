/*
 * Packs one promotion header record into a fixed 40-byte block for the scale, and supplies a
 * 12-byte zero block for deleting all records. The layout puts the promotion number at offset 0,
 * the status at 2, the start time at 4–9, the end time at 10–15 and the text at 16–39. A null
 * record yields 40 zero bytes.
 */
using System;
using System.Text;

using MTStdDataExchange.Entity;

namespace GarsaVik.MT_CMD_A009
{
    /// <summary>
    /// 促销头数据 (I15): 促销号, 状态, 开始/结束时间, 促销文字
    /// </summary>
    internal class MT_CMD_A009_I15 : AbstractConvertScaleData<MTStdDataExchange.Entity.MT_CMD_A009>
    {
        public MT_CMD_A009_I15(MTStdScaleInfo scaleInfo,
                 MTStdCommand command)
            : base(scaleInfo, command)
        {
        }

        #region AbstractConvertScaleData<MT_CMD_A009> 成员

        /// <summary>
        /// 转换数据为byte数组
        /// </summary>
        /// <param name="scaledata">数据</param>
        public override byte[] ConvertData(MTStdDataExchange.Entity.MT_CMD_A009 scaledata, ref TransferDataParams<MTStdDataExchange.Entity.MT_CMD_A009> transferParam)
        {
            byte[] byts = new byte[40];
            if (scaledata == null)
            {
                return byts;
            }

            System.BitConverter.GetBytes(scaledata.SpecialNo).CopyTo(byts, 0);
            // Only the low byte of Status is kept, and byte 3 stays zero.
            byts[2] = (byte)scaledata.Status;

            // Each date part is one byte, and the year keeps two digits, so 2024 is stored as 24.
            // Month, day, hour, minute and second all fit in a byte.
            byts[4] = (byte)(scaledata.StartDateTime.Year % 100);
            byts[5] = (byte)(scaledata.StartDateTime.Month);
            byts[6] = (byte)(scaledata.StartDateTime.Day);
            byts[7] = (byte)(scaledata.StartDateTime.Hour);
            byts[8] = (byte)(scaledata.StartDateTime.Minute);
            byts[9] = (byte)(scaledata.StartDateTime.Second);

            byts[10] = (byte)(scaledata.EndDateTime.Year % 100);
            byts[11] = (byte)(scaledata.EndDateTime.Month);
            byts[12] = (byte)(scaledata.EndDateTime.Day);
            byts[13] = (byte)(scaledata.EndDateTime.Hour);
            byts[14] = (byte)(scaledata.EndDateTime.Minute);
            byts[15] = (byte)(scaledata.EndDateTime.Second);

            // The text is encoded with the process's default code page and cut to 24 bytes, which
            // can split a multibyte character. Shorter text leaves the rest of the block zero.
            byte[] text = Encoding.Default.GetBytes(scaledata.SpecialText);
            Array.Copy(text, 0, byts, 16, text.Length < 24 ? text.Length : 24);

            return byts;
        }

        public override byte[] DeleteAll()
        {
            // A new array is already all zero, so the delete-all request is simply 12 zero bytes.
            byte[] byts = new byte[12];
            byts.Initialize();
            return byts;
        }

        #endregion
    }
}
