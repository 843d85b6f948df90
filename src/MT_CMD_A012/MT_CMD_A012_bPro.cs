/*
 * Converts vendor records (number, UTF-16 name, password) to and from fixed 59-byte scale records,
 * and builds delete and delete-all payloads. Parsing depends on the base class's VerifyData. After
 * each successful parse, NextData is set to the next vendor number, so repeated calls step through
 * vendors until VerifyData reports Finished.
 */
namespace GarsaVik.MT_CMD_A012
{
    using MTStdDataExchange.Entity;
    using System;
    using System.Collections.Generic;
    using System.Text;

    class MT_CMD_A012_bPro : AbstractConvertScaleData<MT_CMD_A012>
    {
        public MT_CMD_A012_bPro(MTStdScaleInfo scaleInfo, MTStdCommand command)
            : base(scaleInfo, command)
        {
        }

        public override byte[] ConvertData(MT_CMD_A012 scaledata, ref TransferDataParams<MT_CMD_A012> transferParam)
        {
            // Layout: byte 0 holds the vendor number, bytes 4-43 the name and bytes 52-57 the
            // password. All other bytes stay zero, and a null record is sent as 59 zero bytes.
            byte[] bytes = new byte[59];
            if (scaledata == null)
                return bytes;

            // VendorNo
            bytes[0] = BitConverter.GetBytes(scaledata.VendorNo)[0];

            // VendorName
            string name = scaledata.VendorName;
            var nameByte = Encoding.Unicode.GetBytes(name);
            // The name is capped at 40 UTF-16 bytes, which is 20 characters. A 3-character name
            // fills 6 bytes, and the parser trims off the 17 NUL characters that follow.
            int len = 40;
            if (nameByte.Length < 40)
                len = nameByte.Length;

            for (int i = 0; i < len; i++)
            {
                bytes[4 + i] = nameByte[i];
            }

            // Password
            string pass = scaledata.Password;
            var passByte = Encoding.Default.GetBytes(pass);
            len = 6;
            if (passByte.Length < 6)
                len = passByte.Length;

            for (int i = 0; i < len; i++)
            {
                bytes[52 + i] = passByte[i];
            }

            return bytes;
        }

        public override MT_CMD_A012 ConvertData(byte[] scaledata, int size, ref TransferDataParams<MT_CMD_A012> transferParam)
        {
            
            transferParam.FinishChar = (short)ResponseEnum.NF;
            transferParam.DataLength = 59;
            byte[] data;
            // When VerifyData returns Finished, the scale has no more records. Any other non-OK
            // result returns null and leaves the transfer unfinished.
            var validResult = VerifyData(scaledata, size, out data, ref transferParam);

            if (validResult == VerifyResult.Finished)
            {
                transferParam.NextData = null;
                transferParam.Finished = true;
                return null;
            }

            if (validResult != VerifyResult.OK)
            {
                transferParam.Finished = false;
                return null;
            }

            MT_CMD_A012 vendor = new MT_CMD_A012();
            vendor.VendorNo = data[0];
            vendor.VendorName = System.Text.Encoding.Unicode.GetString(data, 4, 40).Trim('\0');
            vendor.Password = System.Text.Encoding.Default.GetString(data, 52, 6).Trim('\0');

            transferParam.NextData = new MT_CMD_A012();
            // Asking for VendorNo + 1 next steps through consecutive vendors: after reading vendor
            // 5, the next request is for 6.
            transferParam.NextData.VendorNo = vendor.VendorNo + 1;

            transferParam.Finished = false;
            return vendor;
         
        }



        public override byte[] Delete(MT_CMD_A012 scaledata, int from, int to)
        {
            
            // Delete payload: the vendor number at offset 0, then the from and to bounds as 4-byte
            // integers at offsets 4 and 8.
            byte[] bytes = new byte[12];

            // VendorNo
            BitConverter.GetBytes(scaledata.VendorNo).CopyTo(bytes, 0);
            // 起始編號
            BitConverter.GetBytes(from).CopyTo(bytes, 4);
            // 結束編號
            BitConverter.GetBytes(to).CopyTo(bytes, 8);

            return bytes;
        }

        public override byte[] DeleteAll()
        {
            // DeleteAll sends a full-size zeroed record.
            byte[] bytes = new byte[59];
            bytes.Initialize();
           
            return bytes;
        }

    }
}
