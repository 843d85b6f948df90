/*
 * Packs a PLU number, a backward number, an entry date and a sell percentage into a 12-byte block;
 * null data yields 12 zero bytes.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace GarsaVik.MT_CMD_C014
{
    using MTStdDataExchange.Entity;

    internal class MT_CMD_C014_torvaTor_ElraNiaVeget : AbstractConvertScaleData<MT_CMD_C014>
    {
        public MT_CMD_C014_torvaTor_ElraNiaVeget(MTStdScaleInfo scaleInfo, MTStdCommand command)
            : base(scaleInfo, command)
        { }
        /// <summary>
        /// 对数据进行转换
        /// </summary>
        public override byte[] ConvertData(MT_CMD_C014 scaledata, ref TransferDataParams<MT_CMD_C014> transferParam)
        {
            byte[] barr = new byte[12];
            if (scaledata == null)
            {
                return barr;
            }

            // The backward number fills the low byte and the PLU number is shifted above it. For
            // example, PLU 5 with backward number 3 gives (5 << 8) + 3 = 1283.
            long pluno = (scaledata.PluNo << 8) + scaledata.BackwordNr;
            BitConverter.GetBytes(pluno).CopyTo(barr, 0);
            // Bytes 4 to 7 are written after the 8-byte long was copied, so they replace its upper
            // half. The year is split into two bytes, for example 19 and 99 for 1999.
            barr[4] = (byte)(scaledata.InDate.Year / 100);
            barr[5] = (byte)(scaledata.InDate.Year % 100);
            barr[6] = (byte)scaledata.InDate.Month;
            barr[7] = (byte)scaledata.InDate.Day;
            // The percentage is narrowed to a 16-bit value at offsets 8 and 9, and bytes 10 and 11
            // stay zero.
            BitConverter.GetBytes((short)scaledata.SellPercent).CopyTo(barr, 8);
            return barr;
        }

    }
}
