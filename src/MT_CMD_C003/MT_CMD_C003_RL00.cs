/*
 * Maps a shop record to and from a 62-byte block. ShopNo is an integer at bytes 0–3, the card
 * number takes up to 18 bytes at 4, and the shop name takes up to 40 bytes at 0x16 (22). Writing
 * and reading use the same offsets, so a block written here decodes back into the same fields,
 * minus any truncated text.
 */
namespace GarsaVik.MT_CMD_C003
{
    using MTStdDataExchange;
    using MTStdDataExchange.Entity;
    using System;
    using System.Text;

    internal class MT_CMD_C003_RL00 : AbstractConvertScaleData<MT_CMD_C003>
    {
        public MT_CMD_C003_RL00(MTStdScaleInfo scaleInfo, MTStdCommand command) : base(scaleInfo, command)
        {
        }

        public override byte[] ConvertData(MT_CMD_C003 scaledata, ref TransferDataParams<MT_CMD_C003> transferParam)
        {
            byte[] dst = new byte[0x3e];
            if (scaledata == null)
            {
                return dst;
            }
            BitConverter.GetBytes(scaledata.ShopNo).CopyTo(dst, 0);
            // The card number is limited to 18 characters, and any unused bytes up to offset 22
            // stay zero.
            int length = (scaledata.ICCardNo.Length < 0x12) ? scaledata.ICCardNo.Length : 0x12;
            Encoding.Default.GetBytes(scaledata.ICCardNo.Substring(0, length)).CopyTo(dst, 4);
            length = (scaledata.ShopName.Length < 40) ? scaledata.ShopName.Length : 40;
            byte[] nameBytes = Encoding.Default.GetBytes(scaledata.ShopName.Substring(0, length));
            // The name is capped at 40 bytes, so 22 + 40 ends exactly at the block length of 62.
            Array.Copy(nameBytes, 0, dst, 0x16, Math.Min(nameBytes.Length, 40));
            return dst;
        }

        public override MT_CMD_C003 ConvertData(byte[] scaledata, int size, ref TransferDataParams<MT_CMD_C003> transferParam)
        {
            transferParam.FinishChar = (short)ResponseEnum.NF;
            byte[] dataBuf = null;
            // The reply must carry the full 62-byte layout. VerifyData decides whether it is a
            // record, the end of data or an error.
            transferParam.DataLength = 0x3e;
            VerifyResult result = VerifyData(scaledata, size, out dataBuf, ref transferParam);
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
            MT_CMD_C003 mt_cmd_c = new MT_CMD_C003();
            mt_cmd_c.ShopNo = BitConverter.ToInt32(dataBuf, 0);
            // Both text fields are read at their fixed widths, and the trailing NUL padding is
            // trimmed.
            mt_cmd_c.ICCardNo = Encoding.Default.GetString(dataBuf, 4, 0x12).Trim(new char[1]);
            mt_cmd_c.ShopName = Encoding.Default.GetString(dataBuf, 0x16, 40).Trim(new char[1]);
            transferParam.NextData = null;
            transferParam.Finished = true;
            return mt_cmd_c;
        }
    }
}
