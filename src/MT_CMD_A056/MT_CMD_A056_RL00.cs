/*
 * Turns a label-format file on disk into a 712-byte record for one scale series: one byte for the
 * label number, then 711 bytes from the file. A missing file, or a file of any size other than 752
 * bytes, yields an all-zero record. Deletes use a 12-byte layout of label number, from and to.
 */
using System;
using System.IO;

namespace GarsaVik.MT_CMD_A056
{
    #region 幂康RL系列-标签格式(宽条)数据
    /// <summary>
    /// 幂康RL系列-标签格式(宽条)数据
    /// </summary>
    class MT_CMD_A056_RL00 : AbstractConvertScaleData<MTStdDataExchange.Entity.MT_CMD_A056>
    {
        /// <summary>
        /// 幂康RL系列-标签格式(宽条)数据构造函数
        /// </summary>
        /// <param name="scaleInfo"></param>
        /// <param name="command"></param>
        public MT_CMD_A056_RL00(MTStdDataExchange.Entity.MTStdScaleInfo scaleInfo, MTStdDataExchange.Entity.MTStdCommand command)
            : base(scaleInfo, command) { }

        #region 转化-标签格式(宽条)数据
        /// <summary>
        /// 转化-标签格式(宽条)数据
        /// </summary>
        /// <param name="scaledata"></param>
        /// <param name="transferParam"></param>
        /// <returns></returns>
        public override byte[] ConvertData(MTStdDataExchange.Entity.MT_CMD_A056 scaledata, ref TransferDataParams<MTStdDataExchange.Entity.MT_CMD_A056> transferParam)
        {
            byte[] rels = new byte[712];
            if (scaledata == null)
                return rels;

            // A path that does not exist returns the zero record instead of throwing.
            if (!File.Exists(scaledata.LabelFilePath))
                return rels;

            byte[] data = File.ReadAllBytes(scaledata.LabelFilePath);
            if (data.Length != 752)		//部分幂康电子秤在制作标签格式时，声明的文件大小未4K，即A0-A00000表示4096字节，但是实际生成的文件大小为752字节，所以此处需要用文件实际大小判断
            {
                return rels;
            }

            rels[0] = scaledata.LabelNo;        // 格式号
            // The file's first 41 bytes are skipped and the rest is copied. Since 41 + 711 = 752,
            // the copy ends exactly at the file's last byte.
            for (int i = 0; i < 711; i++)
            {
                rels[1 + i] = data[41 + i];
            }
            return rels;
        }
        #endregion

        #region 删除-标签指定行数数据
        /// <summary>
        /// 删除-标签指定行数数据
        /// </summary>
        /// <param name="scaledata"></param>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <returns></returns>
        public override byte[] Delete(MTStdDataExchange.Entity.MT_CMD_A056 scaledata, int from, int to)
        {
            byte[] rels = new byte[12];
            // The label number is written as a 16-bit value in bytes 0-1, and bytes 2-3 stay zero.
            // From and to follow as Int32 at offsets 4 and 8.
            BitConverter.GetBytes((short)scaledata.LabelNo).CopyTo(rels, 0);
            BitConverter.GetBytes(from).CopyTo(rels, 4);
            BitConverter.GetBytes(to).CopyTo(rels, 8);
            return rels;
        }
        #endregion

        #region 删除-标签文件内容数据
        /// <summary>
        /// 删除-标签文件内容数据
        /// </summary>
        /// <returns></returns>
        public override byte[] DeleteAll()
        {
            // Delete-all sends 12 zero bytes.
            byte[] rels = new byte[12];
            rels.Initialize();
            return rels;
        }
        #endregion
    }
    #endregion
}
