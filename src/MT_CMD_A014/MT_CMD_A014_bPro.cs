/*
 * Converts MT_CMD_A014 barcode format definitions to and from a 43-byte record and builds 12-byte
 * delete requests. Barcodeno takes bytes 0-3, Barcodetype byte 4 and the format text bytes 5-34.
 * Parity, Itemno, Total, Weight, Count and Price follow as single bytes 35-40, and bytes 41-42
 * stay zero. Reading runs VerifyData first, then puts the following barcode number in NextData, or
 * clears NextData when VerifyData reports Finished.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using MTStdDataExchange.Entity;


namespace GarsaVik.MT_CMD_A014
{
    using MTStdDataExchange.Entity;

    internal class MT_CMD_A014_bPro : AbstractConvertScaleData<MT_CMD_A014>
    {
        public MT_CMD_A014_bPro(MTStdScaleInfo scaleInfo, MTStdCommand command)
            : base(scaleInfo, command)
        {
        }

        public override byte[] ConvertData(MT_CMD_A014 scaledata, ref TransferDataParams<MT_CMD_A014> transferParam)
        {
            byte[] send = new byte[43];

            if (scaledata == null)
            {
                return send;
            }

            BitConverter.GetBytes(scaledata.Barcodeno).CopyTo(send, 0);

            // Only the first byte from BitConverter is kept, which on a little-endian machine is
            // the low-order byte: 300 is stored as 44.
            send[4] = BitConverter.GetBytes(scaledata.Barcodetype)[0];

            // The format is cut to at most 30 characters before it is encoded with the default
            // code page.
            int size = scaledata.Barcodeformat.Length < 30 ? scaledata.Barcodeformat.Length : 30;
            System.Text.Encoding.Default.GetBytes(scaledata.Barcodeformat.Substring(0, size)).CopyTo(send, 5);

            // The six single-byte fields are cut down the same way as Barcodetype.
            send[35] = BitConverter.GetBytes(scaledata.Parity)[0];
            send[36] = BitConverter.GetBytes(scaledata.Itemno)[0];
            send[37] = BitConverter.GetBytes(scaledata.Total)[0];
            send[38] = BitConverter.GetBytes(scaledata.Weight)[0];
            send[39] = BitConverter.GetBytes(scaledata.Count)[0];
            send[40] = BitConverter.GetBytes(scaledata.Price)[0];

            return send;
        }

        public override MT_CMD_A014 ConvertData(byte[] scaledata, int size, ref TransferDataParams<MT_CMD_A014> transferParam)
        {
            #region 数据验证
            transferParam.FinishChar = (short)ResponseEnum.NF;
            transferParam.DataLength = 43;

            byte[] body;
            // On Finished no record is returned and NextData is cleared. Any other non-OK result
            // returns null with Finished left false.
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

            MT_CMD_A014 barcodedata = new MT_CMD_A014();

            barcodedata.Barcodeno = BitConverter.ToInt32(body, 0);

            barcodedata.Barcodetype = body[4];

            // NUL padding left by a shorter format is trimmed.
            barcodedata.Barcodeformat = System.Text.Encoding.Default.GetString(body, 5, 30).Trim('\0');

            barcodedata.Parity = body[35];
            barcodedata.Itemno = body[36];
            barcodedata.Total = body[37];
            barcodedata.Weight = body[38];
            barcodedata.Count = body[39];
            barcodedata.Price = body[40];

            // NextData holds Barcodeno plus one, e.g. 7 after record 6.
            transferParam.NextData = new MT_CMD_A014();
            transferParam.NextData.Barcodeno = barcodedata.Barcodeno + 1;
            transferParam.Finished = false;

            return barcodedata;
        }

        /// <summary>
        /// The delete request is 12 bytes: Barcodeno, then from and to as 4-byte integers.
        /// </summary>
        public override byte[] Delete(MT_CMD_A014 scaledata, int from, int to)
        {
            byte[] send = new byte[12];
            BitConverter.GetBytes(scaledata.Barcodeno).CopyTo(send, 0);
            BitConverter.GetBytes(from).CopyTo(send, 4);
            BitConverter.GetBytes(to).CopyTo(send, 8);
            return send;
        }

        /// <summary>
        /// Sends 12 zero bytes; the array is already zero when created.
        /// </summary>
        public override byte[] DeleteAll()
        {
            byte[] send = new byte[12];
            send.Initialize();
            return send;
        }
    }
}
