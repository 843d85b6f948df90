/*
 * Converts a scale's status record (ids, memory figures, label counts, date, version and error
 * text) between MT_CMD_A035 and a fixed 272-byte payload. Both directions use the same offset
 * table, so a field moved in one method has to be moved in the other. Text fields are capped by
 * character count and encoded as UTF-16, except Accuracy, which uses the system default encoding.
 * Text also has strBr and strEnter swapped on the way out and back. Receiving is a single-frame
 * exchange: a verified frame yields one record and ends the transfer.
 */
using System.Collections.Generic;
using System.Text;
using MTStdDataExchange.Entity;

namespace GarsaVik.MT_CMD_A035
{
    using MTStdDataExchange.Entity;

    class MT_CMD_A035_bPro : AbstractConvertScaleData<MT_CMD_A035>
    {
        private string strEnter = Encoding.Default.GetString(new byte[] { 0x0A });

        private string strBr = Encoding.Default.GetString(new byte[] { 0x3C, 0x62, 0x72, 0x3E });

        public MT_CMD_A035_bPro(MTStdScaleInfo scaleInfo, MTStdCommand command) : base(scaleInfo, command) { }

        public override byte[] ConvertData(MT_CMD_A035 scaledata, ref TransferDataParams<MT_CMD_A035> transferParam)
        {
            // Layout by offset: 0 ScaleId, 4 ScaleDetail (40 bytes), 44 DepId, 48 Accuracy (30
            // bytes), 80 to 92 four 4-byte counts, 96 to 98 the year, month and day low bytes, 100
            // to 108 three more 4-byte values, 112 AppVer (60 bytes), and 172 ErrorLog (100
            // bytes), ending at 272. A null record gives all zeros.
            byte[] data = new byte[272];

            if (scaledata == null)
            {
                return data;
            }

            System.BitConverter.GetBytes(scaledata.ScaleId).CopyTo(data, 0);

            // Up to 20 chars, i.e. 40 UTF-16 bytes, which fit offsets 4 to 43 before DepId at 44.
            int len = scaledata.ScaleDetail.Length < 20 ? scaledata.ScaleDetail.Length : 20;
            Encoding.Unicode.GetBytes(scaledata.ScaleDetail.Substring(0, len)).CopyTo(data, 4);

            System.BitConverter.GetBytes(scaledata.DepId).CopyTo(data, 44);

            len = scaledata.Accuracy.Length < 30 ? scaledata.Accuracy.Length : 30;
            Encoding.Default.GetBytes(scaledata.Accuracy.Substring(0, len)).CopyTo(data, 48);

            System.BitConverter.GetBytes(scaledata.UnusedMem).CopyTo(data, 80);

            System.BitConverter.GetBytes(scaledata.PhysicalMem).CopyTo(data, 84);

            System.BitConverter.GetBytes(scaledata.PluQty).CopyTo(data, 88);

            System.BitConverter.GetBytes(scaledata.LabelPrintQtyBak).CopyTo(data, 92);

            // Only the low byte of each date part is stored; e.g. a Year of 300 would be written
            // as 44.
            data[96] = System.BitConverter.GetBytes(scaledata.Year)[0];
            data[97] = System.BitConverter.GetBytes(scaledata.Month)[0];
            data[98] = System.BitConverter.GetBytes(scaledata.Day)[0];

            System.BitConverter.GetBytes(scaledata.LabelPrintQtyTady).CopyTo(data, 100);

            System.BitConverter.GetBytes(scaledata.LabelFormat).CopyTo(data, 104);

            System.BitConverter.GetBytes(scaledata.Roundtype).CopyTo(data, 108);

            // 30 AppVer chars become 60 bytes at 112 to 171, and 50 ErrorLog chars fill 172 to
            // 271, the last byte of the payload.
            len = scaledata.AppVer.Length < 30 ? scaledata.AppVer.Length : 30;
            Encoding.Unicode.GetBytes(scaledata.AppVer.Substring(0, len)).CopyTo(data, 112);

            len = scaledata.ErrorLog.Length < 50 ? scaledata.ErrorLog.Length : 50;
            Encoding.Unicode.GetBytes(scaledata.ErrorLog.Substring(0, len)).CopyTo(data, 172);

            return data;
        }

        public override MT_CMD_A035 ConvertData(byte[] scaledata, int size, ref TransferDataParams<MT_CMD_A035> transferParam)
        {
            // Set before VerifyData, which uses them for the finish check and to reject payloads
            // shorter than 272 bytes.
            transferParam.FinishChar = (short)ResponseEnum.NF;
            transferParam.DataLength = 272;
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

            MT_CMD_A035 mt_cmd_A035 = new MT_CMD_A035();
            mt_cmd_A035.ScaleId = System.BitConverter.ToInt32(data, 0);
            // Each text field is read over its full slot, and NUL padding is trimmed.
            mt_cmd_A035.ScaleDetail = Encoding.Unicode.GetString(data, 4, 40).Trim('\0').Replace(strEnter, strBr);
            mt_cmd_A035.DepId = System.BitConverter.ToInt32(data, 44);
            mt_cmd_A035.Accuracy = Encoding.Default.GetString(data, 48, 30).Trim('\0').Replace(strEnter, strBr);
            mt_cmd_A035.UnusedMem = System.BitConverter.ToInt32(data, 80);
            mt_cmd_A035.PhysicalMem = System.BitConverter.ToInt32(data, 84);
            mt_cmd_A035.PluQty = System.BitConverter.ToInt32(data, 88);
            mt_cmd_A035.LabelPrintQtyBak = System.BitConverter.ToInt32(data, 92);
            mt_cmd_A035.Year = data[96];
            mt_cmd_A035.Month = data[97];
            mt_cmd_A035.Day = data[98];
            mt_cmd_A035.LabelPrintQtyTady = System.BitConverter.ToInt32(data, 100);
            mt_cmd_A035.LabelFormat = System.BitConverter.ToInt32(data, 104);
            mt_cmd_A035.Roundtype = System.BitConverter.ToInt32(data, 108);
            mt_cmd_A035.AppVer = Encoding.Unicode.GetString(data, 112, 60).Trim('\0').Replace(strEnter, strBr);
            mt_cmd_A035.ErrorLog = Encoding.Unicode.GetString(data, 172, 100).Trim('\0').Replace(strEnter, strBr);

            // A request returns only one record, so the transfer finishes right after it.
            transferParam.NextData = null;
            transferParam.Finished = true;
            return mt_cmd_A035;
        }
    }
}
