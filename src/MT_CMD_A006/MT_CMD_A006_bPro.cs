/*
 * Encodes an advertisement record into a fixed 124-byte request and decodes the scale's 124-byte
 * reply back into an MT_CMD_A006, moving upward by AdvNo one record per reply. The text is passed
 * through a marker swap: strBr becomes strEnter when sending and strEnter becomes strBr when
 * receiving, so each side sees its own form.
 */
using System;
using System.Linq;
using System.Text;
using MTStdDataExchange.Entity;
using MTStdDataExchange.Common;

namespace GarsaVik.MT_CMD_A006
{
    using MTStdDataExchange.Entity;

    /// <summary>
    /// B-Pro广告语
    /// </summary>
    class MT_CMD_A006_bPro : AbstractConvertScaleData<MT_CMD_A006>
    {
        /// <summary>
        /// Both markers are built from fixed bytes with the default code page and are used only by
        /// the two ConvertData methods, in opposite directions.
        /// </summary>
        private string strEnter = Encoding.Default.GetString(new Byte[] { 0x0a });
        private string strBr = Encoding.Default.GetString(new Byte[] { 0x3c, 0x62, 0x72, 0x3e });

        public MT_CMD_A006_bPro(MTStdScaleInfo scaleInfo, MTStdCommand command)
            : base(scaleInfo, command)
        {
        }

        /// <summary>
        /// 转换成电子秤指令数据
        /// </summary>
        /// <param name="scaledata"></param>
        /// <returns></returns>
        public override byte[] ConvertData(MT_CMD_A006 scaledata, ref TransferDataParams<MT_CMD_A006> transferParam)
        {
            // The request layout puts AdvNo at offset 0 and UTF-16 text in offsets 4 to 123; a
            // null record yields 124 zero bytes.
            byte[] buffer = new byte[124];

            if (scaledata == null)
            {
                return buffer;
            }

            BitConverter.GetBytes(scaledata.AdvNo).CopyTo(buffer, 0);

            // Concatenating onto an empty string turns a null AdvText into an empty text instead
            // of throwing.
            string advText = "";
            advText += scaledata.AdvText;
            byte[] bytes = Encoding.Unicode.GetBytes(advText.Replace(strBr, strEnter));

            // The text is cut at 120 bytes, which is 60 UTF-16 characters; a 70-character text
            // gives 140 bytes and only the first 120 are copied, while shorter text leaves the
            // remaining bytes zero.
            int maxCount = 120;
            if (bytes.Length < 120)
            {
                maxCount = bytes.Length;
            }

            for (int i = 0; i < maxCount; i++)
            {
                buffer[4 + i] = bytes[i];
            }

            return buffer;
        }

        /// <summary>
        /// 解析电子秤数据
        /// </summary>
        /// <param name="scaledata"></param>
        /// <returns></returns>
        public override MT_CMD_A006 ConvertData(byte[] scaledata, int size, ref TransferDataParams<MT_CMD_A006> transferParam)
        {
            // VerifyData checks against this record length and end marker; a Finished result ends
            // the walk, and any other non-OK result returns null without finishing.
            transferParam.FinishChar = (short)ResponseEnum.NF;
            transferParam.DataLength = 124;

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
            MT_CMD_A006 ret = new MT_CMD_A006();
            // Only the low two bytes at offset 0 are read as the number.
            ret.AdvNo = BitConverter.ToInt16(buffer, 0);
            // Trim strips the zero padding that shorter texts leave.
            string strResult = Encoding.Unicode.GetString(buffer, 4, (buffer.Length - 4)).Trim('\0');
            ret.AdvText = strResult.Replace(strEnter, strBr);

            // 下一条指令
            transferParam.NextData = new MT_CMD_A006();
            // Queuing AdvNo + 1 makes the transfer step through records until the scale answers
            // with the finish marker.
            transferParam.NextData.AdvNo = ret.AdvNo + 1;
            transferParam.Finished = false;

            return ret;
        }

        public override byte[] Delete(MT_CMD_A006 scaledata, int from, int to)
        {
            // The delete request puts AdvNo at offset 0 and the from and to bounds at offsets 4
            // and 8.
            byte[] buffer = new byte[12];

            BitConverter.GetBytes(scaledata.AdvNo).CopyTo(buffer, 0);
            BitConverter.GetBytes(from).CopyTo(buffer, 4);
            BitConverter.GetBytes(to).CopyTo(buffer, 8);

            return buffer;
        }
    }
}
