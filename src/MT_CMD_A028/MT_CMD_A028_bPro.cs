/*
 * Encodes A028 trace records. ConvertData writes TraceNo at offset 0 and up to 40 characters of
 * TraceText as UTF-16 from offset 4 into an 84-byte record. Delete and DeleteAll build 12-byte
 * requests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using MTStdDataExchange.Entity;

namespace GarsaVik.MT_CMD_A028
{
    using MTStdDataExchange.Entity;

    class MT_CMD_A028_bPro : AbstractConvertScaleData<MT_CMD_A028>
    {
        public MT_CMD_A028_bPro(MTStdScaleInfo scaleInfo, MTStdCommand command) : base(scaleInfo, command) { }

        public override byte[] ConvertData(MT_CMD_A028 scaledata, ref TransferDataParams<MT_CMD_A028> transferParam)
        {
            byte[] data = new byte[84];

            // MaxDataCount is set to 1 before the null check, so it applies even when an empty
            // record is returned.
            transferParam.MaxDataCount = 1;
            if (scaledata == null)
            {
                return data;
            }

            System.BitConverter.GetBytes(scaledata.TraceNo).CopyTo(data, 0);

            // At two bytes per character, 40 characters fill offsets 4 to 83 exactly.
            int len = scaledata.TraceText.Length < 40 ? scaledata.TraceText.Length : 40;
            System.Text.Encoding.Unicode.GetBytes(scaledata.TraceText.Substring(0, len)).CopyTo(data, 4);

            return data;
        }

        public override byte[] Delete(MT_CMD_A028 scaledata, int from, int to)
        {
            byte[] data = new byte[12];

            System.BitConverter.GetBytes(scaledata.TraceNo).CopyTo(data, 0);
            System.BitConverter.GetBytes(from).CopyTo(data, 4);
            System.BitConverter.GetBytes(to).CopyTo(data, 8);

            return data;
        }

        public override byte[] DeleteAll()
        {
            byte[] data = new byte[12];

            // A new byte array is already zero-filled, so DeleteAll sends twelve zero bytes.
            data.Initialize();

            return data;
        }


    }
}
