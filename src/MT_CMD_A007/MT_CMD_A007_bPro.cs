/*
 * Maps the A7 option settings of the entity to and from a 296-byte frame in which only bytes 1 and
 * 3 to 9 carry values, one byte each. Encoding writes the low byte of each field and caps ByMaxOpt
 * at 4. Decoding reads the same offsets back and ends the transfer after that single record.
 */
using System;
using System.Text;

using PRIRONOR.Framework.LogManager;

using MTStdDataExchange;
using MTStdDataExchange.Entity;

namespace GarsaVik.MT_CMD_A007
{
    /// <summary>
    /// I电子秤Pro版本A7命令
    /// </summary>
    internal class MT_CMD_A007_bPro : AbstractConvertScaleData<MTStdDataExchange.Entity.MT_CMD_A007>
    {
        #region 构造函数
        public MT_CMD_A007_bPro(MTStdScaleInfo scaleInfo,
                                MTStdCommand command)
            : base(scaleInfo, command)
        {
        }
        #endregion

        /// <summary>
        /// 转换数据为byte数组
        /// </summary>
        /// <param name="scaledata">数据</param>
        /// <param name="transferParam">传送参数</param>
        /// <returns>转换后的数据</returns>
        public override byte[] ConvertData(MTStdDataExchange.Entity.MT_CMD_A007 scaledata, ref TransferDataParams<MTStdDataExchange.Entity.MT_CMD_A007> transferParam)
        {
            // Bytes 0, 2 and 10..295 stay zero; a null entity yields an all-zero frame.
            byte[] byts = new byte[296];
            if (scaledata == null)
            {
                return byts;
            }

            // Taking element [0] of GetBytes keeps the least significant byte on little-endian
            // platforms, so values above 255 lose their high bytes; a ByMaxOpt of 7 is sent as 4.
            byts[1] = System.BitConverter.GetBytes(scaledata.ByMaxOpt > 4 ? 4 : scaledata.ByMaxOpt)[0];
            byts[3] = System.BitConverter.GetBytes(scaledata.ST)[0];
            byts[4] = System.BitConverter.GetBytes(scaledata.R)[0];
            byts[5] = System.BitConverter.GetBytes(scaledata.X)[0];
            byts[6] = System.BitConverter.GetBytes(scaledata.Min)[0];
            byts[7] = System.BitConverter.GetBytes(scaledata.Pl)[0];
            byts[8] = System.BitConverter.GetBytes(scaledata.Fg)[0];
            byts[9] = System.BitConverter.GetBytes(scaledata.Discount)[0];

            return byts;
        }

        /// <summary>
        /// 转换字节数组为指定数据
        /// </summary>
        /// <param name="scaledata">字节数组</param>
        /// <param name="transferParam">传送参数</param>
        /// <returns></returns>
        public override MTStdDataExchange.Entity.MT_CMD_A007 ConvertData(byte[] scaledata, int size, ref TransferDataParams<MTStdDataExchange.Entity.MT_CMD_A007> transferParam)
        {
            transferParam.FinishChar = (short)ResponseEnum.NF;
            // The reply is expected to carry the whole 296-byte frame.
            transferParam.DataLength = 296;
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

            MTStdDataExchange.Entity.MT_CMD_A007 recvData = new MTStdDataExchange.Entity.MT_CMD_A007();
            // Values read back are not capped, so a ByMaxOpt above 4 from the scale is kept as it
            // is.
            recvData.ByMaxOpt = byts[1];
            recvData.ST = byts[3];
            recvData.R = byts[4];
            recvData.X = byts[5];
            recvData.Min = byts[6];
            recvData.Pl = byts[7];
            recvData.Fg = byts[8];
            recvData.Discount = byts[9];

            // Only one record is exchanged, so the transfer ends here.
            transferParam.NextData = null;
            transferParam.Finished = true;

            return recvData;
        }
    }
}
