/*
 * Packs a price-change record into a 44-byte buffer. It holds the change number, PLU number,
 * scaled price, the change time down to the hour, and a 2-byte status at 16. Bytes 18 to 43 stay
 * zero, and a null record returns all zeros.
 */
using System;
using MTStdDataExchange.Entity;

namespace GarsaVik.MT_CMD_A047
{
    using MTStdDataExchange.Entity;

    /// <summary>
    /// Summary description for MT_CMD_A047_I15.
    /// </summary>
    internal class MT_CMD_A047_I15 : AbstractConvertScaleData<MT_CMD_A047>
    {
        public MT_CMD_A047_I15(MTStdScaleInfo scaleInfo, MTStdCommand command):base(scaleInfo, command)
        {
        }

        public override byte[] ConvertData(MT_CMD_A047 scaledata, ref TransferDataParams<MT_CMD_A047> transferParam)
        {
            byte[] buffer = new byte[44];
            if (scaledata == null) return buffer;

            System.BitConverter.GetBytes(scaledata.ChangePriceNr).CopyTo(buffer, 0);
            System.BitConverter.GetBytes(scaledata.PluNo).CopyTo(buffer, 4);

            // For example, 5.5 with DecimalDigits 2 is stored as 550; the int cast drops any
            // further fraction.
            int val = (int)(scaledata.Price * (decimal)Math.Pow(10, Command.DecimalDigits));
            System.BitConverter.GetBytes(val).CopyTo(buffer, 8);

            // The year is reduced to two digits, and minutes and seconds are not sent.
            buffer[12] = (byte)(scaledata.ChangeTime.Year % 100);
            buffer[13] = (byte)(scaledata.ChangeTime.Month);
            buffer[14] = (byte)(scaledata.ChangeTime.Day);
            buffer[15] = (byte)(scaledata.ChangeTime.Hour);

            System.BitConverter.GetBytes((Int16)(scaledata.Status)).CopyTo(buffer, 16);

            return buffer;
        }
    }
}
