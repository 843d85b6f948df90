/*
 * Converts a settings block between the MT_CMD_A030 entity and one 114-byte record holding two
 * IDs, two rates, a 3-character password and up to ten VipLevel entries. Decoding treats the block
 * as a single record, so a verified read sets Finished and no NextData. Delete and delete-all both
 * send an all-zero block.
 */
using System;
using System.Collections.Generic;
using System.Text;
using MTStdDataExchange.Entity;

namespace GarsaVik.MT_CMD_A030
{
    class MT_CMD_A030_I15:AbstractConvertScaleData<MTStdDataExchange.Entity.MT_CMD_A030>
    {
        public MT_CMD_A030_I15(MTStdScaleInfo scaleInfo, MTStdCommand command)
            : base(scaleInfo, command)
        { 
        }

        public override Byte[] ConvertData(MTStdDataExchange.Entity.MT_CMD_A030 scaledata, ref TransferDataParams<MTStdDataExchange.Entity.MT_CMD_A030> transferParam)
        {
            // Layout: MagicID 0–3, ProductID 4–7, PileRate 8, FundRate 9, password 10–12, level
            // count 13, then ten 10-byte level slots from 14 to 113.
            Byte[] buffer = new Byte[114];
            buffer.Initialize();

            if (scaledata == null)
            {
                return buffer;
            }

            System.BitConverter.GetBytes(scaledata.MagicID).CopyTo(buffer, 0);
            System.BitConverter.GetBytes(scaledata.ProductID).CopyTo(buffer, 4);
            buffer[8] = (byte)scaledata.PileRate;
            buffer[9] = (byte)scaledata.FundRate;
            
            // The password is left-padded with '0' to at least 3 characters ("7" becomes "007").
            // Only its first 3 bytes are copied, so longer values are cut.
            scaledata.Password = scaledata.Password.PadLeft(3, '0');
            byte[] array = System.Text.Encoding.Default.GetBytes(scaledata.Password.Substring(0, scaledata.Password.Length));
            Array.Copy(array, 0, buffer, 10, 3);

            if (scaledata.VipLevel != null && scaledata.VipLevel.Length > 0)
            {
                // The count byte is capped at 10, and entries beyond the tenth are skipped.
                buffer[13] = scaledata.VipLevel.Length > 10 ? (byte)10 : (byte)scaledata.VipLevel.Length;
                for (int i = 0; i < scaledata.VipLevel.Length; i++)
                {
                    if (i < 10)
                    {
                        // Slot i starts at 14 + i*10: level at +0, rate at +1, scaled Sum at +2 to
                        // +5, Count at +6, and +7 to +9 stay zero. For i = 9 the slot ends at byte
                        // 113.
                        buffer[14 + i * 10] = (byte)scaledata.VipLevel[i].CardLevel;
                        buffer[15 + i * 10] = (byte)scaledata.VipLevel[i].DisRate;
                        System.BitConverter.GetBytes((int)(scaledata.VipLevel[i].Sum * (int)System.Math.Pow(10, Command.DecimalDigits))).CopyTo(buffer, 16 + i * 10);
                        buffer[20 + i * 10] = (byte)scaledata.VipLevel[i].Count;
                    }
                }
            }
            
            return buffer;
        }

        public override MTStdDataExchange.Entity.MT_CMD_A030 ConvertData(byte[] scaledata,int size,ref TransferDataParams<MTStdDataExchange.Entity.MT_CMD_A030> transferParam)
        {
            transferParam.FinishChar = (short)ResponseEnum.NF;
            transferParam.DataLength = 114;

            byte[] result;
            var verifyResult = VerifyData(scaledata, size, out result, ref transferParam);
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


            MTStdDataExchange.Entity.MT_CMD_A030 retData = new MTStdDataExchange.Entity.MT_CMD_A030();
            scaledata = result;
            retData.MagicID = BitConverter.ToInt32(scaledata, 0);
            retData.ProductID = BitConverter.ToInt32(scaledata, 4);
            retData.PileRate = scaledata[8];
            retData.FundRate = scaledata[9];
            retData.Password = Encoding.Default.GetString(scaledata, 10, 3).Trim(new char[] { '\0' });
            // All ten slots are read whatever byte 13 holds, so unused slots come back as zero
            // entries.
            retData.VipLevel = new VipLevelInfo[10];
            for (int i = 0; i < 10; i++)
            {
                retData.VipLevel[i] = new VipLevelInfo();
                retData.VipLevel[i].CardLevel = scaledata[14 + i * 10];
                retData.VipLevel[i].DisRate = scaledata[15 + i * 10];
                retData.VipLevel[i].Sum = (decimal)BitConverter.ToInt32(scaledata, 16 + i * 10) / (int)Math.Pow(10, Command.DecimalDigits);
                retData.VipLevel[i].Count = scaledata[20 + i * 10];
            }

            // One record completes the block, so the transfer ends here.
            transferParam.NextData = null;
            transferParam.Finished = true;
            return retData;
        }

        public override Byte[] Delete(MTStdDataExchange.Entity.MT_CMD_A030 scaledata, int from, int to)
        {
            // The range arguments are ignored, so this request equals DeleteAll's 114 zero bytes.
            Byte[] buffer = new Byte[114];
            buffer.Initialize();

            return buffer;
        }

        public override Byte[] DeleteAll()
        {
            Byte[] buffer = new Byte[114];
            buffer.Initialize();
            return buffer;
        }
    }
}
