/*
 * Converts store-name records between MT_CMD_A011 objects and a fixed 408-byte payload in both
 * directions, and builds the payloads for deleting a range or all records. Outgoing names have
 * strBr replaced by strEnter before UTF-16 encoding, and incoming names get the reverse
 * replacement. The receive path relies on the base VerifyData. After each record it sets NextData
 * for a following request, and it ends when VerifyData reports the finish marker.
 */
using System;
using System.Collections.Generic;
using System.Text;
using MTStdDataExchange.Entity;

namespace GarsaVik.MT_CMD_A011
{
    using MTStdDataExchange.Entity;

    class MT_CMD_A011_bPro : AbstractConvertScaleData<MT_CMD_A011>
    {
        private string strEnter = Encoding.Default.GetString(new byte[] { 0x0A });

        private string strBr = Encoding.Default.GetString(new byte[] { 0x3C, 0x62, 0x72, 0x3E });

        public MT_CMD_A011_bPro(MTStdScaleInfo scaleInfo, MTStdCommand command) : base(scaleInfo, command) { }

        public override byte[] ConvertData(MT_CMD_A011 scaledata, ref TransferDataParams<MT_CMD_A011> transferParam)
        {
            // Layout: the low byte of StoreNo at 0, the font at 4, the alignment at 5, and up to
            // 400 bytes of UTF-16 name from offset 8. All other bytes stay zero, and a null record
            // yields all zeros.
            byte[] data = new byte[408];

            if (scaledata == null)
            {
                return data;
            }

            data[0] = System.BitConverter.GetBytes(scaledata.StoreNo)[0];
            data[4] = System.BitConverter.GetBytes(scaledata.StoreFont)[0];
            data[5] = System.BitConverter.GetBytes(scaledata.StoreAlign)[0];

            byte[] bstrStoreName = Encoding.Unicode.GetBytes(scaledata.StoreName.Replace(strBr, strEnter));

            // Caps the name at 400 bytes (200 UTF-16 chars), so longer names are cut at that
            // point.
            int nlenmin = 400;
            if (bstrStoreName.Length < 400)
                nlenmin = bstrStoreName.Length;
            for (int i = 0; i < nlenmin; i++)
            {
                data[8 + i] = bstrStoreName[i];
            }

            return data;
        }

        public override MT_CMD_A011 ConvertData(byte[] scaledata, int size, ref TransferDataParams<MT_CMD_A011> transferParam)
        {
            // Both values must be set before VerifyData, which reads them for the finish check and
            // the minimum payload length.
            transferParam.FinishChar = (short)ResponseEnum.NF;
            transferParam.DataLength = 408;
            byte[] data;
            VerifyResult verifyResult = base.VerifyData(scaledata, size, out data, ref transferParam);
            if (verifyResult == VerifyResult.Finished)
            {
                transferParam.NextData = null;
                transferParam.Finished = true;
                return null;
            }
            if (verifyResult != VerifyResult.OK)
            {
                transferParam.Finished = false;
                return null;
            }

            MT_CMD_A011 mt_cmd_A011 = new MT_CMD_A011();
            // StoreNo is set to 1 here rather than read from data[0], so NextData always requests
            // StoreNo 2.
            mt_cmd_A011.StoreNo = 1;
            mt_cmd_A011.StoreFont = data[4];
            mt_cmd_A011.StoreAlign = data[5];

            // Decodes everything after offset 8 and trims NUL padding from both ends.
            mt_cmd_A011.StoreName = Encoding.Unicode.GetString(data, 8, data.Length - 8).Trim('\0').Replace(strEnter, strBr);
            transferParam.NextData = new MT_CMD_A011();
            transferParam.NextData.StoreNo = mt_cmd_A011.StoreNo + 1;
            transferParam.Finished = false;

            return mt_cmd_A011;
        }

        public override byte[] Delete(MT_CMD_A011 scaledata, int from, int to)
        {
            // The delete payload holds StoreNo, from and to at offsets 0, 4 and 8.
            byte[] data = new byte[12];
            System.BitConverter.GetBytes(scaledata.StoreNo).CopyTo(data, 0);
            System.BitConverter.GetBytes(from).CopyTo(data, 4);
            System.BitConverter.GetBytes(to).CopyTo(data, 8);
            return data;
        }

        public override byte[] DeleteAll()
        {
            byte[] data = new byte[408];
            data.Initialize();
            return data;
        }

    }
}
