/*
 * Requests a MT_CMD_A026 monthly report by sending a one-byte month, and decodes the single reply
 * into MonthReportData. The reply starts with paper type, year, month and day bytes, followed by
 * 31 entries of 28 bytes each. One decoded reply ends the transfer, unlike the converters that
 * read one record at a time.
 */
using System;
using System.Text;

using MTStdDataExchange.Entity;

namespace GarsaVik.MT_CMD_A026
{
    using MTStdDataExchange.Entity;

    internal class MT_CMD_A026_bPro : AbstractConvertScaleData<MT_CMD_A026>
    {
        public MT_CMD_A026_bPro(MTStdScaleInfo scaleInfo, MTStdCommand command)
            : base(scaleInfo, command)
        {
        }

        public override byte[] ConvertData(MT_CMD_A026 scaledata, ref TransferDataParams<MT_CMD_A026> transferParam)
        {
            byte[] send = new byte[1];

            if (scaledata == null)
            {
                return send;
            }

            // Only the lowest byte of Month is sent. A null request sends a single zero byte.
            send[0] = BitConverter.GetBytes(scaledata.Month)[0];

            return send;
        }

        public override MT_CMD_A026 ConvertData(byte[] scaledata, int size, ref TransferDataParams<MT_CMD_A026> transferParam)
        {
            #region 数据验证
            transferParam.FinishChar = (short)ResponseEnum.NF;
            transferParam.DataLength = 928;

            byte[] body;
            VerifyResult result = VerifyData(scaledata, size, out body, ref transferParam);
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
            #endregion

            MT_CMD_A026 reportResult = new MT_CMD_A026();
            reportResult.ReportData = new MonthReportData();
            // An undefined paper-type byte leaves PaperType at whatever value a new
            // MonthReportData has.
            if (Enum.IsDefined(typeof(PaperTypeEnum), body[0]))
            {
                reportResult.ReportData.PaperType = (PaperTypeEnum)body[0];
            }
            reportResult.ReportData.Year = body[1];
            reportResult.ReportData.Month = body[2];
            reportResult.ReportData.Day = body[3];
            reportResult.ReportData.MonthData = new ReportItem[31];
            // Entry i starts at 4 + 28 * i with a 20-byte UTF-16 name (10 characters). ThisValues
            // and LastValues follow as 4-byte integers in hundredths. For i = 2 the name is at 60
            // and the values at 80 and 84, and a raw 12345 becomes 123.45.
            for (int i = 0; i < 31; i++)
            {
                reportResult.ReportData.MonthData[i] = new ReportItem();
                reportResult.ReportData.MonthData[i].Name = System.Text.Encoding.Unicode.GetString(body, 4 + i * 28, 20).Trim('\x00');
                reportResult.ReportData.MonthData[i].ThisValues = ((decimal)BitConverter.ToInt32(body, 24 + i * 28)) / 100;
                reportResult.ReportData.MonthData[i].LastValues = ((decimal)BitConverter.ToInt32(body, 28 + i * 28)) / 100;
            }

            // The whole report arrives in one reply, so NextData is cleared and Finished is set.
            transferParam.NextData = null;
            transferParam.Finished = true;

            return reportResult;
        }
    }
}
