/*
 * Converts one published trace message to a 48-byte record for one scale series, and builds
 * 12-byte delete requests. Each packet on the send side carries a single record.
 */
using System;
using System.Text;

namespace GarsaVik.MT_CMD_A039
{
    #region 硕丰B-PRO系列-发布信息(优选)
    /// <summary>
    /// 硕丰B-PRO系列-发布信息(优选)
    /// </summary>
    class MT_CMD_A039_bPro : AbstractConvertScaleData<MTStdDataExchange.Entity.MT_CMD_A039>
    {
        /// <summary>
        /// 硕丰B-PRO系列-发布信息构造函数
        /// </summary>
        /// <param name="scaleInfo"></param>
        /// <param name="command"></param>
        public MT_CMD_A039_bPro(MTStdDataExchange.Entity.MTStdScaleInfo scaleInfo, MTStdDataExchange.Entity.MTStdCommand command)
            : base(scaleInfo, command) { }

        #region 转化-发布信息
        /// <summary>
        /// 转化-发布信息
        /// </summary>
        /// <param name="scaledata"></param>
        /// <param name="transferParam"></param>
        /// <returns></returns>
        public override byte[] ConvertData(MTStdDataExchange.Entity.MT_CMD_A039 scaledata, ref TransferDataParams<MTStdDataExchange.Entity.MT_CMD_A039> transferParam)
        {
            // The record is a 4-byte trace number plus a 40-byte text field. MaxDataCount is set
            // before the null check, so the limit holds even when zeros are sent.
            byte[] rels = new byte[48];
            transferParam.MaxDataCount = 1;		//硕丰B-PRO，一包数据最多写1条记录
            if (scaledata == null)
                return rels;

            BitConverter.GetBytes(scaledata.TraceNo).CopyTo(rels, 0);
            // The text is UTF-16, so 20 characters fill exactly 40 bytes at offsets 4-43. Longer
            // text is cut, shorter text leaves zero padding, and the last four bytes stay zero.
            int len = scaledata.TraceText.Length < 20 ? scaledata.TraceText.Length : 20;
            Encoding.Unicode.GetBytes(scaledata.TraceText.Substring(0, len)).CopyTo(rels, 4);
            return rels;
        }
        #endregion

        #region 删除-发布信息
        /// <summary>
        /// 删除-发布信息
        /// </summary>
        /// <param name="scaledata"></param>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <returns></returns>
        public override byte[] Delete(MTStdDataExchange.Entity.MT_CMD_A039 scaledata, int from, int to)
        {
            // The delete request is the trace number, then from and to as Int32 at offsets 4 and
            // 8.
            byte[] rels = new byte[12];
            BitConverter.GetBytes(scaledata.TraceNo).CopyTo(rels, 0);
            BitConverter.GetBytes(from).CopyTo(rels, 4);
            BitConverter.GetBytes(to).CopyTo(rels, 8);
            return rels;
        }
        #endregion

        #region 删除-发布信息
        /// <summary>
        /// 删除-发布信息
        /// </summary>
        /// <returns></returns>
        public override byte[] DeleteAll()
        {
            // Delete-all is twelve zero bytes, since a new array is already zeroed.
            byte[] rels = new byte[12];
            rels.Initialize();
            return rels;
        }
        #endregion
    }
    #endregion
}
