/*
 * Exchanges weighing records with the scale one ID at a time. Writing sends a 36-byte block
 * holding an ID, weight and time. Reading parses a 36-byte reply with a different layout and sets
 * NextData to the following ID, so records are read in ascending ID order until VerifyData reports
 * Finished or fails. DeleteAll returns 12 zero bytes.
 */
namespace GarsaVik.MT_CMD_C007
{
    using MTStdDataExchange;
    using MTStdDataExchange.Entity;
    using System;
    using System.Globalization;
    using System.Text;

    internal class MT_CMD_C007_torvaTor_PriviTia : AbstractConvertScaleData<MT_CMD_C007>
    {
        public MT_CMD_C007_torvaTor_PriviTia(MTStdScaleInfo scaleInfo, MTStdCommand command) : base(scaleInfo, command)
        {
        }

        public override byte[] ConvertData(MT_CMD_C007 scaledata, ref TransferDataParams<MT_CMD_C007> transferParam)
        {
            byte[] dst = new byte[36];
            transferParam.MaxDataCount = 1;
            if (scaledata == null)
            {
                return dst;
            }
            BitConverter.GetBytes(scaledata.ID).CopyTo(dst, 0);
            // The weight goes through Utility.TransWeight with factor 10 and is stored as a 4-byte
            // unsigned integer at bytes 4–7.
            BitConverter.GetBytes((uint) Utility.TransWeight((double)scaledata.Weight, 10L)).CopyTo(dst, 4);
            // The date is stored as day, month and two-digit year at bytes 8–10. Byte 11 stays
            // zero, and the time follows at bytes 12–14.
            dst[8] = (byte) scaledata.GenerateTime.Day;
            dst[9] = (byte) scaledata.GenerateTime.Month;
            dst[10] = (byte) (scaledata.GenerateTime.Year % 100);
            dst[12] = (byte) scaledata.GenerateTime.Hour;
            dst[13] = (byte) scaledata.GenerateTime.Minute;
            dst[14] = (byte) scaledata.GenerateTime.Second;
            return dst;
        }

        public override MT_CMD_C007 ConvertData(byte[] scaledata, int size, ref TransferDataParams<MT_CMD_C007> transferParam)
        {
            transferParam.FinishChar = (short)ResponseEnum.NF;
            byte[] dataBuf = null;
            transferParam.DataLength = 36;
            VerifyResult verifyResult = VerifyData(scaledata, size, out dataBuf, ref transferParam);
            if (verifyResult == VerifyResult.Finished)
            {
                transferParam.NextData = null;
                transferParam.Finished = true;
                return null;
            }
            if (VerifyResult.OK != verifyResult)
            {
                transferParam.Finished = false;
                return null;
            }
            MT_CMD_C007 mt_cmd_c = new MT_CMD_C007();
            mt_cmd_c.ID = BitConverter.ToInt32(dataBuf, 0);
            // The reply layout is: ID at 0–3, weight at 4–7, trace number at 8–27 (NUL-trimmed),
            // year as two bytes at 28–29, month at 30, day at 31 and sale weight at 32–35.
            mt_cmd_c.TraceNo = Encoding.Default.GetString(dataBuf, 8, 20).Trim(new char[1]);
            IFormatProvider provider = new CultureInfo("zh-CN", false);
            // The year is rebuilt from the two bytes as high*100+low. For example, bytes 20, 24,
            // 3, 7 give "2024-3-7 00:00:00". The string is parsed with the zh-CN culture, so the
            // time of day is always midnight, and an invalid date becomes DateTime.MinValue.
            string timeStr = ((dataBuf[0x1c] * 100) + dataBuf[0x1d]).ToString() + "-" + dataBuf[30].ToString() + "-" + dataBuf[0x1f].ToString();
            timeStr = timeStr + " 00:00:00";
            DateTime result = new DateTime();
            if (!DateTime.TryParse(timeStr, provider, DateTimeStyles.None, out result))
            {
                result = DateTime.MinValue;
            }
            mt_cmd_c.GenerateTime = result;
            mt_cmd_c.Weight = Utility.TransWeight(BitConverter.ToInt32(dataBuf, 4), 10.0);
            mt_cmd_c.SaleWeight = Utility.TransWeight(BitConverter.ToInt32(dataBuf, 0x20), 10.0);
            // Requesting ID+1 and leaving Finished false keeps the read going. The loop ends only
            // through the Finished or error branches above.
            transferParam.NextData = new MT_CMD_C007();
            transferParam.NextData.ID = mt_cmd_c.ID + 1;
            transferParam.Finished = false;
            return mt_cmd_c;
        }

        public override byte[] DeleteAll()
        {
            byte[] buffer = new byte[12];
            buffer.Initialize();
            return buffer;
        }
    }
}
