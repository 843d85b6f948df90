/*
 * Encodes label format texts into 24-byte records, with the format number as a 16-bit value at 0–1
 * and the text at 2–21. It also builds 12-byte delete requests that carry only the format number.
 */
using System;
using System.Collections.Generic;
using System.Text;
using MTStdDataExchange.Entity;

namespace GarsaVik.MT_CMD_A041
{
    class MT_CMD_A041_RL00_TALRENIA :AbstractConvertScaleData<MTStdDataExchange.Entity.MT_CMD_A041>
    {
        public MT_CMD_A041_RL00_TALRENIA(MTStdScaleInfo scaleInfo, MTStdCommand command)
            : base(scaleInfo, command)
        { 
        }

        public override byte[] ConvertData(MTStdDataExchange.Entity.MT_CMD_A041 scaledata, ref TransferDataParams<MTStdDataExchange.Entity.MT_CMD_A041> transferParam)
        {
            Byte[] buffer = new Byte[24];

            if (scaledata == null)
            {
                return buffer;
            }

            System.BitConverter.GetBytes((short)scaledata.FormatNo).CopyTo(buffer, 0);

            // The trimmed text is cut by encoded bytes, not characters, to at most 20. Shorter
            // text leaves the remaining bytes zero.
            byte[] gbStr = Encoding.Default.GetBytes(scaledata.FormatText.Trim());
            var len = gbStr.Length < 20 ? gbStr.Length : 20;
            Array.Copy(gbStr, 0, buffer, 2, len);

            return buffer;
        }
        public override Byte[] Delete(MTStdDataExchange.Entity.MT_CMD_A041 scaledata, int from, int to)
        {
            Byte[] buffer = new Byte[12];

            // from and to are not written, so bytes 2–11 stay zero.
            System.BitConverter.GetBytes((short)scaledata.FormatNo).CopyTo(buffer, 0);

            return buffer;
        }

        public override Byte[] DeleteAll()
        {
            Byte[] buffer = new Byte[12];
            buffer.Initialize();//将所有值置为零,删除全部
            return buffer;
        }
    }
}
