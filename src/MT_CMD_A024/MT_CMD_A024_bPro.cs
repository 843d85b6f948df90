namespace GarsaVik.MT_CMD_A024
{
    using MTStdDataExchange.Entity;
    using System;
    using System.Collections.Generic;
    using System.Text;

    /// <summary>
    /// Reads PLU sales counters part by part; the transfer ends only after the part numbered
    /// _partCount reports Finished.
    /// </summary>
    class MT_CMD_A024_bPro : AbstractConvertScaleData<MT_CMD_A024>
    {
        private int _partCount = 3;

        public MT_CMD_A024_bPro(MTStdScaleInfo scaleInfo, MTStdCommand command)
            : base(scaleInfo, command)
        {
        }

        public override byte[] ConvertData(MT_CMD_A024 scaledata, ref TransferDataParams<MT_CMD_A024> transferParam)
        {
            // Request layout is day at 0, part at 1 and a 4-byte PLU number at 2.
            byte[] bytes = new byte[14];
            // Without a record, part and day come from the transfer state; with one, its day is
            // stored in DayOffset so later requests keep it.
            if (scaledata == null)
            {
                scaledata = new MT_CMD_A024();
                scaledata.Part = (char)transferParam.CurrentPart;
                scaledata.Day = (char)transferParam.DayOffset;
            }
            else
            {
                scaledata.Part = (char)transferParam.CurrentPart;
                transferParam.DayOffset = (char)scaledata.Day;
            }
            // Only the low byte of day and part is sent.
            bytes[0] = BitConverter.GetBytes(scaledata.Day)[0];
            bytes[1] = BitConverter.GetBytes(scaledata.Part)[0];
            BitConverter.GetBytes(scaledata.PluNo).CopyTo(bytes, 2);

            return bytes;
        }

        public override MT_CMD_A024 ConvertData(byte[] scaledata, int size, ref TransferDataParams<MT_CMD_A024> transferParam)
        {
            
            transferParam.FinishChar = (short)ResponseEnum.NF;
            // A reply is a 12-byte header plus three 52-byte PLU entries: 12 + 3 * 52 = 168.
            transferParam.DataLength = 168;

            byte[] data;
            var validResult = VerifyData(scaledata, size, out data, ref transferParam);

            if (validResult == VerifyResult.Finished)
            {
                // A finished part moves on to the next one, starting again from the default PLU
                // number with the same day.
                if (transferParam.CurrentPart >= _partCount)
                {
                    transferParam.NextData = null;
                    transferParam.Finished = true;
                }
                else
                {
                    transferParam.Finished = false;
                    transferParam.CurrentPart += 1;
                    transferParam.NextData = new MT_CMD_A024();
                    transferParam.NextData.Part = transferParam.CurrentPart;
                    transferParam.NextData.Day = transferParam.DayOffset;
                }
                return null;
            }

            if (validResult != VerifyResult.OK)
            {
                transferParam.Finished = false;
                return null;
            }

            MT_CMD_A024 plucounters = new MT_CMD_A024();
            plucounters.ReportData = new VRReportData();
            
            plucounters.ReportData.PaperType = (PaperTypeEnum)data[0];
            plucounters.ReportData.Year = data[1];
            plucounters.ReportData.Month = data[2];
            plucounters.ReportData.Day = data[3];
            plucounters.ReportData.PluNo = System.BitConverter.ToInt32(data, 4);
            plucounters.ReportData.Totaldisc = System.BitConverter.ToInt32(data, 8);

            plucounters.ReportData.PluData = new PluSalesData[3]
            {
                new PluSalesData(),
                new PluSalesData(),
                new PluSalesData()
            };

            // Entry i starts at 12 + i * 52, with name (40 bytes), price method, count and sum;
            // for i = 1 these sit at 64, 104, 108 and 112.
            for (int i = 0; i < 3; i++)
            {
                plucounters.ReportData.PluData[i].PluName = System.Text.Encoding.Unicode.GetString(data, 12 + i * 52, 40).Trim('\0');
                plucounters.ReportData.PluData[i].PriceMethod = (PriceMethodEnum)System.BitConverter.ToInt32(data, 52 + i * 52);
                plucounters.ReportData.PluData[i].PluData = new SalesData();
				plucounters.ReportData.PluData[i].PluData.Counts = (decimal)System.BitConverter.ToInt32(data, 56 + i * 52);
                // The sum is sent in hundredths, so a raw 12345 becomes 123.45.
                plucounters.ReportData.PluData[i].PluData.Sum = (decimal)System.BitConverter.ToInt32(data, 60 + i * 52) / 100M;
            }

            transferParam.NextData = new MT_CMD_A024();
            // The next request continues from the following PLU number within the same part and
            // day.
            transferParam.NextData.PluNo = plucounters.ReportData.PluNo + 1;
            transferParam.NextData.Part = transferParam.CurrentPart;
            transferParam.NextData.Day = transferParam.DayOffset;

            transferParam.Finished = false;
            return plucounters;
         
        }

    }
}
