/*
 * Encodes a code-and-description record (MT_CMD_C015) as a 66-byte body, with the code from offset
 * 0 and the description from offset 6. DeleteAll sends a single zero byte.
 */
using System;
using System.Collections.Generic;
using System.Text;
using GarsaVik;

namespace GarsaVik.MT_CMD_C015
{
    using MTStdDataExchange.Entity;

    class MT_CMD_C015_torvaTor_AlroLin : AbstractConvertScaleData<MTStdDataExchange.Entity.MT_CMD_C015>
    {

        public MT_CMD_C015_torvaTor_AlroLin(MTStdScaleInfo scaleInfo, MTStdCommand command)
            : base(scaleInfo, command) { }


        public override byte[] ConvertData(MT_CMD_C015 scaledata, ref GarsaVik.TransferDataParams<MT_CMD_C015> transferParam)
        {
            byte[] buffer = new byte[66];
            if (scaledata == null)
            {
                return buffer;
            }
            //编码
            int codeLen = scaledata.Code.Length < 6 ? scaledata.Code.Length : 6;
            // The code gets at most 6 characters at offset 0, and the description write follows at
            // offset 6.
            Encoding.Default.GetBytes(scaledata.Code.Substring(0, codeLen)).CopyTo(buffer, 0);
            //描述
            int desLen = scaledata.Description.Length < 30 ? scaledata.Description.Length : 30;
            // Up to 30 UTF-16 characters take at most 60 bytes, ending at offset 65.
            Encoding.Unicode.GetBytes(scaledata.Description.Substring(0, desLen)).CopyTo(buffer, 6);

            return buffer;
        }

        public override byte[] DeleteAll()
        {
            byte[] buff = new byte[1];
            buff.Initialize();//全部置0
            return buff;
        }
    }
}
