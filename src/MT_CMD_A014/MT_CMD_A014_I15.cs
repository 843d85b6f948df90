/*
 * Converts barcode format records between the MT_CMD_A014 entity and a 20-byte record: byte 0
 * holds the barcode number, byte 1 the type, and bytes 2–19 the format text. Decoding yields one
 * record per call and asks for the next by setting NextData.Barcodeno one higher, until VerifyData
 * reports Finished. Delete requests are 12 bytes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using MTStdDataExchange.Entity;

namespace GarsaVik.MT_CMD_A014
{
    class MT_CMD_A014_I15:AbstractConvertScaleData<MTStdDataExchange.Entity.MT_CMD_A014>
    {
        public MT_CMD_A014_I15(MTStdScaleInfo scaleInfo, MTStdCommand command)
            : base(scaleInfo, command)
        { 
        }

        public override Byte[] ConvertData(MTStdDataExchange.Entity.MT_CMD_A014 scaledata, ref TransferDataParams<MTStdDataExchange.Entity.MT_CMD_A014> transferParam)
        {
            Byte[] buffer = new Byte[20];

            if (scaledata == null)
            {
                return buffer;
            }

            // Only the first byte of each number's BitConverter form is stored, so values must fit
            // in one byte to come back unchanged.
            buffer[0] = System.BitConverter.GetBytes(scaledata.Barcodeno)[0];
            buffer[1] = System.BitConverter.GetBytes(scaledata.Barcodetype)[0];
            // The text is cut to 18 characters. Unused trailing bytes stay zero, and the decoder
            // trims those NULs.
            int len = scaledata.Barcodeformat.Length < 18 ? scaledata.Barcodeformat.Length : 18;
            Encoding.Default.GetBytes(scaledata.Barcodeformat.Substring(0,len)).CopyTo(buffer, 2);
            return buffer;
        }

        public override MTStdDataExchange.Entity.MT_CMD_A014 ConvertData(byte[] scaledata,int size,ref TransferDataParams<MTStdDataExchange.Entity.MT_CMD_A014> transferParam)
        {
            transferParam.FinishChar = (short)ResponseEnum.NF;
            transferParam.DataLength = 20;

            byte[] result;
            var verifyResult = VerifyData(scaledata, size, out result,ref transferParam);
            // Finished ends the read with no next request. Other non-OK results mean more bytes
            // are needed.
            if (verifyResult == VerifyResult.Finished)
            {
                transferParam.NextData = null;
                transferParam.Finished = true;
                return null;
            }
            
            if (verifyResult != VerifyResult.OK)
            {
                //数据没有完成
                transferParam.Finished = false;
                return null;
            }

            MTStdDataExchange.Entity.MT_CMD_A014 barcodedata = new MTStdDataExchange.Entity.MT_CMD_A014();
            scaledata = result;
            barcodedata.Barcodeno = scaledata[0];
            barcodedata.Barcodetype = scaledata[1];
            barcodedata.Barcodeformat = Encoding.Default.GetString(result, 2, 18).Trim('\0');

            transferParam.NextData = new MTStdDataExchange.Entity.MT_CMD_A014();
            transferParam.NextData.Barcodeno = barcodedata.Barcodeno + 1;
            transferParam.Finished = false;
            return barcodedata;
        }

        public override Byte[] Delete(MTStdDataExchange.Entity.MT_CMD_A014 scaledata, int from, int to)
        {
            // Barcodeno, from and to go in as 4-byte integers at 0, 4 and 8.
            Byte[] buffer = new Byte[12];

            System.BitConverter.GetBytes(scaledata.Barcodeno).CopyTo(buffer, 0);
            System.BitConverter.GetBytes(from).CopyTo(buffer, 4);
            System.BitConverter.GetBytes(to).CopyTo(buffer, 8);

            return buffer;
        }

        public override Byte[] DeleteAll()
        {
            Byte[] buffer = new Byte[12];
            buffer.Initialize();//将所有值置为零,删除全部
            return buffer;
        }
    }
}
