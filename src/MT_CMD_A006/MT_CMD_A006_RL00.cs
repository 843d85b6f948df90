/*
 * Maps an advertisement record (MT_CMD_A006) to and from a 62-byte body: a 16-bit number at offset
 * 0 and up to 60 bytes of text from offset 2. Reading calls the base VerifyData first and, on
 * success, puts the next advert number into NextData. Delete builds a 12-byte range body.
 */
using System;
using System.Collections.Generic;
using System.Text;
using GarsaVik;

namespace GarsaVik.MT_CMD_A006
{
    using MTStdDataExchange.Entity;

    class MT_CMD_A006_RL00 : AbstractConvertScaleData<MTStdDataExchange.Entity.MT_CMD_A006>
    {

        public MT_CMD_A006_RL00(MTStdScaleInfo scaleInfo, MTStdCommand command)
            : base(scaleInfo, command) { }

        /// <summary>
        /// The reading ConvertData uses these two strings to convert the text: each strEnter, the
        /// 0x0A byte, is replaced by strBr.
        /// </summary>
        private string strEnter = Encoding.Default.GetString(new byte[] { (byte)0x0A });
        private string strBr = Encoding.Default.GetString(new byte[] { 0x3C, 0x62, 0x72, 0x3E });

        public override byte[] ConvertData(MT_CMD_A006 scaledata, ref GarsaVik.TransferDataParams<MT_CMD_A006> transferParam)
        {
            byte[] buffer = new byte[62];
            if (scaledata == null)
            {
                return buffer;
            }
            // The number is cast to Int16, so only its low 16 bits reach the body.
            BitConverter.GetBytes((Int16)scaledata.AdvNo).CopyTo(buffer, 0);
            {
                // Concatenating with an empty string turns a null AdvText into empty text.
                string advText = "" + scaledata.AdvText;
                int advLen = advText.Length < 60 ? advText.Length : 60;
                // The text is cut to 60 characters first and its bytes are then capped at 60,
                // because Encoding.Default may give more bytes than characters.
                byte[] advBytes = Encoding.Default.GetBytes(advText.Substring(0, advLen));
                Array.Copy(advBytes, 0, buffer, 2, Math.Min(advBytes.Length, 60));
            }
            return buffer;
        }

        public override MT_CMD_A006 ConvertData(byte[] scaledata, int size, ref GarsaVik.TransferDataParams<MT_CMD_A006> transferParam)
        {
            transferParam.FinishChar = (short)ResponseEnum.NF;
            transferParam.DataLength = 62;

            byte[] bodyBytes;
            VerifyResult result = VerifyData(scaledata, size, out bodyBytes, ref transferParam);

            if (result == VerifyResult.Finished)
            {
                transferParam.NextData = null;
                transferParam.Finished = true;
                return null;
            }
            if (result != VerifyResult.OK)
            {
                transferParam.Finished = false;
                return null;
            }

            MT_CMD_A006 retData = new MT_CMD_A006();
            //广告号
            retData.AdvNo = BitConverter.ToInt16(bodyBytes, 0);

            //广告内容
            string msg = Encoding.Default.GetString(bodyBytes, 2, bodyBytes.Length - 2);
            // Everything after the number is decoded, NUL padding is trimmed from both ends, and
            // then the line breaks are swapped.
            retData.AdvText = msg.Trim(new char[] { '\0' }).Replace(strEnter, strBr);

            transferParam.NextData = new MT_CMD_A006();
            transferParam.NextData.AdvNo = retData.AdvNo + 1;
            transferParam.Finished = false;
            return retData;
        }
        public override byte[] Delete(MT_CMD_A006 scaledata, int from, int to)
        {
            byte[] buff = new byte[12];
            //提取主码
            BitConverter.GetBytes(scaledata.AdvNo).CopyTo(buff, 0);
            BitConverter.GetBytes(from).CopyTo(buff, 4);
            BitConverter.GetBytes(to).CopyTo(buff, 8);
            return buff;
        }
    }
}
