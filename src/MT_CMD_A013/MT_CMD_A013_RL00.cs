/*
 * Builds the 6-byte time-set command for this scale type with the same fields as the I15 variant
 * but in the order two-digit year, month, day, hour, minute, second; AdjustTime chooses the local
 * clock over the supplied CurrentTime.
 */
using System;
using MTStdDataExchange.Entity;
using MTStdDataExchange.Common;

namespace GarsaVik.MT_CMD_A013
{
    using MTStdDataExchange.Entity;

    /// <summary>
    /// RL00对时
    /// </summary>
    class MT_CMD_A013_RL00 : AbstractConvertScaleData<MT_CMD_A013>
    {
        public MT_CMD_A013_RL00(MTStdScaleInfo scaleInfo, MTStdCommand command)
            : base(scaleInfo, command)
        {
        }

        /// <summary>
        /// 转换成电子秤指令数据
        /// </summary>
        /// <param name="scaledata"></param>
        /// <returns></returns>
        public override byte[] ConvertData(MT_CMD_A013 scaledata, ref TransferDataParams<MT_CMD_A013> transferParam)
        {
            // A null record sends six zero bytes instead of a time.
            byte[] buffer = new byte[6];
            if (scaledata == null)
            {
                return buffer;
            }

            // 自动校时
            DateTime curr;
            if (scaledata.AdjustTime)
            {
                curr = DateTime.Now;
            }
            else
            {
                curr = scaledata.CurrentTime;
            }

            // The year comes first for this scale type, and the "yy" format keeps it between 0 and
            // 99 so the byte conversion cannot overflow.
            buffer[0] = Convert.ToByte((curr.ToString("yy")));
            buffer[1] = (Byte)curr.Month;
            buffer[2] = (Byte)curr.Day;

            buffer[3] = (Byte)curr.Hour;
            buffer[4] = (Byte)curr.Minute;
            buffer[5] = (Byte)curr.Second;

            return buffer;
        }
    }
}
