/*
 * Converts A049 records to and from a fixed 28-byte layout. The layout holds a code of up to 6
 * bytes at offset 0, an Int16 attribute at 6 and a name of up to 20 bytes at 8, with both text
 * fields in the system default encoding and zero-padded. Reading parses one record per reply and
 * passes its Code forward in NextData. Delete sends the same layout with only the code filled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using MTStdDataExchange.Entity;

namespace GarsaVik.MT_CMD_A049
{
    using MTStdDataExchange.Entity;

    /// <summary>
    /// 计价配料名称及属性转换类
    /// RL00 计价称
    /// </summary>
    class MT_CMD_A049_RL00_PeldeDor : AbstractConvertScaleData<MT_CMD_A049>
    {
        public MT_CMD_A049_RL00_PeldeDor(MTStdScaleInfo scaleInfo, MTStdCommand command) : base(scaleInfo, command) { }

        public override byte[] ConvertData(MT_CMD_A049 scaledata, ref TransferDataParams<MT_CMD_A049> transferParam)
        {
            byte[] data = new byte[28];

            if (scaledata == null)
            {
                return data;
            }

            // Code is trimmed of whitespace before encoding, and the limit counts bytes, not
            // characters.
            byte[] str = Encoding.Default.GetBytes(scaledata.Code.Trim());
            int i = str.Length < 6 ? str.Length : 6;
            Array.Copy(str, 0, data, 0, i);

            BitConverter.GetBytes((Int16)scaledata.Attribute).CopyTo(data, 6);

            // Name is not trimmed, and anything past 20 bytes is cut off.
            str = Encoding.Default.GetBytes(scaledata.Name);
            i = str.Length < 20 ? str.Length : 20;
            Array.Copy(str, 0, data, 8, i);

            return data;
        }

        public override MT_CMD_A049 ConvertData(byte[] scaledata, int size, ref TransferDataParams<MT_CMD_A049> transferParam)
        {
            transferParam.FinishChar = (short)ResponseEnum.NF; transferParam.DataLength = 28;
            byte[] data; VerifyResult result = this.VerifyData(scaledata, size, out data, ref transferParam);
            if (result == VerifyResult.Finished)
            {
                transferParam.NextData = null; transferParam.Finished = true; return null;
            }
            else if (result != VerifyResult.OK)
            {
                transferParam.Finished = false; return null;
            }

            MT_CMD_A049 recvData = new MT_CMD_A049();
            // Unused trailing bytes are zero, so trailing '\0' characters are stripped from both
            // text fields after decoding.
            recvData.Code = System.Text.Encoding.Default.GetString(data, 0, 6).Trim(new char[] { '\0' });
            recvData.Attribute = System.BitConverter.ToInt16(data, 6);
            recvData.Name = System.Text.Encoding.Default.GetString(data, 8, 20).Trim(new char[] { '\0' });

            // The next request carries only the Code just read.
            transferParam.NextData = new MT_CMD_A049();
            transferParam.NextData.Code = recvData.Code;
            transferParam.Finished = false;

            // When the command uses one of the two download controls, transferParam.Control is
            // switched to the matching upload control; any other control leaves it unchanged.
            if (base.Command.Control == ControlTypeEnum.I093ExtDataDownload)
            {
                transferParam.Control = ControlTypeEnum.I093ExtDataUpload;
            }
            else if (base.Command.Control == ControlTypeEnum.I081ExtDataDownload)
            {
                transferParam.Control = ControlTypeEnum.I081ExtDataUpload;
            }

            return recvData;
        }

        public override byte[] Delete(MT_CMD_A049 scaledata, int from, int to)
        {
            byte[] data = new byte[28];

            byte[] str = Encoding.Default.GetBytes(scaledata.Code.Trim());
            int i = str.Length < 6 ? str.Length : 6;
            Array.Copy(str, 0, data, 0, i);

            return data;
        }

        public override byte[] DeleteAll()
        {
            // This is an all-zero record, since new arrays start zeroed.
            byte[] data = new byte[28];
            data.Initialize();

            return data;
        }
    }
}
