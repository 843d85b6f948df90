/*
 * Requests one record by flow number and reads its FlowNo back. The request is 8 bytes: the Int16
 * values 1 and 4 at offsets 0 and 2, then FlowNo at offset 4. The 8-byte reply is read in a single
 * step, after which the transfer is marked finished.
 */
using System;
using System.Collections.Generic;
using System.Text;

using PRIRONOR.Framework.LogManager;

using MTStdDataExchange;
using MTStdDataExchange.Entity;

namespace GarsaVik.MT_CMD_C016
{
    /// <summary>
    /// 电子秤定制版本C16命令
    /// </summary>
    internal class MT_CMD_C016_torvaTor_DortaRex : AbstractConvertScaleData<MTStdDataExchange.Entity.MT_CMD_C016>
    {
        public MT_CMD_C016_torvaTor_DortaRex(MTStdScaleInfo scaleInfo,
                 MTStdCommand command)
            : base(scaleInfo, command)
        {
        }

        /// <summary>
        /// 转换数据为byte数组
        /// </summary>
        /// <param name="scaledata">数据</param>
        public override byte[] ConvertData(MTStdDataExchange.Entity.MT_CMD_C016 scaledata, ref TransferDataParams<MTStdDataExchange.Entity.MT_CMD_C016> transferParam)
        {
            byte[] byts = new byte[8];
            if (scaledata == null)
            {
                return byts;
            }

            // These fixed header values are sent on every request; the decoder checks for the same
            // value 1 at offset 0 of the reply.
            System.BitConverter.GetBytes((System.Int16)1).CopyTo(byts, 0);
            System.BitConverter.GetBytes((System.Int16)4).CopyTo(byts, 2);
            System.BitConverter.GetBytes(scaledata.FlowNo).CopyTo(byts, 4);
            return byts;
        }

        /// <summary>
        /// 转换字节数组为指定数据
        /// </summary>
        /// <param name="scaledata"></param>
        /// <returns></returns>
        public override MTStdDataExchange.Entity.MT_CMD_C016 ConvertData(byte[] scaledata, int size, ref TransferDataParams<MTStdDataExchange.Entity.MT_CMD_C016> transferParam)
        {
            transferParam.FinishChar = (short)ResponseEnum.NF;
            transferParam.DataLength = 8;

            byte[] byts;
            VerifyResult vResult = this.VerifyData(scaledata, size, out byts, ref transferParam);
            if (vResult == VerifyResult.Finished)
            {
                transferParam.NextData = null;
                transferParam.Finished = true;
                return null;
            }
            else if (vResult != VerifyResult.OK)
            {
                transferParam.Finished = false;
                return null;
            }

            MTStdDataExchange.Entity.MT_CMD_C016 recvData = new MTStdDataExchange.Entity.MT_CMD_C016();
            // From here on, the parameter refers to the verified payload instead of the raw
            // received bytes.
            scaledata = byts;
            // If the reply's first Int16 is not 1, FlowNo keeps its default value and the entity
            // is still returned.
            if (System.BitConverter.ToInt16(scaledata, 0) == 1)
            {
                recvData.FlowNo = System.BitConverter.ToInt32(scaledata, 4);
            }

            // No follow-up request is made, because a single reply completes the exchange.
            transferParam.NextData = null;
            transferParam.Finished = true;
            return recvData;
        }
    }
}
