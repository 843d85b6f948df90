/*
 * Converts special-price records to and from a 20-byte frame. SpecialNo sits at offset 0, DeptNo
 * at 2 and PluNo at 4, followed by three prices at 8, 12 and 16. Each price is stored as a 4-byte
 * integer scaled by 10 to the power Command.DecimalDigits. Decoding divides that scale back out
 * and requests the record with SpecialNo + 1 next, so records are read in sequence until
 * VerifyData reports Finished.
 */
using System;
using System.Collections.Generic;
using System.Text;

using PRIRONOR.Framework.LogManager;

using MTStdDataExchange;
using MTStdDataExchange.Entity;

namespace GarsaVik.MT_CMD_A008
{
    internal class MT_CMD_A008_I15 : AbstractConvertScaleData<MTStdDataExchange.Entity.MT_CMD_A008>
    {
        public MT_CMD_A008_I15(MTStdScaleInfo scaleInfo,
                 MTStdCommand command)
            : base(scaleInfo, command)
        {
        }

        #region AbstractConvertScaleData<MT_CMD_A008> 成员

        /// <summary>
        /// 转换数据为byte数组
        /// </summary>
        /// <param name="scaledata">数据</param>
        public override byte[] ConvertData(MTStdDataExchange.Entity.MT_CMD_A008 scaledata, ref TransferDataParams<MTStdDataExchange.Entity.MT_CMD_A008> transferParam)
        {
            byte[] byts = new byte[20];
            if (scaledata == null)
            {
                return byts;
            }

            // The decoder reads SpecialNo and DeptNo back as 2-byte values and PluNo as a 4-byte
            // value at these offsets.
            System.BitConverter.GetBytes(scaledata.SpecialNo).CopyTo(byts, 0);
            System.BitConverter.GetBytes(scaledata.DeptNo).CopyTo(byts, 2);
            System.BitConverter.GetBytes(scaledata.PluNo).CopyTo(byts, 4);

            // Scaling truncates toward zero: with DecimalDigits 2, a price of 12.345 becomes 1234
            // and is read back as 12.34; a scaled price outside the int range throws.
            System.BitConverter.GetBytes((int)(scaledata.SpecialPrice * (int)(Math.Pow(10, Command.DecimalDigits)))).CopyTo(byts, 8);
            System.BitConverter.GetBytes((int)(scaledata.SpecialPrice2 * (int)(Math.Pow(10, Command.DecimalDigits)))).CopyTo(byts, 12);
            System.BitConverter.GetBytes((int)(scaledata.PrevPrice * (int)(Math.Pow(10, Command.DecimalDigits)))).CopyTo(byts, 16);

            return byts;
        }

        /// <summary>
        /// 转换字节数组为指定数据
        /// </summary>
        /// <param name="scaledata"></param>
        /// <returns></returns>
        public override MTStdDataExchange.Entity.MT_CMD_A008 ConvertData(byte[] scaledata, int size, ref TransferDataParams<MTStdDataExchange.Entity.MT_CMD_A008> transferParam)
        {
            transferParam.FinishChar = (short)ResponseEnum.NF;
            // The reply uses the same 20-byte layout that encoding produces.
            transferParam.DataLength = 20;

            byte[] byts;
            VerifyResult vResult = this.VerifyData(scaledata, size, out byts, ref transferParam);
            if (vResult == VerifyResult.Finished)
            {
                transferParam.NextData = null;
                transferParam.Finished = true;
                return null;
            }
            else if (vResult != VerifyResult.OK)
            {
                transferParam.Finished = false;
                return null;
            }

            MTStdDataExchange.Entity.MT_CMD_A008 recvData = new MTStdDataExchange.Entity.MT_CMD_A008();
            recvData.SpecialNo = System.BitConverter.ToInt16(byts, 0);
            recvData.DeptNo = System.BitConverter.ToInt16(byts, 2);
            recvData.PluNo = System.BitConverter.ToInt32(byts, 4);

            recvData.SpecialPrice = System.BitConverter.ToInt32(byts, 8) / (decimal)(int)Math.Pow(10, Command.DecimalDigits);
            recvData.SpecialPrice2 = System.BitConverter.ToInt32(byts, 12) / (decimal)(int)Math.Pow(10, Command.DecimalDigits);
            recvData.PrevPrice = System.BitConverter.ToInt32(byts, 16) / (decimal)(int)Math.Pow(10, Command.DecimalDigits);

            transferParam.NextData = new MTStdDataExchange.Entity.MT_CMD_A008();
            // Int16 + 1 is an int, so the sum is cast back to Int16 to fit SpecialNo.
            transferParam.NextData.SpecialNo = (System.Int16)(recvData.SpecialNo + 1);
            transferParam.Finished = false;

            return recvData;
        }

        public override byte[] Delete(MTStdDataExchange.Entity.MT_CMD_A008 scaledata, int from, int to)
        {
            // Delete frame holds SpecialNo from offset 0, from at offset 4 and to at offset 8.
            byte[] byts = new byte[12];
            System.BitConverter.GetBytes(scaledata.SpecialNo).CopyTo(byts, 0);

            System.BitConverter.GetBytes(from).CopyTo(byts, 4);
            System.BitConverter.GetBytes(to).CopyTo(byts, 8);

            return byts;
        }

        public override byte[] DeleteAll()
        {
            // The array is zero-filled when created, so DeleteAll sends 12 zero bytes.
            byte[] byts = new byte[12];
            byts.Initialize();
            return byts;
        }

        #endregion
    }
}
