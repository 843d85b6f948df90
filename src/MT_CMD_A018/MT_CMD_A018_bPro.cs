/*
 * Reads a sales report from the scale in report parts, where each reply carries a header and three
 * PLU rows. A request names a day offset, part, PLU number and total price; each reply decodes
 * into one MT_CMD_A018 and queues a request for the next PLU in the same part. When the scale
 * reports the end of a part, CurrentPart in the shared transfer parameters advances and a fresh
 * request for that part is queued, until _PartCount is reached. DayOffset is kept in those
 * parameters so that every later request reuses the day of the first one.
 */
using System;
using System.Collections.Generic;
using System.Text;
using MTStdDataExchange.Entity;
using MTStdDataExchange.Common;

namespace GarsaVik.MT_CMD_A018
{
    using MTStdDataExchange.Entity;

    /// <summary>
    /// B-Pro销售统计表
    /// </summary>
    class MT_CMD_A018_bPro : AbstractConvertScaleData<MT_CMD_A018>
    {
        /// <summary>
        /// Upper bound for CurrentPart; once a Finished reply arrives with CurrentPart at 5 or
        /// more, the whole report ends.
        /// </summary>
        private int _PartCount = 5;

        public MT_CMD_A018_bPro(MTStdScaleInfo scaleInfo, MTStdCommand command)
            : base(scaleInfo, command)
        {
        }

        /// <summary>
        /// 转换成电子秤指令数据
        /// </summary>
        /// <param name="scaledata"></param>
        /// <returns></returns>
        public override byte[] ConvertData(MT_CMD_A018 scaledata, ref TransferDataParams<MT_CMD_A018> transferParam)
        {
            byte[] buffer = new byte[10];

            // With no record, the part and the day come from the transfer state; with a record,
            // its Day is saved into the state so that follow-up requests built while decoding keep
            // it.
            if (scaledata == null)
            {
                scaledata = new MT_CMD_A018();
                // A CurrentPart outside PromPartEnum leaves Part at its default.
                if (Enum.IsDefined(typeof(PromPartEnum), transferParam.CurrentPart)) 
                {
                    scaledata.Part = (PromPartEnum)transferParam.CurrentPart;
                }
                scaledata.Day = transferParam.DayOffset;
            }
            else
            {
                if (Enum.IsDefined(typeof(PromPartEnum), transferParam.CurrentPart))
                {
                    scaledata.Part = (PromPartEnum)transferParam.CurrentPart;
                }
                transferParam.DayOffset = scaledata.Day;
            }

            // Day and Part each go out as a single low byte, and PluNo and TotalPrice fill the
            // bytes from offsets 2 and 6 of the 10-byte request.
            buffer[0] = BitConverter.GetBytes(scaledata.Day)[0];
            buffer[1] = BitConverter.GetBytes((int)scaledata.Part)[0];
            BitConverter.GetBytes(scaledata.PluNo).CopyTo(buffer, 2);
            BitConverter.GetBytes(scaledata.TotalPrice).CopyTo(buffer, 6);

            return buffer;
        }

