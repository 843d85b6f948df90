/*
 * Converts a running-text record to and from a fixed 100-byte block. Writing truncates the text
 * and pads it with zero bytes. Reading checks the reply through VerifyData, decodes the single
 * text back and ends the transfer.
 */
namespace GarsaVik.MT_CMD_A005
{
    using MTStdDataExchange;
    using MTStdDataExchange.Entity;
    using System;
    using System.Text;

    internal class MT_CMD_A005_I15 : AbstractConvertScaleData<MT_CMD_A005>
    {
        public MT_CMD_A005_I15(MTStdScaleInfo scaleInfo, MTStdCommand command) : base(scaleInfo, command)
        {
        }

        public override byte[] ConvertData(MT_CMD_A005 scaledata, ref TransferDataParams<MT_CMD_A005> transferParam)
        {
            byte[] dst = new byte[100];
            if ((scaledata == null) || (scaledata.RunningText == null))
            {
                return dst;
            }
            // The text is capped at 100 characters first. The byte count is then capped at 100
            // again, because an encoding can produce more bytes than characters. Shorter text
            // leaves trailing zero bytes.
            int length = (scaledata.RunningText.Length < 100) ? scaledata.RunningText.Length : 100;
            byte[] textBytes = Encoding.Default.GetBytes(scaledata.RunningText.Substring(0, length));
            Array.Copy(textBytes, 0, dst, 0, Math.Min(textBytes.Length, 100));
            return dst;
        }

        public override MT_CMD_A005 ConvertData(byte[] scaledata, int size, ref TransferDataParams<MT_CMD_A005> transferParam)
        {
            // The expected reply is exactly 100 data bytes, with NF as the finish character handed
            // to VerifyData.
            transferParam.FinishChar = (short)ResponseEnum.NF;
            byte[] dataBuf = null;
            transferParam.DataLength = 100;
            VerifyResult result = VerifyData(scaledata, size, out dataBuf, ref transferParam);
            // Finished means there is no record and the transfer is done. Any other non-OK result
            // returns null with Finished false.
            if (result == VerifyResult.Finished)
            {
                transferParam.NextData = null;
                transferParam.Finished = true;
                return null;
            }
            if (VerifyResult.OK != result)
            {
                transferParam.Finished = false;
                return null;
            }
            MT_CMD_A005 mt_cmd_a = new MT_CMD_A005();
            // Trim(new char[1]) strips the NUL padding that was added on writing.
            mt_cmd_a.RunningText = Encoding.Default.GetString(dataBuf, 0, 100).Trim(new char[1]);
            transferParam.NextData = null;
            transferParam.Finished = true;
            return mt_cmd_a;
        }
    }
}
