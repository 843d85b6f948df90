/*
 * Packs one key assignment into 8 bytes: the key code at 0, the department at 2 and the PLU number
 * at 4. A null record returns zeros, and DeleteAll returns 12 zero bytes.
 */
using System;
using GarsaVik;
using MTStdDataExchange.Entity;

namespace GarsaVik.MT_CMD_A048
{
    using MTStdDataExchange.Entity;

    /// <summary>
    /// Summary description for MT_CMD_A048_torvaTor.
    /// </summary>
    internal class MT_CMD_A048_torvaTor : AbstractConvertScaleData<MT_CMD_A048>
    {
        public MT_CMD_A048_torvaTor(MTStdScaleInfo scaleInfo, MTStdCommand command):base(scaleInfo, command)
        {
        }

        public override byte[] ConvertData(MT_CMD_A048 scaledata, ref TransferDataParams<MT_CMD_A048> transferParam)
        {
            byte[] buffer = new byte[8];
            if (scaledata == null)
            {
                return buffer;
            }

            // Levels 0 and 1 use the key number directly, and higher levels add 30 in decimal: key
            // 5 on level 2 becomes 35.
            if (scaledata.Level <= 1)
            {
                buffer[0] = (byte)scaledata.KeyNr;
            }
            else
            {
                buffer[0] = (byte)(scaledata.KeyNr + 30);
            }

            // Byte 1 stays zero.
            System.BitConverter.GetBytes((Int16)scaledata.DeptNr).CopyTo(buffer, 2);
            System.BitConverter.GetBytes(scaledata.PluNo).CopyTo(buffer, 4);

            return buffer;
        }

        public override byte[] DeleteAll()
        {
            byte[] buffer = new byte[12];
            buffer.Initialize();
            return buffer;
        }
    }
}
