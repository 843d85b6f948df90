/*
 * Encodes MT_CMD_C007 trace records into a 168-byte block and builds 4-byte delete requests; there
 * is no decoding side here. Text fields are cut to fixed lengths, some as UTF-16 and some in the
 * default code page, and placed at fixed offsets. Unwritten bytes, such as 57 and 160-167, stay
 * zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using MTStdDataExchange.Entity;

namespace GarsaVik.MT_CMD_C007
{
    using MTStdDataExchange.Entity;

    internal class MT_CMD_C007_torvaTor_AlroLin : AbstractConvertScaleData<MT_CMD_C007>
    {
        public MT_CMD_C007_torvaTor_AlroLin(MTStdScaleInfo scaleInfo, MTStdCommand command)
            : base(scaleInfo, command)
        {
        }

        public override byte[] ConvertData(MT_CMD_C007 scaledata, ref TransferDataParams<MT_CMD_C007> transferParam)
        {
            byte[] send = new byte[168];

            // This is set before the null check, so MaxDataCount is 8 even for a null record.
            transferParam.MaxDataCount = 8;

            if (scaledata == null)
            {
                return send;
            }

            BitConverter.GetBytes(scaledata.ID).CopyTo(send, 0);

            //trace_no: n 20
            int size = scaledata.TraceNo.Length < 20 ? scaledata.TraceNo.Length : 20;
            // 20 characters in UTF-16 take 40 bytes, filling 4-43.
            System.Text.Encoding.Unicode.GetBytes(scaledata.TraceNo.Substring(0, size)).CopyTo(send, 4);

            //bundling_house_no: n 13
            size = scaledata.AbattoirNo.Length < 13 ? scaledata.AbattoirNo.Length : 13;
            // AbattoirNo uses 44-56, leaving byte 57 zero before the batch number.
            System.Text.Encoding.Default.GetBytes(scaledata.AbattoirNo.Substring(0, size)).CopyTo(send, 44);

            //batch_no: N 16
            size = scaledata.BatchNo.Length < 16 ? scaledata.BatchNo.Length : 16;
            byte[] batchNoBytes = System.Text.Encoding.Default.GetBytes(scaledata.BatchNo.Substring(0, size));
            // The batch number is capped twice, at 16 characters and at 16 encoded bytes, so
            // multibyte characters cannot spill past offset 73.
            Array.Copy(batchNoBytes, 0, send, 58, Math.Min(batchNoBytes.Length, 16));

            //produce_year_data:HEX 2
            send[74] = (byte)(scaledata.GenerateTime.Year / 100);
            // The year is split into two bytes, Year / 100 and Year % 100.
            send[75] = (byte)(scaledata.GenerateTime.Year % 100);

            //produce_month_data: HEX 1
            send[76] = (byte)scaledata.GenerateTime.Month;

            //produce_date_data:HEX 1
            send[77] = (byte)scaledata.GenerateTime.Day;

            //slaughter_place: n 6
            size = scaledata.Area.Length < 6 ? scaledata.Area.Length : 6;
            // Area fills bytes 78-83.
            System.Text.Encoding.Default.GetBytes(scaledata.Area.Substring(0, size)).CopyTo(send, 78);

            //kill_gather:n 30
            size = scaledata.Description.Length < 30 ? scaledata.Description.Length : 30;
            // 30 UTF-16 characters take 60 bytes, up to offset 143.
            System.Text.Encoding.Unicode.GetBytes(scaledata.Description.Substring(0, size)).CopyTo(send, 84);

            //原电子秤为4位小数
            BitConverter.GetBytes(Utility.TransWeight((double)scaledata.Weight, 10)).CopyTo(send, 144);

            //validity_period: HEX4
            BitConverter.GetBytes(scaledata.Saledays).CopyTo(send, 152);

            //weight_err:HEX4
            BitConverter.GetBytes(scaledata.DrifRate).CopyTo(send, 156);

            // Weight is written at 144, ahead of Saledays at 152 and DrifRate at 156. Bytes from
            // 160 on stay zero.
            return send;
        }

        public override byte[] Delete(MT_CMD_C007 scaledata, int from, int to)
        {
            // Delete sends only the 4-byte ID; from and to are not part of the request.
            byte[] send = new byte[4];
            BitConverter.GetBytes(scaledata.ID).CopyTo(send, 0);
            return send;
        }

        public override byte[] DeleteAll()
        {
            // Sends four zero bytes.
            byte[] send = new byte[4];
            send.Initialize();
            return send;
        }
    }
}
