/*
 * Packs one promotion header into a 60-byte block. It puts a four-byte number at 0, the status at
 * 4, the start time at 6–11, the end time at 12–17 and up to 20 characters of UTF-16 text from 18.
 * Deleting all records sends 12 zero bytes, and a null record gives 60 zero bytes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using MTStdDataExchange.Entity;

namespace GarsaVik.MT_CMD_A009
{
    /// <summary>
    /// 促销头数据 (torvaTor): 促销号, 状态, 开始/结束时间, 促销文字
    /// </summary>
    class MT_CMD_A009_torvaTor :AbstractConvertScaleData<MTStdDataExchange.Entity.MT_CMD_A009>
    {
        public MT_CMD_A009_torvaTor(MTStdScaleInfo scaleInfo, MTStdCommand command)
            : base(scaleInfo, command)
        { 
        }

        public override Byte[] ConvertData(MTStdDataExchange.Entity.MT_CMD_A009 scaledata, ref TransferDataParams<MTStdDataExchange.Entity.MT_CMD_A009> transferParam)
        {
            Byte[] buffer = new Byte[60];

            if (scaledata == null)
            {
                return buffer;
            }

            // The cast to int makes the number always take four bytes, written in machine byte
            // order. Byte 5 stays zero.
            System.BitConverter.GetBytes((int)scaledata.SpecialNo).CopyTo(buffer, 0);
            buffer[4] = (byte)scaledata.Status;

            // The year keeps two digits, so 2024 is stored as 24.
            buffer[6] = (byte)(scaledata.StartDateTime.Year % 100);
            buffer[7] = (byte)scaledata.StartDateTime.Month;
            buffer[8] = (byte)scaledata.StartDateTime.Day;
            buffer[9] = (byte)scaledata.StartDateTime.Hour;
            buffer[10] = (byte)scaledata.StartDateTime.Minute;
            buffer[11] = (byte)scaledata.StartDateTime.Second;

            buffer[12] = (byte)(scaledata.EndDateTime.Year % 100);
            buffer[13] = (byte)scaledata.EndDateTime.Month;
            buffer[14] = (byte)scaledata.EndDateTime.Day;
            buffer[15] = (byte)scaledata.EndDateTime.Hour;
            buffer[16] = (byte)scaledata.EndDateTime.Minute;
            buffer[17] = (byte)scaledata.EndDateTime.Second;

            // The limit counts characters, not bytes. Twenty UTF-16 characters take 40 bytes,
            // offsets 18–57, so the last two bytes stay zero. For example, "ABC" fills offsets
            // 18–23.
            int size = scaledata.SpecialText.Length < 20 ? scaledata.SpecialText.Length : 20;
            System.Text.Encoding.Unicode.GetBytes(scaledata.SpecialText.Substring(0, size)).CopyTo(buffer, 18);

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
