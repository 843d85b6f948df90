/*
 * Turns a batch of key assignment records into framed messages. For each record it fills a 14-byte
 * body with the key code, then the department and PLU number twice. It wraps the body through
 * AssemblyData with the update command that Settings returns for this scale. If any wrap fails,
 * all messages built so far are discarded and an empty list is returned.
 */
using System;
using System.Collections.Generic;
using MTStdDataExchange.Entity;

namespace GarsaVik.MT_CMD_A048
{
    using MTStdDataExchange.Entity;

    /// <summary>
    /// Summary description for MT_CMD_A048_I15.
    /// </summary>
    internal class MT_CMD_A048_I15 : AbstractConvertScaleData<MT_CMD_A048>
    {
        public MT_CMD_A048_I15(MTStdScaleInfo scaleInfo, MTStdCommand command):base(scaleInfo, command)
		{
		}

        public override List<byte[]> ConvertData(MT_CMD_A048[] lstscaledata, ref TransferDataParams<MT_CMD_A048> transferParam)
        {
            List<byte[]> datas = new List<byte[]>();

            foreach (MT_CMD_A048 scaledata in lstscaledata)
            {
                byte[] buffer = new byte[14];

                if (scaledata.Level == 0)
                {
                    // Level 0 uses the key number directly, and every other level adds 0x28 (40):
                    // key 5 on level 1 becomes 45. The byte cast keeps only the low 8 bits.
                    buffer[0] = (byte)scaledata.KeyNr;
                }
                else
                {
                    buffer[0] = (byte)(scaledata.KeyNr + 0x28);
                }

                // Department and PLU fill bytes 2 to 7 and again 8 to 13; byte 1 stays zero.
                System.BitConverter.GetBytes((Int16)scaledata.DeptNr).CopyTo(buffer, 2);
                System.BitConverter.GetBytes(scaledata.PluNo).CopyTo(buffer, 4);

                System.BitConverter.GetBytes((Int16)scaledata.DeptNr).CopyTo(buffer, 8);
                System.BitConverter.GetBytes(scaledata.PluNo).CopyTo(buffer, 10);

                // The lookup arguments do not depend on the record, so every body gets the same
                // command.
                ushort command = Settings.GetCommand("MT_CMD_A048", ScaleInfo.CODName, "update", ScaleInfo.ScaleType.ToString());
                byte[] buf;
                // A single failure returns a new empty list, so the caller never receives a
                // partial batch.
                if (!AssemblyData(buffer, 1, GetControl(ControlTypeEnum.None), command, out buf)) return new List<byte[]>();

                datas.Add(buf);
            }

            return datas;
        }

        /// <summary>
        /// DeleteAll returns 14 zero bytes.
        /// </summary>
        public override byte[] DeleteAll()
        {
            byte[] buffer = new byte[14];
            buffer.Initialize();
            return buffer;
        }
	}
}
