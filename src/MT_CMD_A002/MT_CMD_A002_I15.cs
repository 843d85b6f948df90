/*
 * Converts extra-text records between the entity and a fixed 204-byte frame. The frame starts with
 * a 4-byte ETNo, followed by up to 200 bytes holding four slots. Each slot opens with the
 * separator byte and a font-size byte, followed by that slot's text. Encoding fills the slots from
 * ET by field ID. Decoding finds slot starts by scanning for separator bytes from offset 4, slices
 * the text between them, and seeds NextData with ETNo + 1 so records are read in sequence.
 */
using System;
using System.Collections.Generic;
using System.Text;


using PRIRONOR.Framework.LogManager;

using MTStdDataExchange;
using MTStdDataExchange.Entity;

namespace GarsaVik.MT_CMD_A002
{
    internal class MT_CMD_A002_I15 : AbstractConvertScaleData<MTStdDataExchange.Entity.MT_CMD_A002>
    {
        /// <summary>
        /// Marks the start of each of the four text slots; the decoder finds slots only by
        /// searching for this byte.
        /// </summary>
        private byte bytETSep = 0x1a;
        /// <summary>
        /// When encoding, every occurrence of strETBr in a slot's text is replaced by strETEnter;
        /// decoding does not turn it back.
        /// </summary>
        private string strETEnter = System.Text.Encoding.ASCII.GetString(new byte[] { 0x0a });
        private string strETBr = System.Text.Encoding.ASCII.GetString(new byte[] { 0x3c, 0x62, 0x72, 0x3e });

        public MT_CMD_A002_I15(MTStdScaleInfo scaleInfo,
                 MTStdCommand command)
            : base(scaleInfo, command)
        {
        }

        #region AbstractConvertScaleData<MT_CMD_A002> 成员

        public override byte[] ConvertData(MTStdDataExchange.Entity.MT_CMD_A002 scaledata, ref TransferDataParams<MTStdDataExchange.Entity.MT_CMD_A002> transferParam)
        {
            // Frame size is 4 bytes of ETNo plus 200 bytes of slot data; a null entity yields an
            // all-zero frame.
            byte[] byts = new byte[204];
            if (scaledata == null)
            {
                return byts;
            }
            #region ETNo
            System.BitConverter.GetBytes(scaledata.ETNo).CopyTo(byts, 0);
            #endregion

            #region ET
            string strET = "";
            // Slots default to empty text and ESE_N, so a field ID missing from ET still emits its
            // separator and font byte.
            string[] strETArray = new string[] { "", "", "", "" };
            MTStdDataExchange.Entity.ETFontSizeEnum[] etFontSizeEnm = new MTStdDataExchange.Entity.ETFontSizeEnum[] {
                MTStdDataExchange.Entity.ETFontSizeEnum.ESE_N, MTStdDataExchange.Entity.ETFontSizeEnum.ESE_N,
                MTStdDataExchange.Entity.ETFontSizeEnum.ESE_N, MTStdDataExchange.Entity.ETFontSizeEnum.ESE_N };
            foreach (MTStdDataExchange.Entity.ExtraText item in scaledata.ET)
            {
                // ETFieldID must be 1 to 4, since other values index outside both arrays and
                // throw; a repeated ID overwrites the earlier entry.
                strETArray[item.ETFieldID - 1] = item.ETText;
                etFontSizeEnm[item.ETFieldID - 1] = item.ETFont;
            }

            for (int i = 0; i < 4; i++)
            {
                byte[] byt = new byte[] { bytETSep, (byte)etFontSizeEnm[i] };
                // The separator and font byte are appended as characters and encoded together with
                // the text below.
                strET += System.Text.Encoding.Default.GetString(byt);

                if (!strETArray[i].Equals(""))
                {
                    strET += strETArray[i].Replace(strETBr, strETEnter);
                }
            }

            byte[] strETByt = System.Text.Encoding.Default.GetBytes(strET);
            // Encoded slot data longer than 200 bytes is cut: for example, 230 bytes copy only
            // bytes 0..199 into offsets 4..203.
            int length = 200;
            if (strETByt.Length < length)
            {
                length = strETByt.Length;
            }
            for (int i = 0; i < length; i++)
            {
                byts[4 + i] = strETByt[i];
            }

            #endregion

            return byts;
        }

