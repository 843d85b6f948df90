/*
 * Packs a salesperson entry into an eight-byte record for one scale series, allowing up to eight
 * records per packet.
 */
using System;
using System.Text;

namespace GarsaVik.MT_CMD_C008
{
    #region 幂康RL系列-售货员数据
    /// <summary>
    /// 幂康RL系列-售货员数据
    /// </summary>
    class MT_CMD_C008_RL00 : AbstractConvertScaleData<MTStdDataExchange.Entity.MT_CMD_C008>
    {
        /// <summary>
        /// 幂康RL系列-售货员数据构造函数
        /// </summary>
        /// <param name="scaleInfo"></param>
        /// <param name="command"></param>
        public MT_CMD_C008_RL00(MTStdDataExchange.Entity.MTStdScaleInfo scaleInfo, MTStdDataExchange.Entity.MTStdCommand command)
            : base(scaleInfo, command) { }

        #region 转化-售货员数据
        /// <summary>
        /// 转化-售货员数据
        /// </summary>
        /// <param name="scaledata"></param>
        /// <param name="transferParam"></param>
        /// <returns></returns>
        public override byte[] ConvertData(MTStdDataExchange.Entity.MT_CMD_C008 scaledata, ref TransferDataParams<MTStdDataExchange.Entity.MT_CMD_C008> transferParam)
        {
            byte[] rels = new byte[8];
            // The packet limit is set even for a null entity, which then sends eight zero bytes.
            transferParam.MaxDataCount = 8;
            if (scaledata == null)
                return rels;

            // Bytes 0-1 always hold the 16-bit value 1.
            BitConverter.GetBytes((short)1).CopyTo(rels, 0);
            // The shop number starts at offset 2 in the default code page. It is limited to 6
            // characters and 6 encoded bytes, so it never runs past the record.
            int len = scaledata.ShopNo.Length < 6 ? scaledata.ShopNo.Length : 6;
            byte[] shopNoBytes = Encoding.Default.GetBytes(scaledata.ShopNo.Substring(0, len));
            Array.Copy(shopNoBytes, 0, rels, 2, Math.Min(shopNoBytes.Length, 6));
            return rels;
        }
        #endregion
    }
    #endregion
}
