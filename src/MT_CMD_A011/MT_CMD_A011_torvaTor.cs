/*
 * Converts the MT_CMD_A011 store name to and from a 144-byte block: the first 4 bytes hold the
 * store number and the rest a UTF-16 name. The read side goes through VerifyData first. It then
 * returns the name with NUL padding removed and every strEnter replaced by strBr, and puts the
 * next store number in NextData.
 */
using System;
using System.Collections.Generic;
using System.Text;

using MTStdDataExchange.Entity;

namespace GarsaVik.MT_CMD_A011
{
    using MTStdDataExchange.Entity;

    internal class MT_CMD_A011_torvaTor : AbstractConvertScaleData<MT_CMD_A011>
    {
        /// <summary>
        /// Both strings are built from fixed byte sequences in the default code page, and only the
        /// reading side uses them.
        /// </summary>
        string strEnter = System.Text.Encoding.Default.GetString(new byte[1] { 0x0a });
        string strBr = System.Text.Encoding.Default.GetString(new byte[4] { 0x3c, 0x62, 0x72, 0x3e });

        public MT_CMD_A011_torvaTor(MTStdScaleInfo scaleInfo, MTStdCommand command)
            : base(scaleInfo, command)
        {
        }

        public override byte[] ConvertData(MT_CMD_A011 scaledata, ref TransferDataParams<MT_CMD_A011> transferParam)
        {
            byte[] send = new byte[144];

            if (scaledata == null)
            {
                return send;
            }

            // The store number is always written as 1. The name is cut to 70 characters, which as
            // UTF-16 is 140 bytes and exactly fills offsets 4-143.
            BitConverter.GetBytes(1).CopyTo(send, 0);
            int size = scaledata.StoreName.Length < 70 ? scaledata.StoreName.Length : 70;
            System.Text.Encoding.Unicode.GetBytes(scaledata.StoreName.Substring(0, size)).CopyTo(send, 4);

            return send;
        }

        public override MT_CMD_A011 ConvertData(byte[] scaledata, int size, ref TransferDataParams<MT_CMD_A011> transferParam)
        {
            #region 数据验证
            transferParam.FinishChar = (short)ResponseEnum.NF;
            transferParam.DataLength = 144;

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

            // The store number is set to 1 whatever bytes 0-3 hold, and the name is decoded from
            // all 140 bytes after them.
            MT_CMD_A011 storedata = new MT_CMD_A011();

            //店铺号:C001设定的店铺号，目前只支持1个店铺 
            storedata.StoreNo = 1;

            //店铺名:unicode编码
            storedata.StoreName = System.Text.Encoding.Unicode.GetString(body, 4, body.Length - 4).Trim('\x00').Replace(strEnter, strBr);

            // Since StoreNo is always 1, NextData always carries store number 2.
            transferParam.NextData = new MT_CMD_A011();
            transferParam.NextData.StoreNo = storedata.StoreNo + 1;
            transferParam.Finished = false;

            return storedata;
        }
    }
}
