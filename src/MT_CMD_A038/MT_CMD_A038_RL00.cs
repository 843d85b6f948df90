/*
 * Builds 22-byte request frames for password settings, with PasswordType at byte 0, SubCode at
 * byte 1 and up to 20 bytes of password text from byte 2. Delete sends the same frame without the
 * password, and DeleteAll sends all zeros.
 */
using System;
using System.Collections.Generic;
using System.Text;


using PRIRONOR.Framework.LogManager;

using MTStdDataExchange;
using MTStdDataExchange.Entity;

namespace GarsaVik.MT_CMD_A038
{
    internal class MT_CMD_A038_RL00 : AbstractConvertScaleData<MTStdDataExchange.Entity.MT_CMD_A038>
    {
        public MT_CMD_A038_RL00(MTStdScaleInfo scaleInfo,
                 MTStdCommand command)
            : base(scaleInfo, command)
        {
        }

        #region AbstractConvertScaleData<MT_CMD_A038> 成员

        /// <summary>
        /// 转换数据为byte数组
        /// </summary>
        /// <param name="scaledata">数据</param>
        public override byte[] ConvertData(MTStdDataExchange.Entity.MT_CMD_A038 scaledata, ref TransferDataParams<MTStdDataExchange.Entity.MT_CMD_A038> transferParam)
        {
            byte[] byts = new byte[22];
            // Set before the null check so the single-record limit also applies when an empty
            // frame is sent.
            transferParam.MaxDataCount = 1;
            if (scaledata == null)
            {
                return byts;
            }
            byts[0] = System.BitConverter.GetBytes(scaledata.PasswordType)[0];
            byts[1] = System.BitConverter.GetBytes(scaledata.SubCode)[0];
            // The password is cut to 20 characters, and its encoded bytes are cut to 20 again,
            // since one character can encode to several bytes; 15 two-byte characters keep only
            // their first 20 bytes.
            int len = (scaledata.Password.Length < 20 ? scaledata.Password.Length : 20);
            byte[] passwordBytes = System.Text.Encoding.Default.GetBytes(scaledata.Password.Substring(0, len));
            System.Array.Copy(passwordBytes, 0, byts, 2, System.Math.Min(passwordBytes.Length, 20));
            return byts;
        }
        public override byte[] Delete(MTStdDataExchange.Entity.MT_CMD_A038 scaledata, int from, int to)
        {
            byte[] byts = new byte[22];
            if (scaledata == null)
            {
                return byts;
            }

            // Delete names the entry by type and sub-code only, and bytes 2..21 stay zero.
            byts[0] = System.BitConverter.GetBytes(scaledata.PasswordType)[0];
            byts[1] = System.BitConverter.GetBytes(scaledata.SubCode)[0];
            return byts;
        }

        public override byte[] DeleteAll()
        {
            byte[] byts = new byte[22];
            byts.Initialize();
            return byts;
        }

        #endregion
    }
}