        public override MTStdDataExchange.Entity.MT_CMD_A002 ConvertData(byte[] scaledata, int size, ref TransferDataParams<MTStdDataExchange.Entity.MT_CMD_A002> transferParam)
        {
            transferParam.FinishChar = (short)ResponseEnum.NF;
            transferParam.DataLength = 4;

            byte[] byts;
            // VerifyData reports Finished at the end of the transfer, or OK with the payload in
            // byts; any other result returns no record and leaves the transfer open.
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

            MTStdDataExchange.Entity.MT_CMD_A002 recvData = new MTStdDataExchange.Entity.MT_CMD_A002();
            // All four slots are created up front so each gets its ETFieldID even when no
            // separator was found for it.
            recvData.ET = new ExtraText[] {
                new ExtraText(),new ExtraText(),new ExtraText(),new ExtraText()
            };


            recvData.ETNo = System.BitConverter.ToInt32(byts, 0);
            #region 扩展文本
            byte[] byt = (byte[])byts.Clone();
            int index = 0;
            int count = 0;
            int[] etLength = new int[4];
            // Records the offsets of the first four separators at offset 4 or later; for example,
            // separators at 4, 10, 12 and 30 give etLength {4, 10, 12, 30}, and a 0 entry means
            // that slot was not found.
            foreach (byte b in byt)
            {
                if (index >= 4 && count < 4 && b == bytETSep)
                {
                    etLength[count] = index;
                    count++;
                }
                index++;
            }

            for (int i = 0; i < 4; i++)
            {
                recvData.ET[i].ETFieldID = i + 1;
                if (etLength[i] > 0)
                {
                    // The font byte sits right after its separator, and the text starts two bytes
                    // after the separator.
                    recvData.ET[i].ETFont = (ETFontSizeEnum)byts[etLength[i] + 1];
                    if (i == 3)
                    {
                        // The last slot takes everything to the end of the buffer, with zero
                        // characters trimmed from both ends.
                        recvData.ET[i].ETText = System.Text.Encoding.Default.GetString(byts, etLength[i] + 2, byts.Length - etLength[i] - 2).Trim(new char[1]);
                    }
                    else if (etLength[i + 1] == 0)
                    {
                        recvData.ET[i].ETText = System.Text.Encoding.Default.GetString(byts, etLength[i] + 2, byts.Length - etLength[i] - 2).Trim(new char[1]);
                    }
                    else
                    {
                        // Separators two bytes apart, such as 10 and 12, leave no text; otherwise
                        // 4 and 10 give text from bytes 6..9.
                        if (etLength[i] == etLength[i + 1] - 2)
                        {
                            recvData.ET[i].ETText = "";
                        }
                        else
                        {
                            recvData.ET[i].ETText = System.Text.Encoding.Default.GetString(byts, etLength[i] + 2, etLength[i + 1] - etLength[i] - 2).Trim(new char[1]);
                        }
                    }
                }
            }
            #endregion

            transferParam.NextData = new MTStdDataExchange.Entity.MT_CMD_A002();
            // Requests the next ETNo; Finished stays false so reading goes on until VerifyData
            // reports Finished.
            transferParam.NextData.ETNo = recvData.ETNo + 1;
            transferParam.Finished = false;

            return recvData;
        }

        public override byte[] Delete(MTStdDataExchange.Entity.MT_CMD_A002 scaledata, int from, int to)
        {
            // Delete frame holds ETNo at offset 0, from at offset 4 and to at offset 8.
            byte[] byts = new byte[12];
            System.BitConverter.GetBytes(scaledata.ETNo).CopyTo(byts, 0);

            System.BitConverter.GetBytes(from).CopyTo(byts, 4);
            System.BitConverter.GetBytes(to).CopyTo(byts, 8);
            return byts;
        }

        public override byte[] DeleteAll()
        {
            // The array is zero-filled when created, so DeleteAll sends 12 zero bytes.
            byte[] byts = new byte[12];
            byts.Initialize();
            return byts;
        }

        #endregion
    }
}
