/*
 * Builds the six-byte clock packet for one scale series, using either the PC's current local time
 * or a supplied time.
 */
using System;

namespace GarsaVik.MT_CMD_A013
{
    #region 硕丰B-PRO系列-时间数据(不支持SetToScale)
    /// <summary>
    /// 硕丰B-PRO系列-时间数据(不支持SetToScale)
    /// </summary>
    class MT_CMD_A013_bPro : AbstractConvertScaleData<MTStdDataExchange.Entity.MT_CMD_A013>
    {
        /// <summary>
        /// 硕丰B-PRO系列-时间数据构造函数
        /// </summary>
        /// <param name="scaleInfo"></param>
        /// <param name="command"></param>
        public MT_CMD_A013_bPro(MTStdDataExchange.Entity.MTStdScaleInfo scaleInfo, MTStdDataExchange.Entity.MTStdCommand command)
            : base(scaleInfo, command) { }

        /// <summary>
        /// 转化-时间数据
        /// </summary>
        /// <param name="scaledata"></param>
        /// <param name="transferParam"></param>
        /// <returns></returns>
        public override byte[] ConvertData(MTStdDataExchange.Entity.MT_CMD_A013 scaledata, ref TransferDataParams<MTStdDataExchange.Entity.MT_CMD_A013> transferParam)
        {
            // A null entity gives six zero bytes.
            byte[] rels = new byte[6];
            if (scaledata == null)
                return rels;

            DateTime dt;
            // When AdjustTime is true, the PC's local clock at the moment of conversion is used;
            // otherwise CurrentTime is sent.
            if (scaledata.AdjustTime == true)
                dt = DateTime.Now;
            else
                dt = scaledata.CurrentTime;

            // The year goes as its last two digits (0-99), then month, day, hour, minute and
            // second, one byte each in that order.
            rels[0] = Convert.ToByte(dt.ToString("yy"));
            rels[1] = (byte)dt.Month;
            rels[2] = (byte)dt.Day;
            rels[3] = (byte)dt.Hour;
            rels[4] = (byte)dt.Minute;
            rels[5] = (byte)dt.Second;
            return rels;
        }
    }
    #endregion
}
