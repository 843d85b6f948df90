/*
 * Encodes a store record into a 26-byte request and decodes the scale's reply into an MT_CMD_A011,
 * moving StoreNo upward one store per reply until the scale signals the end. The name is written
 * and read with the default code page, with the strBr/strEnter marker swap applied in opposite
 * directions on the way out and on the way back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MTStdDataExchange.Entity;
using MTStdDataExchange.Common;

namespace GarsaVik.MT_CMD_A011
{
    using MTStdDataExchange.Entity;

    /// <summary>
    /// I15店铺信息
    /// </summary>
    class MT_CMD_A011_I15 : AbstractConvertScaleData<MT_CMD_A011>
    {
        private string strEnter = Encoding.Default.GetString(new Byte[] { 0x0a });
        private string strBr = Encoding.Default.GetString(new Byte[] { 0x3c, 0x62, 0x72, 0x3e });

        public MT_CMD_A011_I15(MTStdScaleInfo scaleInfo, MTStdCommand command)
            : base(scaleInfo, command)
        {
        }

        /// <summary>
        /// 转换成电子秤指令数据
        /// </summary>
        /// <param name="scaledata"></param>
        /// <returns></returns>
        public override byte[] ConvertData(MT_CMD_A011 scaledata, ref TransferDataParams<MT_CMD_A011> transferParam)
        {
            // The request layout is StoreNo at 0, the attribute as a 16-bit value at 4, and name
            // bytes at 6 to 25; null input gives 26 zero bytes.
            byte[] buffer = new byte[26];

            if (scaledata == null)
            {
                return buffer;
            }

            BitConverter.GetBytes(scaledata.StoreNo).CopyTo(buffer, 0);
            BitConverter.GetBytes((Int16)scaledata.StoreAttribute).CopyTo(buffer, 4);
            // The name is cut to 20 characters and its encoded bytes are cut again to 20, because
            // the default code page can produce more than one byte per character and the marker
            // swap can change the length.
            int length = scaledata.StoreName.Length < 20 ? scaledata.StoreName.Length : 20;
            byte[] nameBytes = Encoding.Default.GetBytes(scaledata.StoreName.Substring(0, length).Replace(strBr, strEnter));
            Array.Copy(nameBytes, 0, buffer, 6, Math.Min(nameBytes.Length, 20));

            return buffer;
        }

        /// <summary>
        /// 解析电子秤数据
        /// </summary>
        /// <param name="scaledata"></param>
        /// <returns></returns>
        public override MT_CMD_A011 ConvertData(byte[] scaledata, int size, ref TransferDataParams<MT_CMD_A011> transferParam)
        {
            transferParam.FinishChar = (short)ResponseEnum.NF;
            // VerifyData checks replies against a 72-byte record and the NF end marker; Finished
            // ends the transfer, and other non-OK results return null without finishing.
            transferParam.DataLength = 72;

            byte[] buffer;
            VerifyResult result = VerifyData(scaledata, size, out buffer, ref transferParam);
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

            // 接收数据处理
            MT_CMD_A011 ret = new MT_CMD_A011();
            ret.StoreNo = BitConverter.ToInt32(buffer, 0);
            ret.StoreAttribute = BitConverter.ToInt16(buffer, 4);
            // Everything after offset 6 is taken as the name, and Trim strips its zero padding.
            string strResult = Encoding.Default.GetString(buffer, 6, (buffer.Length - 6)).Trim('\0');
            ret.StoreName = strResult.Replace(strEnter, strBr);

            // 下一条指令
            transferParam.NextData = new MT_CMD_A011();
            // Requesting StoreNo + 1 next continues the walk through the stores.
            transferParam.NextData.StoreNo = ret.StoreNo + 1;
            transferParam.Finished = false;

            return ret;
        }
    }
}
