/*
 * Converts MT_CMD_A045 entries (ID, attribute and name) to and from a 26-byte record and builds
 * 26-byte delete requests. ID takes bytes 0-3, Attribute takes 4-5 as a 2-byte integer, and the
 * name takes 6-25 in the default code page. Reading goes through VerifyData first. It then puts
 * the next ID in NextData, or clears NextData when VerifyData reports Finished.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using MTStdDataExchange.Entity;

namespace GarsaVik.MT_CMD_A045
{
    using MTStdDataExchange.Entity;

    internal class MT_CMD_A045_RL00 : AbstractConvertScaleData<MT_CMD_A045>
    {
        public MT_CMD_A045_RL00(MTStdScaleInfo scaleInfo, MTStdCommand command)
            : base(scaleInfo, command)
        {
        }

        public override byte[] ConvertData(MT_CMD_A045 scaledata, ref TransferDataParams<MT_CMD_A045> transferParam)
        {
            byte[] send = new byte[26];

            if (scaledata == null)
            {
                return send;
            }

            BitConverter.GetBytes(scaledata.ID).CopyTo(send, 0);
            // Attribute is narrowed to 16 bits.
            BitConverter.GetBytes((short)scaledata.Attribute).CopyTo(send, 4);

            // The whole name is encoded and then at most 20 bytes are copied. Shorter names leave
            // the rest of the field zero.
            byte[] nameByte = System.Text.Encoding.Default.GetBytes(scaledata.Name.Substring(0, scaledata.Name.Length));
            int size = nameByte.Length < 20 ? nameByte.Length : 20;
            for (int i = 0; i < size; i++)
            {
                send[i + 6] = nameByte[i];
            }

            return send;
        }

        public override MT_CMD_A045 ConvertData(byte[] scaledata, int size, ref TransferDataParams<MT_CMD_A045> transferParam)
        {
            #region 数据验证
            transferParam.FinishChar = (short)ResponseEnum.NF;
            transferParam.DataLength = 26;

            byte[] body;
            VerifyResult result = VerifyData(scaledata, size, out body, ref transferParam);
            if (result == VerifyResult.Finished)
            {
                transferParam.NextData = null;
                transferParam.Finished = true;
                return null;
            }
            else if (result != VerifyResult.OK)
            {
                transferParam.Finished = false;
                return null;
            }
            #endregion

            MT_CMD_A045 retData = new MT_CMD_A045();

            retData.ID = BitConverter.ToInt32(body, 0);
            retData.Attribute = BitConverter.ToInt16(body, 4);
            // NUL padding is trimmed from the 20-byte name field.
            retData.Name = System.Text.Encoding.Default.GetString(body, 6, 20).Trim('\x00');

            // NextData.ID is ID plus one, e.g. 11 after 10.
            transferParam.NextData = new MT_CMD_A045();
            transferParam.NextData.ID = retData.ID + 1;
            transferParam.Finished = false;

            return retData;
        }

        /// <summary>
        /// Only the ID is written. from and to do not appear in the request, and bytes 4-25 stay
        /// zero.
        /// </summary>
        public override byte[] Delete(MT_CMD_A045 scaledata, int from, int to)
        {
            byte[] send = new byte[26];
            BitConverter.GetBytes(scaledata.ID).CopyTo(send, 0);
            return send;
        }

        /// <summary>
        /// Sends 26 zero bytes, the same size as a record.
        /// </summary>
        public override byte[] DeleteAll()
        {
            byte[] send = new byte[26];
            send.Initialize();
            return send;
        }
    }
}
