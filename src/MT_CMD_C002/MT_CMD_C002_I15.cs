/*
 * Maps a keyed name entry (MT_CMD_C002) to and from a 21-byte body: a one-byte ID at offset 0 and
 * up to 20 bytes of name from offset 1. Reading calls the base VerifyData first and, on success,
 * puts the next ID into NextData.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace GarsaVik.MT_CMD_C002
{
    using MTStdDataExchange.Entity;

    class MT_CMD_C002_I15 : AbstractConvertScaleData<MTStdDataExchange.Entity.MT_CMD_C002>
    {
        public MT_CMD_C002_I15(MTStdScaleInfo scaleInfo, MTStdCommand command)
            : base(scaleInfo, command)
        {
        }

        public override byte[] ConvertData(MT_CMD_C002 scaledata, ref TransferDataParams<MT_CMD_C002> transferParam)
        {
            byte[] buffer = new byte[21];
            if (scaledata == null)
            {
                return buffer;
            }
            // Only the first byte from BitConverter is kept, which is the low byte on
            // little-endian hosts, so only IDs from 0 to 255 survive unchanged.
            buffer[0] = BitConverter.GetBytes(scaledata.ID)[0];
            int nameLen = scaledata.Name.Length < 20 ? scaledata.Name.Length : 20;
            // The name is cut to 20 characters and its bytes to 20, because Encoding.Default may
            // give more bytes than characters.
            byte[] nameBytes = Encoding.Default.GetBytes(scaledata.Name.Substring(0, nameLen));
            Array.Copy(nameBytes, 0, buffer, 1, Math.Min(nameBytes.Length, 20));
            return buffer;
        }

        public override MT_CMD_C002 ConvertData(byte[] scaledata, int size, ref TransferDataParams<MT_CMD_C002> transferParam)
        {
            transferParam.FinishChar = (short)ResponseEnum.NF;
            transferParam.DataLength = 21;

            byte[] bodyBytes;
            VerifyResult result = VerifyData(scaledata, size, out bodyBytes, ref transferParam);

            if (result == VerifyResult.Finished)
            {
                transferParam.NextData = null;
                transferParam.Finished = true;
                return null;
            }
            if (result != VerifyResult.OK)
            {
                transferParam.Finished = false;
                return null;
            }

            //返回值
            MT_CMD_C002 retData = new MT_CMD_C002();

            //键
            retData.ID = bodyBytes[0];
            //内容
            retData.Name = Encoding.Default.GetString(bodyBytes, 1, 20).Trim(new char[] { '\0' });

            transferParam.NextData = new MT_CMD_C002();
            transferParam.NextData.ID = retData.ID + 1;
            transferParam.Finished = false;
            return retData;
        }
    }
}
