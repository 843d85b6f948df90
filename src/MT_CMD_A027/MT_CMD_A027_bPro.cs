/*
 * Converts year-report requests and replies. The outgoing ConvertData sends one byte taken from
 * Year. Once VerifyData returns OK, the incoming ConvertData decodes a header and twelve report
 * items into a YearReportData. A successful parse sets Finished with no NextData, so a single
 * reply ends the transfer.
 */
using System;
using System.Text;

namespace GarsaVik.MT_CMD_A027
{
    using MTStdDataExchange.Entity;

    class MT_CMD_A027_bPro : AbstractConvertScaleData<MT_CMD_A027>
    {
        public MT_CMD_A027_bPro(MTStdScaleInfo scaleInfo, MTStdCommand command)
            : base(scaleInfo, command)
        {

        }
        #region IConvertScaleInfo 成员

        public override byte[] ConvertData(MT_CMD_A027 scaledata, ref TransferDataParams<MT_CMD_A027> transferParam)
        {
            byte[] buffer = new byte[1];
            if (scaledata == null) return buffer;

            // Keeps the first byte from BitConverter, which is Year's low-order byte on
            // little-endian hardware; a null request yields one zero byte.
            buffer[0] = BitConverter.GetBytes(scaledata.Year)[0];


            return buffer;
        }

        public override MT_CMD_A027 ConvertData(byte[] scaledata, int size, ref TransferDataParams<MT_CMD_A027> transferParam)
        {
            transferParam.FinishChar = (short)ResponseEnum.NF;
            transferParam.DataLength = 928;
            byte[] buffer;
            switch (VerifyData(scaledata, size, out buffer, ref transferParam))
            {
                case VerifyResult.Finished:
                    transferParam.NextData = null;
                    transferParam.Finished = true;
                    return null;
                case VerifyResult.OK:
                    break;
                case VerifyResult.Other:
                default:
                    transferParam.Finished = false;
                    return null;
            }

            MT_CMD_A027 ret = new MT_CMD_A027();
            ret.ReportData = new YearReportData();
            // A byte outside PaperTypeEnum's defined values leaves PaperType at its default.
            if (Enum.IsDefined(typeof(PaperTypeEnum), buffer[0]))
                ret.ReportData.PaperType = (PaperTypeEnum)buffer[0];
            ret.ReportData.Year = buffer[1];
            ret.ReportData.Month = buffer[2];
            ret.ReportData.Day = buffer[3];
            ret.ReportData.YearData = new ReportItem[12];
            for (int i = 0; i < 12; i++)
            {
                ret.ReportData.YearData[i] = new ReportItem();
                // Each item spans 28 bytes from offset 4: a 20-byte UTF-16 name (ten characters)
                // with NUL padding trimmed, then two 32-bit values. For i = 2, the name is bytes
                // 60 to 79 and the values start at 80 and 84.
                ret.ReportData.YearData[i].Name = Encoding.Unicode.GetString(buffer, 4 + i * 28, 20).Trim('\0');

                // Raw integers are hundredths, so 12345 becomes 123.45.
                ret.ReportData.YearData[i].ThisValues = (decimal)BitConverter.ToInt32(buffer, 4 + 20 + i * 28) / 100;
                ret.ReportData.YearData[i].LastValues = (decimal)BitConverter.ToInt32(buffer, 8 + 20 + i * 28) / 100;
            }
            transferParam.NextData = null;
            transferParam.Finished = true;
            return ret;
        }

        #endregion
    }
}
