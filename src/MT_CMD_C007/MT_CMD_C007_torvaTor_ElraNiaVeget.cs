/*
 * Converts C007 trace records to and from a 36-byte layout. The layout holds an Int32 at offset 0
 * combining PluNo and ID, a weight at 4, a trace number of up to 20 characters at 8, a four-byte
 * date at 28 and a sale weight at 32. ConvertData(byte[]) and WriteConvertData both verify a reply
 * with VerifyData and decode it through GetTraceCode. Reading offers the next ID as NextData.
 */
using System;
using System.Collections.Generic;
using System.Text;

using MTStdDataExchange.Entity;



namespace GarsaVik.MT_CMD_C007
{
    using MTStdDataExchange.Entity;

    /// <summary>
    /// 电子秤本地溯源码
    /// 蔬菜专用秤
    /// </summary>
    class MT_CMD_C007_torvaTor_ElraNiaVeget : AbstractConvertScaleData<MT_CMD_C007>
    {
        public MT_CMD_C007_torvaTor_ElraNiaVeget(MTStdScaleInfo scaleInfo, MTStdCommand command) : base(scaleInfo, command) { }

        public override byte[] ConvertData(MT_CMD_C007 scaledata, ref TransferDataParams<MT_CMD_C007> transferParam)
        {
            byte[] data = new byte[36];

            transferParam.MaxDataCount = 1;
            if (scaledata == null)
            {
                return data;
            }

            // PluNo is shifted above the low byte and ID is added into it, so PluNo 5 and ID 3
            // give 1283. ID must fit in 0 to 255 for GetTraceCode to split the value back.
            System.BitConverter.GetBytes((scaledata.PluNo << 8) + scaledata.ID).CopyTo(data, 0);

            int len = scaledata.TraceNo.Length < 20 ? scaledata.TraceNo.Length : 20;
            System.Text.Encoding.Default.GetBytes(scaledata.TraceNo.Substring(0, len)).CopyTo(data, 8);

            // The year is split into century and year-in-century bytes, so 2024 is written as 20
            // and 24.
            data[28] = (byte)(scaledata.GenerateTime.Year / 100);
            data[29] = (byte)(scaledata.GenerateTime.Year % 100);
            data[30] = (byte)scaledata.GenerateTime.Month;
            data[31] = (byte)scaledata.GenerateTime.Day;

            // Both weights go through Utility.TransWeight with factor 10 and are written as 32-bit
            // unsigned values.
            BitConverter.GetBytes((uint)Utility.TransWeight((double)scaledata.Weight, 10L)).CopyTo(data, 4);
            BitConverter.GetBytes((uint)Utility.TransWeight((double)scaledata.SaleWeight, 10L)).CopyTo(data, 32);

            return data;
        }

        public override MT_CMD_C007 ConvertData(byte[] scaledata, int size, ref TransferDataParams<MT_CMD_C007> transferParam)
        {
            transferParam.FinishChar = (short)ResponseEnum.NF; transferParam.DataLength = 36;
            byte[] data; VerifyResult result = this.VerifyData(scaledata, size, out data, ref transferParam);
            if (result == VerifyResult.Finished)
            {
                transferParam.NextData = null; transferParam.Finished = true; return null;
            }
            else if (result != VerifyResult.OK)
            {
                transferParam.Finished = false; return null;
            }

            MT_CMD_C007 recvData = new MT_CMD_C007();
            try
            {
                // An exception while decoding ends the transfer: NextData is cleared and Finished
                // is set, as for a Finished result.
                recvData = this.GetTraceCode(data);
            }
            catch (Exception ex)
            {
                transferParam.NextData = null; transferParam.Finished = true; return null;
            }

            transferParam.NextData = new MT_CMD_C007();
            // The next request asks for the following ID, one above the ID just read.
            transferParam.NextData.ID = recvData.ID + 1;
            transferParam.Finished = false;

            return recvData;
        }

        public override byte[] DeleteAll()
        {
            byte[] data = new byte[12];
            try
            {
                data.Initialize();
            }
            catch (Exception ex)
            {

            }

            return data;
        }

        /// <summary>
        /// Runs the same verification as ConvertData, but returns the decoded record through
        /// recvData and reports whether one was decoded. NextData is not advanced here, and
        /// decoding exceptions are not caught.
        /// </summary>
        public override bool WriteConvertData(byte[] scaledata, int size, ref MT_CMD_C007 recvData, ref TransferDataParams<MT_CMD_C007> transferParam)
        {
            transferParam.FinishChar = (short)ResponseEnum.NF; transferParam.DataLength = 36;
            byte[] data; VerifyResult result = this.VerifyData(scaledata, size, out data, ref transferParam);
            if (result == VerifyResult.Finished)
            {
                transferParam.NextData = null; transferParam.Finished = true; return false;
            }
            else if (result != VerifyResult.OK)
            {
                transferParam.Finished = false; return false;
            }

            recvData = this.GetTraceCode(data);
            return true;
        }

        private MT_CMD_C007 GetTraceCode(byte[] data)
        {
            MT_CMD_C007 recvData = new MT_CMD_C007();

            // The low 8 bits are the ID and the value shifted down by 8 is PluNo, reversing the
            // packing in ConvertData: 1283 gives ID 3 and PluNo 5.
            recvData.ID = System.BitConverter.ToInt32(data, 0) & 0xFF;
            recvData.PluNo = System.BitConverter.ToInt32(data, 0) >> 8;

            recvData.TraceNo = System.Text.Encoding.Default.GetString(data, 8, 20).Trim(new char[] { '\0' });

            IFormatProvider format = new System.Globalization.CultureInfo("zh-CN", false);
            DateTime time;
            // Bytes 20, 24, 3 and 5 become "2024-3-5 00:00:00", parsed with the zh-CN culture. A
            // date that does not parse, such as month 0, yields DateTime.MinValue instead of
            // throwing.
            String timeStr = data[28] * 100 + data[29] + "-" + data[30] + "-" + data[31];
            timeStr = timeStr + " 00:00:00";
            if (!DateTime.TryParse(timeStr, format, System.Globalization.DateTimeStyles.None, out time))
            {
                time = DateTime.MinValue;
            }
            recvData.GenerateTime = time;

            recvData.Weight = Utility.TransWeight(System.BitConverter.ToInt32(data, 4), 10d);
            recvData.SaleWeight = Utility.TransWeight(System.BitConverter.ToInt32(data, 32), 10d);

            return recvData;
        }
    }
}
