/*
 * Builds a 4-byte outgoing block with WeightControl's bytes written from offset 0; a null record
 * yields four zero bytes.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace GarsaVik.MT_CMD_C011
{
    using MTStdDataExchange.Entity;

    class MT_CMD_C011_torvaTor : AbstractConvertScaleData<MT_CMD_C011>
    {
        public MT_CMD_C011_torvaTor(MTStdScaleInfo scaleInfo, MTStdCommand command)
            : base(scaleInfo, command)
        {

        }

        #region IConvertScaleInfo 成员

        public override byte[] ConvertData(MT_CMD_C011 scaledata, ref TransferDataParams<MT_CMD_C011> transferParam)
        {
            byte[] buffer = new byte[2 * 2];
            // Set before the null check, so MaxDataCount is 8 even when the empty buffer is
            // returned.
            transferParam.MaxDataCount = 8;
            if (scaledata == null ) return buffer;

            BitConverter.GetBytes(scaledata.WeightControl).CopyTo(buffer, 0);

            return buffer;

        }

        #endregion
    }
}
