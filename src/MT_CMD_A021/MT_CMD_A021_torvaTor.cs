/*
 * Packs the A021 request as two bytes, with ScaleNo cast to Int16 and written by BitConverter at
 * offset 0. A null request gives two zero bytes instead of null.
 */
using System;
using System.Collections.Generic;
using System.Text;

using MTStdDataExchange.Entity;

namespace GarsaVik.MT_CMD_A021
{
    using MTStdDataExchange.Entity;

    class MT_CMD_A021_torvaTor : AbstractConvertScaleData<MT_CMD_A021>
    {
        public MT_CMD_A021_torvaTor(MTStdScaleInfo scaleInfo, MTStdCommand command) : base(scaleInfo, command) { }


        public override byte[] ConvertData(MT_CMD_A021 scaledata, ref TransferDataParams<MT_CMD_A021> transferParam)
        {
            byte[] data = new byte[2];

            if (scaledata == null)
            {
                return data;
            }

            BitConverter.GetBytes((Int16)scaledata.ScaleNo).CopyTo(data, 0);

            return data;
        }

    }
}
