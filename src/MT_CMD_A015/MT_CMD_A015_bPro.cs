/*
 * Converts label-definition records to and from 30-byte blocks. The outgoing ConvertData and
 * Delete build request bytes. The incoming ConvertData parses one reply and sets
 * transferParam.NextData so the caller asks for the next LabelDefNo, which repeats until
 * VerifyData reports Finished. DeleteAll returns a zero-filled block of the same length.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace GarsaVik.MT_CMD_A015
{
    using MTStdDataExchange.Entity;

    class MT_CMD_A015_bPro : AbstractConvertScaleData<MT_CMD_A015>
    {
        public MT_CMD_A015_bPro(MTStdScaleInfo scaleInfo, MTStdCommand command)
            : base(scaleInfo, command)
        {

        }

        #region IConvertScaleInfo 成员

        public override byte[] ConvertData(MT_CMD_A015 scaledata, ref TransferDataParams<MT_CMD_A015> transferParam)
        {
            // The layout is 5 + 5 + 20 = 30 bytes, and only bytes 0 to 4 are ever filled; a null
            // record yields 30 zero bytes.
            byte[] buffer = new byte[5 + 5 + 20];
            if (scaledata == null) return buffer;
            

            BitConverter.GetBytes(scaledata.LabelDefNo).CopyTo(buffer, 0);
            // Only the first byte from BitConverter is kept, which is LabelNo's low-order byte on
            // little-endian hardware.
            buffer[4] = BitConverter.GetBytes(scaledata.LabelNo)[0];

            return buffer;

        }

        public override MT_CMD_A015 ConvertData(byte[] scaledata, int size, ref TransferDataParams<MT_CMD_A015> transferParam)
        {
            transferParam.FinishChar = (short)ResponseEnum.NF;


            // Both values are set before VerifyData, which gets transferParam by reference.
            transferParam.DataLength = 30;
            byte[] buffer;
            switch (VerifyData(scaledata, size, out buffer, ref transferParam))
            {
                case VerifyResult.Finished:
                    transferParam.NextData = null;
                    transferParam.Finished = true;
                    return null;
                case VerifyResult.OK:
                    break;
                case VerifyResult.Other:
                default:
                    transferParam.Finished = false;
                    return null;
            }

            MT_CMD_A015 ret = new MT_CMD_A015();
            ret.LabelDefNo = BitConverter.ToInt32(buffer, 0);
            ret.LabelNo = buffer[4];
            transferParam.NextData = new MT_CMD_A015();
            // After parsing record 7, the next request carries LabelDefNo 8.
            transferParam.NextData.LabelDefNo = ret.LabelDefNo + 1;//每种标签一个匹配文件
            transferParam.Finished = false;
            return ret;
        }

        public override byte[] Delete(MT_CMD_A015 scaledata, int from, int to)
        {
            // Three 4-byte fields: LabelDefNo at offset 0, from at 4 and to at 8.
            byte[] buffer = new byte[3 * 4];
            BitConverter.GetBytes(scaledata.LabelDefNo).CopyTo(buffer, 0);
            BitConverter.GetBytes(from).CopyTo(buffer, 4);
            BitConverter.GetBytes(to).CopyTo(buffer, 8);

            return buffer;
        }

        public override byte[] DeleteAll()
        {
            byte[] buffer = new byte[30];
            buffer.Initialize();
            return buffer;
        }

        #endregion
    }
}
