/*
 * Packs and unpacks the system-parameter block for one scale series as a 258-byte record. Sending
 * writes a fixed value at byte 0, the capped ByMaxOpt at byte 2, and single-bit switches into a
 * 16-bit field at bytes 38-39. Reading takes the same bits back from one reply, which completes
 * the transfer.
 */
using System;

namespace GarsaVik.MT_CMD_A007
{
    #region 幂康RL系列-系统参数
    /// <summary>
    /// 幂康RL系列-系统参数
    /// </summary>
    class MT_CMD_A007_RL00 : AbstractConvertScaleData<MTStdDataExchange.Entity.MT_CMD_A007>
    {
        /// <summary>
        /// 幂康RL系列-系统参数构造函数
        /// </summary>
        /// <param name="scaleInfo"></param>
        /// <param name="command"></param>
        public MT_CMD_A007_RL00(MTStdDataExchange.Entity.MTStdScaleInfo scaleInfo, MTStdDataExchange.Entity.MTStdCommand command)
            : base(scaleInfo, command) { }

        #region 转化-系统参数
        /// <summary>
        /// 转化-系统参数
        /// </summary>
        /// <param name="scaledata"></param>
        /// <param name="transferParam"></param>
        /// <returns></returns>
        public override byte[] ConvertData(MTStdDataExchange.Entity.MT_CMD_A007 scaledata, ref TransferDataParams<MTStdDataExchange.Entity.MT_CMD_A007> transferParam)
        {
            byte[] rels = new byte[258];
            if (scaledata == null)
                return rels;

            // Byte 0 is always 5, and bytes not set here stay zero.
            rels[0] = 5;
            // ByMaxOpt is capped at 4, and only its lowest byte is stored.
            rels[2] = BitConverter.GetBytes(scaledata.ByMaxOpt > 4 ? 4 : scaledata.ByMaxOpt)[0];
            // ST is added as it is at bit 0. R, X, Min, Pl and Fg are each reduced to 0 or 1 and
            // placed at bits 1, 4, 6, 7 and 9. Example: ST 1, R 3 and Fg 2 give 1 + 2 + 512 = 515,
            // stored as byte 38 = 0x03 and byte 39 = 0x02.
            Int32 flags = scaledata.ST +
                        ((scaledata.R == 0 ? 0 : 1) << 1) +
                        ((scaledata.X == 0 ? 0 : 1) << 4) +
                        ((scaledata.Min == 0 ? 0 : 1) << 6) +
                        ((scaledata.Pl == 0 ? 0 : 1) << 7) +
                        ((scaledata.Fg == 0 ? 0 : 1) << 9);
            BitConverter.GetBytes((UInt16)flags).CopyTo(rels, 38);
            return rels;
        }
        #endregion

        #region 直接转化-系统参数
        /// <summary>
        /// 直接转化-系统参数
        /// </summary>
        /// <param name="scaledata"></param>
        /// <param name="transferParam"></param>
        /// <returns></returns>
        public override MTStdDataExchange.Entity.MT_CMD_A007 ConvertData(byte[] scaledata, int size, ref TransferDataParams<MTStdDataExchange.Entity.MT_CMD_A007> transferParam)
        {
            transferParam.FinishChar = (short)ResponseEnum.NF;
            transferParam.DataLength = 258;
            byte[] recvData;
            // The NF code is the finish marker and 258 the expected length. A Finished result ends
            // with no data, and any other non-OK result returns null unfinished.
            VerifyResult res = VerifyData(scaledata, size, out recvData, ref transferParam);
            if (res == VerifyResult.Finished)
            {
                transferParam.NextData = null;
                transferParam.Finished = true;
                return null;
            }
            if (res != VerifyResult.OK)
            {
                transferParam.Finished = false;
                return null;
            }

            MTStdDataExchange.Entity.MT_CMD_A007 rels = new MTStdDataExchange.Entity.MT_CMD_A007();
            rels.ByMaxOpt = recvData[2];
            rels.ST = recvData[38] & 0x01;
            rels.R = (recvData[38] >> 1) & 0x01;
            rels.X = (recvData[38] >> 4) & 0x01;
            rels.Min = (recvData[38] >> 6) & 0x01;
            rels.Pl = (recvData[38] >> 7) & 0x01;
            // Bit 9 of the sent field is bit 1 of the second byte, so Fg is read from byte 39.
            rels.Fg = (recvData[39] >> 1) & 0x01;

            // The parameters come in one reply, so the transfer is marked finished at once with no
            // next request.
            transferParam.NextData = null;
            transferParam.Finished = true;
            return rels;
        }
        #endregion
    }
    #endregion
}
