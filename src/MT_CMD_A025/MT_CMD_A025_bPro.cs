/*
 * Handles the weekly summary report for one scale series. The send side is a one-byte request
 * carrying the Week value, and the receive side unpacks one reply into a header and seven entries.
 * The reply is checked through VerifyData, with the NF response as finish marker and 928 as the
 * expected length, and a single reply finishes the transfer.
 */
using System;

namespace GarsaVik.MT_CMD_A025
{
    #region 硕丰B-PRO系列-汇总报表打印
    /// <summary>
    /// 硕丰B-PRO系列-汇总报表打印
    /// </summary>
    class MT_CMD_A025_bPro : AbstractConvertScaleData<MTStdDataExchange.Entity.MT_CMD_A025>
    {
        /// <summary>
        /// 硕丰B-PRO系列-汇总报表打印构造函数
        /// </summary>
        /// <param name="scaleInfo"></param>
        /// <param name="command"></param>
        public MT_CMD_A025_bPro(MTStdDataExchange.Entity.MTStdScaleInfo scaleInfo, MTStdDataExchange.Entity.MTStdCommand command)
            : base(scaleInfo, command) { }

        #region 转化-汇总报表打印
        /// <summary>
        /// 转化-汇总报表打印
        /// </summary>
        /// <param name="scaledata"></param>
        /// <param name="transferParam"></param>
        /// <returns></returns>
        public override byte[] ConvertData(MTStdDataExchange.Entity.MT_CMD_A025 scaledata, ref TransferDataParams<MTStdDataExchange.Entity.MT_CMD_A025> transferParam)
        {
            byte[] rels = new byte[1];
            if (scaledata == null)
                return rels;

            // Only the lowest byte of Week is sent.
            rels[0] = BitConverter.GetBytes(scaledata.Week)[0];
            return rels;
        }
        #endregion

        #region 直接转化-日报表数据
        /// <summary>
        /// 直接转化-日报表数据
        /// </summary>
        /// <param name="scaledata"></param>
        /// <param name="transferParam"></param>
        /// <returns></returns>
        public override MTStdDataExchange.Entity.MT_CMD_A025 ConvertData(byte[] scaledata, int size, ref TransferDataParams<MTStdDataExchange.Entity.MT_CMD_A025> transferParam)
        {
            transferParam.FinishChar = (short)ResponseEnum.NF;
            transferParam.DataLength = 928;
            byte[] recvData;
            VerifyResult res = VerifyData(scaledata, size, out recvData, ref transferParam);
            // Finished clears NextData and ends the transfer. Any other non-OK result returns null
            // and leaves the transfer unfinished.
            if (res == VerifyResult.Finished)
            {
                transferParam.NextData = null;
                transferParam.Finished = true;
                return null;
            }
            if (res != VerifyResult.OK)
            {
                transferParam.Finished = false;
                return null;
            }

            MTStdDataExchange.Entity.MT_CMD_A025 rels = new MTStdDataExchange.Entity.MT_CMD_A025();
            rels.ReportData = new MTStdDataExchange.Entity.WeekReportData();
            // The header is the paper type at byte 0, then year, month and day, one byte each at
            // offsets 1-3.
            if (Enum.IsDefined(typeof(MTStdDataExchange.Entity.PaperTypeEnum), recvData[0]))
                rels.ReportData.PaperType = (MTStdDataExchange.Entity.PaperTypeEnum)recvData[0];
            rels.ReportData.Year = recvData[1];
            rels.ReportData.Month = recvData[2];
            rels.ReportData.Day = recvData[3];
            rels.ReportData.WeekData = new MTStdDataExchange.Entity.ReportItem[7];
            // Seven entries of 28 bytes start at offset 4. Each holds a 20-byte UTF-16 name (up to
            // 10 characters), this period's value as Int32, then last period's value. Entry 2, for
            // example, spans 60-87, with its values at 80 and 84.
            for (int i = 0; i < 7; i++)
            {
                rels.ReportData.WeekData[i] = new MTStdDataExchange.Entity.ReportItem();
                rels.ReportData.WeekData[i].Name = System.Text.Encoding.Unicode.GetString(recvData, 4 + i * 28, 20).Trim('\0');
                // Values are scaled integers divided by 10^DecimalDigits, so 5000 with 2 digits is
                // 50.00.
                rels.ReportData.WeekData[i].ThisValues = (decimal)BitConverter.ToInt32(recvData, 24 + i * 28) / (decimal)Math.Pow(10, Command.DecimalDigits);
                rels.ReportData.WeekData[i].LastValues = (decimal)BitConverter.ToInt32(recvData, 28 + i * 28) / (decimal)Math.Pow(10, Command.DecimalDigits);
            }

            // The whole report arrives in one reply, so no next request is prepared.
            transferParam.NextData = null;
            transferParam.Finished = true;
            return rels;
        }
        #endregion
    }
    #endregion
}
