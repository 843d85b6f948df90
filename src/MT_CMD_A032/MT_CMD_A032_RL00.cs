/*
 * Converts an authorization password into an eight-byte packet for one scale series, and builds a
 * four-byte all-zero delete request.
 */
using System;

namespace GarsaVik.MT_CMD_A032
{
    #region 幂康RL系列-授权密码数据
    /// <summary>
    /// 幂康RL系列-授权密码数据
    /// </summary>
    class MT_CMD_A032_RL00 : AbstractConvertScaleData<MTStdDataExchange.Entity.MT_CMD_A032>
    {
        /// <summary>
        /// 幂康RL系列-授权密码数据构造函数
        /// </summary>
        /// <param name="scaleInfo"></param>
        /// <param name="command"></param>
        public MT_CMD_A032_RL00(MTStdDataExchange.Entity.MTStdScaleInfo scaleInfo, MTStdDataExchange.Entity.MTStdCommand command)
            : base(scaleInfo, command) { }

        #region 转化-授权密码数据
        /// <summary>
        /// 转化-授权密码数据
        /// </summary>
        /// <param name="scaledata"></param>
        /// <param name="transferParam"></param>
        /// <returns></returns>
        public override byte[] ConvertData(MTStdDataExchange.Entity.MT_CMD_A032 scaledata, ref TransferDataParams<MTStdDataExchange.Entity.MT_CMD_A032> transferParam)
        {
            byte[] rels = new byte[8];
            if (scaledata == null)
                return rels;

            // A password that does not parse as an integer leaves iPsd at 0, which sends 000000.
            int iPsd = 0;
            int.TryParse(scaledata.CodePassword, out iPsd);
            // The number is zero-padded to six digits, and each digit is stored as its value 0-9
            // in its own byte: "1234" becomes 0,0,1,2,3,4. A number with more than six digits
            // keeps only its first six.
            string sPsd = iPsd.ToString("000000");
            for (int i = 0; i < 6; i++)
                rels[i] = Convert.ToByte(sPsd.Substring(i, 1));
            // Bytes 6 and 7 are the same two fixed values for every password.
            rels[6] = 0x84;
            rels[7] = 0xfc;
            return rels;
        }
        #endregion

        #region 删除-授权密码数据
        /// <summary>
        /// 删除-授权密码数据
        /// </summary>
        /// <returns></returns>
        public override byte[] DeleteAll()
        {
            // The delete-all request is four zero bytes.
            byte[] rels = new byte[4];
            rels.Initialize();
            return rels;
        }
        #endregion
    }
    #endregion
}
