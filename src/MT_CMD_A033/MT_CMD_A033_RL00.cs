/*
 * Reads MT_CMD_A033 B-RAM in numbered blocks. Each request is a 4-byte address computed from the
 * block number. Each reply carries that address followed by the block's bytes. Decoding maps the
 * address back to a block number and puts the following block in NextData.
 */
using System;
using System.Collections.Generic;
using System.Text;

using MTStdDataExchange.Entity;

namespace GarsaVik.MT_CMD_A033
{
    using MTStdDataExchange.Entity;

    internal class MT_CMD_A033_RL00 : AbstractConvertScaleData<MT_CMD_A033>
    {
        public MT_CMD_A033_RL00(MTStdScaleInfo scaleInfo, MTStdCommand command)
            : base(scaleInfo, command)
        {
        }

        public override byte[] ConvertData(MT_CMD_A033 scaledata, ref TransferDataParams<MT_CMD_A033> transferParam)
        {
            byte[] send = new byte[4];

            if (scaledata == null)
            {
                return send;
            }

            // Address = 0x40000 + 512 * block, so block 3 gives 0x40600.
            BitConverter.GetBytes(0x40000 + 512 * scaledata.BRamBlockNo).CopyTo(send, 0);

            return send;
        }

        public override MT_CMD_A033 ConvertData(byte[] scaledata, int size, ref TransferDataParams<MT_CMD_A033> transferParam)
        {
            #region 数据验证
            // No finish character is used, and the data length is set to the 4 address bytes.
            transferParam.FinishChar = 0;
            transferParam.DataLength = 4;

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

            // A page length of only 4 ends the transfer: no record is returned, NextData is
            // cleared and Finished is set.
            if (transferParam.Header.PageLength == 4)
            {
                transferParam.NextData = null;
                transferParam.Finished = true;
                return null;
            }

            MT_CMD_A033 B_RamData = new MT_CMD_A033();

            // Inverts the request address with integer division, so 0x40600 gives block 3.
            B_RamData.BRamBlockNo = (BitConverter.ToInt32(body, 0) - 0x40000) / 512;

            // Every byte after the address is copied as block data, so the data size follows the
            // reply length.
            B_RamData.BRamData = new byte[body.Length - 4];
            for (int i = 0; i < body.Length - 4; i++)
            {
                B_RamData.BRamData[i] = body[i + 4];
            }

            transferParam.NextData = new MT_CMD_A033();
            transferParam.NextData.BRamBlockNo = B_RamData.BRamBlockNo + 1;

            transferParam.Finished = false;

            return B_RamData;
        }
    }
}