        /// <summary>
        /// 解析电子秤数据
        /// </summary>
        /// <param name="scaledata"></param>
        /// <returns></returns>
        public override MT_CMD_A018 ConvertData(byte[] scaledata, int size, ref TransferDataParams<MT_CMD_A018> transferParam)
        {
            transferParam.FinishChar = (short)ResponseEnum.NF;
            // A reply is 168 bytes: a 12-byte header followed by three 52-byte PLU rows (12 + 3 ×
            // 52 = 168).
            transferParam.DataLength = 168;

            byte[] buffer;
            VerifyResult result = VerifyData(scaledata, size, out buffer, ref transferParam);
            // For example, when part 2 ends, CurrentPart becomes 3 and a new request for part 3 is
            // queued with the saved day and PluNo left at its default; a Finished reply at part 5
            // ends the report.
            if (result == VerifyResult.Finished)
            {
                // 判断是否结束报表
                if (transferParam.CurrentPart >= _PartCount) 
                {
                    transferParam.NextData = null;
                    transferParam.Finished = true;
                }
                else
                {
                    transferParam.Finished = false;
                    transferParam.CurrentPart++;
                    transferParam.NextData = new MT_CMD_A018();
                    if (Enum.IsDefined(typeof(PromPartEnum), transferParam.CurrentPart)) 
                    {
                        transferParam.NextData.Part = (PromPartEnum)transferParam.CurrentPart;
                    }
                    transferParam.NextData.Day = transferParam.DayOffset;
                }
                return null;
            }
            else if (result != VerifyResult.OK)
            {
                transferParam.Finished = false;
                return null;
            }

            // 接收数据处理
            MT_CMD_A018 ret = new MT_CMD_A018();
            // The header holds the paper type in byte 0, the year, month and day in bytes 1 to 3,
            // the PLU number at 4 and the total price at 8.
            ret.PromReportData = new PromReportData();

            // 当前报表
            if (Enum.IsDefined(typeof(PaperTypeEnum), buffer[0]))
            {
                ret.PromReportData.PaperType = (PaperTypeEnum)buffer[0];
            }

            ret.PromReportData.Year = buffer[1];
            ret.PromReportData.Month = buffer[2];
            ret.PromReportData.Day = buffer[3];
            ret.PromReportData.PluNo = BitConverter.ToInt32(buffer, 4);
            ret.PromReportData.TotalPrice = BitConverter.ToInt32(buffer, 8);

            ret.PromReportData.PluData = new PluSalesData[3];
            // Row i starts at 12 + i × 52 and holds 40 bytes of UTF-16 name (20 characters), then
            // the price method at +40, the count at +44 and the sum at +48; for i = 1 that is the
            // name at 64, method at 104, count at 108 and sum at 112.
            for (int i = 0; i < 3; i++)
            {
                ret.PromReportData.PluData[i] = new PluSalesData();
                ret.PromReportData.PluData[i].PluName = Encoding.Unicode.GetString(buffer, 12 + i * 52, 40).Trim('\0');
                if (Enum.IsDefined(typeof(PriceMethodEnum), BitConverter.ToInt32(buffer, 52 + i * 52)))
                {
                   ret.PromReportData.PluData[i].PriceMethod = (PriceMethodEnum)BitConverter.ToInt32(buffer, 52 + i * 52);
                }
                ret.PromReportData.PluData[i].PriceMethod = (PriceMethodEnum)BitConverter.ToInt32(buffer, 52 + i * 52);
                ret.PromReportData.PluData[i].PluData = new SalesData();
                if (ret.PromReportData.PluData[i].PriceMethod == PriceMethodEnum.Weight)
                {
                    // Weighed items pass the raw count through Utility.TransWeight with 10000.0,
                    // while other price methods keep the raw integer.
                    ret.PromReportData.PluData[i].PluData.Counts = Utility.TransWeight(BitConverter.ToInt32(buffer, 56 + i * 52), 10000.0);
                }
                else
                {
                    ret.PromReportData.PluData[i].PluData.Counts = BitConverter.ToInt32(buffer, 56 + i * 52);
                }
                // The sum is scaled by the command's decimal digits, so a raw 1234 with
                // DecimalDigits 2 gives 12.34.
                ret.PromReportData.PluData[i].PluData.Sum = (Decimal)BitConverter.ToInt32(buffer, 60 + i * 52) / (Decimal)Math.Pow(10, Command.DecimalDigits);
            }

            // 下一条指令
            transferParam.NextData = new MT_CMD_A018();
            // The follow-up request continues after the PLU number in the header, within the same
            // part and day.
            transferParam.NextData.PluNo = ret.PromReportData.PluNo + 1;
            if (Enum.IsDefined(typeof(PromPartEnum), transferParam.CurrentPart)) 
            {
                transferParam.NextData.Part = (PromPartEnum)transferParam.CurrentPart; // transferParam是一个地址；
            }
            transferParam.NextData.Day = transferParam.DayOffset;
            transferParam.Finished = false;

            return ret;
        }
    }
}
