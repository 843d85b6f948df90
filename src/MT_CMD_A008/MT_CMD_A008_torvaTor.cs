/*
 * Encodes a special-price record for one PLU into 16 bytes: PluNo at 0–3, the value 1 at byte 4,
 * and the price scaled by 10 to the power Command.DecimalDigits at 8–11. The other bytes stay
 * zero, and a null entity gives 16 zero bytes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using MTStdDataExchange.Entity;

namespace GarsaVik.MT_CMD_A008
{
    class MT_CMD_A008_torvaTor :AbstractConvertScaleData<MTStdDataExchange.Entity.MT_CMD_A008>
    {
        public MT_CMD_A008_torvaTor(MTStdScaleInfo scaleInfo, MTStdCommand command)
            : base(scaleInfo, command)
        { 
        }

        public override Byte[] ConvertData(MTStdDataExchange.Entity.MT_CMD_A008 scaledata, ref TransferDataParams<MTStdDataExchange.Entity.MT_CMD_A008> transferParam)
        {
            Byte[] buffer = new Byte[16];

            if (scaledata == null)
            {
                return buffer;
            }

            System.BitConverter.GetBytes(scaledata.PluNo).CopyTo(buffer, 0);
            buffer[4] = 1;//专卖价
            System.BitConverter.GetBytes((int)(scaledata.SpecialPrice * (int)System.Math.Pow(10, Command.DecimalDigits))).CopyTo(buffer, 8);

            return buffer;
        }

        public override Byte[] DeleteAll()
        {
            // A delete-all request is 12 zero bytes.
            Byte[] buffer = new Byte[12];
            buffer.Initialize();//将所有值置为零,删除全部
            return buffer;
        }
    }
}
