/*
 * Packs one price-promotion entry into a 580-byte record for a promotion printer series, one
 * record per packet. The reply conversion always returns null. Start and end times are packed into
 * a bit field with two-second resolution, and weights and flags follow at fixed offsets.
 */
using System;
using System.Text;

namespace GarsaVik.MT_CMD_C007
{

    #region 欧用BI特价打印机(多条下传打印数)系列-特价促销交易
    /// <summary>
    /// 欧用BI特价打印机(多条下传打印数)系列-特价促销交易
    /// </summary>
    class MT_CMD_C007_torvaTor_BeiJingMideRen : AbstractConvertScaleData<MTStdDataExchange.Entity.MT_CMD_C007>
    {
        /// <summary>
        /// This is the length of the zero-filled delete-all request.
        /// </summary>
        private const int SEND_BUFFER_LEN = 72;

        /// <summary>
        /// 欧用BI特价打印机(多条下传打印数)系列-特价促销交易构造函数
        /// </summary>
        /// <param name="scaleInfo"></param>
        /// <param name="command"></param>
        public MT_CMD_C007_torvaTor_BeiJingMideRen(MTStdDataExchange.Entity.MTStdScaleInfo scaleInfo, MTStdDataExchange.Entity.MTStdCommand command)
            : base(scaleInfo, command) { }

        #region 转化-交易数据
        /// <summary>
        /// 转化-特价促销交易
        /// </summary>
        /// <param name="scaledata"></param>
        /// <param name="transferParam"></param>
        /// <returns></returns>
        public override byte[] ConvertData(MTStdDataExchange.Entity.MT_CMD_C007 scaledata, ref TransferDataParams<MTStdDataExchange.Entity.MT_CMD_C007> transferParam)
        {
            byte[] rels = new byte[580];
            // One record per packet is set before the null check, so it also holds for an empty
            // send.
            transferParam.MaxDataCount = 1;
            if (scaledata == null)
                return rels;

            // TranceNoGroup is written twice, at offsets 0 and 4.
            BitConverter.GetBytes(scaledata.TranceNoGroup).CopyTo(rels, 0);
            BitConverter.GetBytes(scaledata.TranceNoGroup).CopyTo(rels, 4);
            // The trace number text uses the default code page, at most 28 characters from offset
            // 8.
            int len = scaledata.TraceNo.Length < 28 ? scaledata.TraceNo.Length : 28;
            Encoding.Default.GetBytes(scaledata.TraceNo.Substring(0, len)).CopyTo(rels, 8);
            DateTime from = scaledata.GenerateTime;
            DateTime to = scaledata.FinalTime;
            // A reversed range is swapped, so the start is never later than the end.
            if (from.CompareTo(to) > 0)
            {
                DateTime dt = from;
                from = to;
                to = dt;
            }
            // Seconds/2 use bits 0-4, minute 5-10, hour 11-15, day-1 16-20, month-1 21-24, and the
            // two-digit year starts at bit 25. For 13:45:30 the time part is 26624 + 1440 + 15 =
            // 28079, and odd seconds round down.
            long lFrom = ((from.Day - 1) << 16) + ((from.Month - 1) << 21) + (Convert.ToInt32(from.ToString("yy")) << 25) + (from.Hour << 11) + (from.Minute << 5) + (from.Second / 2);
            BitConverter.GetBytes(lFrom).CopyTo(rels, 36);
            long lTo = ((to.Day - 1) << 16) + ((to.Month - 1) << 21) + (Convert.ToInt32(to.ToString("yy")) << 25) + (to.Hour << 11) + (to.Minute << 5) + (to.Second / 2);
            BitConverter.GetBytes(lTo).CopyTo(rels, 40);
            // Weight and sale weight go through Utility.TransWeight with factor 10 and are stored
            // as UInt32 at offsets 44 and 48.
            BitConverter.GetBytes((UInt32)Utility.TransWeight((double)scaledata.Weight, 10)).CopyTo(rels, 44);
            BitConverter.GetBytes((UInt32)Utility.TransWeight((double)scaledata.SaleWeight, 10)).CopyTo(rels, 48);
            // Any non-zero AllowSale is sent as 1.
            BitConverter.GetBytes(scaledata.AllowSale == 0 ? 0 : 1).CopyTo(rels, 52);
            // The batch number is at most 20 characters, and its encoded bytes are also capped at
            // 20, so multi-byte characters cannot run past offset 75.
            len = scaledata.BatchNo.Length < 20 ? scaledata.BatchNo.Length : 20;
            byte[] batchNoBytes = Encoding.Default.GetBytes(scaledata.BatchNo.Substring(0, len));
            Array.Copy(batchNoBytes, 0, rels, 56, Math.Min(batchNoBytes.Length, 20));
            return rels;
        }
        #endregion

        #region 直接转化-交易数据
        /// <summary>
        /// 直接转化-交易数据
        /// </summary>
        /// <param name="scaledata"></param>
        /// <param name="transferParam"></param>
        /// <returns></returns>
        public override MTStdDataExchange.Entity.MT_CMD_C007 ConvertData(byte[] scaledata, int size, ref TransferDataParams<MTStdDataExchange.Entity.MT_CMD_C007> transferParam)
        {
            // Replies are not parsed, so callers always receive null.
            return null;
        }
        #endregion

        #region 删除-特价促销数据
        /// <summary>
        /// 删除-特价促销数据
        /// </summary>
        /// <returns></returns>
        public override byte[] DeleteAll()
        {
            byte[] rels = new byte[SEND_BUFFER_LEN];
            rels.Initialize();
            return rels;
        }
        #endregion
    }
    #endregion
}
