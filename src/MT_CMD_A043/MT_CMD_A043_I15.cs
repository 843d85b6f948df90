/*
 * Encodes a PLU price change into a 14-byte block, with the PLU number at offset 0 and the price
 * as a scaled integer at offset 6.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace GarsaVik.MT_CMD_A043
{
    using MTStdDataExchange.Entity;

    internal class MT_CMD_A043_I15 : AbstractConvertScaleData<MT_CMD_A043>
    {
        public MT_CMD_A043_I15(MTStdScaleInfo scaleInfo, MTStdCommand command)
            : base(scaleInfo, command)
        { }

        public override byte[] ConvertData(MT_CMD_A043 scaledata, ref TransferDataParams<MT_CMD_A043> transferParam)
        {
            byte[] barr = new byte[14];
            if (scaledata == null)
            {
                return barr;
            }

            BitConverter.GetBytes(scaledata.PluNo).CopyTo(barr, 0);
            // The price is scaled by 10 to the power of the command's decimal digits and truncated
            // to an int. For example, 12.345 with 2 digits gives 1234.5, which is stored as 1234.
            BitConverter.GetBytes((int)(scaledata.Price * (int)Math.Pow(10, Command.DecimalDigits))).CopyTo(barr, 6);
            return barr;
        }
    }
}
