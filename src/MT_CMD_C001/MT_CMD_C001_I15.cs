/*
 * Packs a PLU record into the scale's fixed 80-byte layout and unpacks it again, and also builds
 * delete and delete-all payloads. Encoding takes only the first Line1 name, four price types and
 * the Offset label from the record's lists, and scales prices by 10^Command.DecimalDigits.
 * Decoding reverses that scaling and rebuilds those lists with one entry per field. After each
 * successful parse, NextData is set to the following PLU number, so repeated calls step through
 * PLUs until VerifyData reports Finished.
 */
namespace GarsaVik.MT_CMD_C001
{
    using MTStdDataExchange.Entity;
    using System;
    using System.Collections.Generic;
    using System.Text;

    internal class MT_CMD_C001_I15 : AbstractConvertScaleData<MT_CMD_C001>
    {
        public MT_CMD_C001_I15(MTStdScaleInfo scaleInfo, MTStdCommand command)
            : base(scaleInfo, command)
        {
            
        }


        public override byte[] ConvertData(MT_CMD_C001 scaledata, ref TransferDataParams<MT_CMD_C001> transferParam)
        {
            // Offsets: 0 PLU number, 4 item code (13 bytes), 17 name (28 bytes), 46 unit price, 50
            // label, 51 tare, 52 SA, 54 fixed weight, 58 group, 60 attribute flags, 62 best date,
            // 64 sell date, 66 nutrition label, and 68/72/76 deposit, rebate and discount. Byte 45
            // is never written.
            byte[] result = new byte[80];
            if (scaledata == null)
                return result;

            // 商品編號
            System.BitConverter.GetBytes(scaledata.PLUNo).CopyTo(result, 0);
            // 國際碼(ItemNo) 只取13byte
            int length = scaledata.ItemNo.Length < 13 ? scaledata.ItemNo.Length : 13;
            // The substring limits the code to 13 characters and the copy limits it to 13 bytes.
            // Under Encoding.Default, a code with multi-byte characters is cut at the byte limit,
            // which can fall partway through a character.
            byte[] itemNoBytes = System.Text.Encoding.Default.GetBytes(scaledata.ItemNo.Substring(0, length));
            System.Array.Copy(itemNoBytes, 0, result, 4, System.Math.Min(itemNoBytes.Length, 13));
            // 商品名稱
            foreach (var pluName in scaledata.PLUName)
            {
                if (pluName.TypeID == PLUDescTypeEnum.Line1)
                {
                    // 商品名稱 只取前28byte
                    length = pluName.TypeValue.Length < 28 ? pluName.TypeValue.Length : 28;
                    byte[] nameBytes = System.Text.Encoding.Default.GetBytes(pluName.TypeValue.Substring(0, length));
                    System.Array.Copy(nameBytes, 0, result, 17, System.Math.Min(nameBytes.Length, 28));
                    // Only the first Line1 description is written; any later ones are ignored.
                    break;
                }
            }
            // 單價
            foreach (var price in scaledata.Price)
            {
                // There is no break, so if a price type appears more than once, the last entry
                // overwrites the earlier bytes.
                if (price.TypeID == PLUPriceTypeEnum.UnitPrice) 
                {
                    //單價
                    System.BitConverter.GetBytes((int)(price.TypeValue * (int)Math.Pow(10, Command.DecimalDigits))).CopyTo(result, 46);
                }
                if (price.TypeID == PLUPriceTypeEnum.Deposit)
                {
                    System.BitConverter.GetBytes((int)(price.TypeValue * (int)Math.Pow(10, Command.DecimalDigits))).CopyTo(result, 68);
                }
                if (price.TypeID == PLUPriceTypeEnum.Rebate)
                {
                    System.BitConverter.GetBytes((int)(price.TypeValue * (int)Math.Pow(10, Command.DecimalDigits))).CopyTo(result, 72);
                }
                if (price.TypeID == PLUPriceTypeEnum.Discount)
                {
                    System.BitConverter.GetBytes((int)(price.TypeValue * (int)Math.Pow(10, Command.DecimalDigits))).CopyTo(result, 76);
                }
            }
            // 標籤編號
            foreach (var label in scaledata.LabelNo)
            {
                // With several Offset entries the last one wins. A label value of 260 is stored as
                // 4, and the decoder returns 4.
                if (label.TypeID == PLULabelEnum.Offset)
                {
                    // 標籤編號，只傳遞label.TypeValue低8位
                    result[50] = System.BitConverter.GetBytes(label.TypeValue)[0];
                }
            }
            // 風袋編號
            result[51] = (byte)scaledata.TareNo;
            // SA編號
            System.BitConverter.GetBytes((ushort)scaledata.SANo).CopyTo(result, 52);
            // 固定重量
            System.BitConverter.GetBytes((uint)Utility.TransWeight((double)scaledata.FixWeight, 1L)).CopyTo(result, 54);
            // 群組編號
            System.BitConverter.GetBytes((ushort)scaledata.GroupNo).CopyTo(result, 58);
            {
                //特殊屬性
                int specialAttribute = (int)scaledata.PriceMethod + ((scaledata.ChangePrice ? 1 : 0) << 2) + ((scaledata.Discount ? 1 : 0) << 6);
                // The price method value sits in the low bits, change-price at bit 2 and discount
                // at bit 6. For example, a price method with value 1, change price on and discount
                // off gives 1 + 4 = 5.
                System.BitConverter.GetBytes((ushort)specialAttribute).CopyTo(result, 60);
            };
            // Best Date
            System.BitConverter.GetBytes((ushort)scaledata.BestDate).CopyTo(result, 62);
            // Sell Date
            System.BitConverter.GetBytes((ushort)scaledata.SellDate).CopyTo(result, 64);
            // 營養標籤編號
            System.BitConverter.GetBytes((ushort)scaledata.ETNo).CopyTo(result, 66);

            return result;
        }

        public override MT_CMD_C001 ConvertData(byte[] scaledata, int size, ref TransferDataParams<MT_CMD_C001> transferParam)
        {
            transferParam.FinishChar = (short)ResponseEnum.NF;
            // VerifyData checks the reply against this length. A Finished result ends the transfer
            // with no PLU, and any other non-OK result returns null and leaves the transfer
            // unfinished.
            transferParam.DataLength = 80;

            byte[] data;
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



            // The decoded record always has four prices, one name, one label and an empty
            // print-out list, which the fixed slots below fill.
            MT_CMD_C001 plu = new MT_CMD_C001()
            {
                Price = new PLUPrice[]
                {
                new PLUPrice(),
                new PLUPrice(),
                new PLUPrice(),
                new PLUPrice()
            },
                PLUName = new PLUDesc[]
            {
                new PLUDesc()
            },
                PrintOut = new PLUPrintOut[0],
                LabelNo = new PLULabel[]
            {
                new PLULabel()
            }
            };
           
            // 商品編號
            plu.PLUNo = System.BitConverter.ToInt32(data, 0);
            // 國際碼(ItemNo)
            plu.ItemNo = System.Text.Encoding.Default.GetString(data, 4, 13).Trim('\0');

            // 商品名稱
            plu.PLUName[0].TypeID = PLUDescTypeEnum.Line1;
            plu.PLUName[0].TypeValue = System.Text.Encoding.Default.GetString(data, 17, 28).Trim('\0');

            // Price
            // 單價
            plu.Price[0].TypeID = PLUPriceTypeEnum.UnitPrice;
            // Dividing by 10^DecimalDigits undoes the encoder's scaling: a raw 1234 with 2 digits
            // becomes 12.34.
            plu.Price[0].TypeValue = System.BitConverter.ToInt32(data, 46) / (decimal)Math.Pow(10, Command.DecimalDigits);
            //押金
            plu.Price[1].TypeID = PLUPriceTypeEnum.Deposit;
            plu.Price[1].TypeValue = System.BitConverter.ToInt32(data, 68) / (decimal)Math.Pow(10, Command.DecimalDigits);
            //折讓
            plu.Price[2].TypeID = PLUPriceTypeEnum.Rebate;
            plu.Price[2].TypeValue = System.BitConverter.ToInt32(data, 72) / (decimal)Math.Pow(10, Command.DecimalDigits);
            //折扣
            plu.Price[3].TypeID = PLUPriceTypeEnum.Discount;
            plu.Price[3].TypeValue = System.BitConverter.ToInt32(data, 76) / (decimal)Math.Pow(10, Command.DecimalDigits);

            // 標籤編號
            plu.LabelNo[0].TypeID = PLULabelEnum.Offset;
            // A single byte comes back, so label values above 255 cannot round-trip.
            plu.LabelNo[0].TypeValue = data[50];

            // 風袋編號
            plu.TareNo = data[51];
            // SA編號
            plu.SANo = System.BitConverter.ToUInt16(data, 52);
            // 固定重量
            plu.FixWeight =  Utility.TransWeight(System.BitConverter.ToInt32(data, 54), 1d);
            // 群組編號
            plu.GroupNo = System.BitConverter.ToUInt16(data, 58);
            {
                // Only bit 0 of byte 60 is read back as the price method. If that value is not a
                // defined PriceMethodEnum member, PerItem is kept. For the flag byte 5 this gives
                // method 1, ChangePrice true and Discount false.
                int priceMethod = data[60] & 0x01;
                plu.PriceMethod = PriceMethodEnum.PerItem;
                if (Enum.IsDefined(typeof(PriceMethodEnum), priceMethod))
                {
                    plu.PriceMethod = (PriceMethodEnum)priceMethod ;
                }
                plu.ChangePrice = (((data[60] >> 2) & 1) == 1);
                plu.Discount = (((data[60] >> 6) & 1) == 1);
            }
            // Best Date
            plu.BestDate = System.BitConverter.ToUInt16(data, 62);
            // Sell Date
            plu.SellDate = System.BitConverter.ToUInt16(data, 64);
            // 營養標籤編號
            plu.NFNo = System.BitConverter.ToUInt16(data, 66);

            transferParam.NextData = new MT_CMD_C001();
            // The next request is for PLU number + 1, so reading PLU 100 queues PLU 101.
            transferParam.NextData.PLUNo = plu.PLUNo + 1;

            transferParam.Finished = false;
            return plu;
        }



        public override byte[] Delete(MT_CMD_C001 scaledata, int from, int to)
        {
            
            // Delete payload: the PLU number at offset 0, then the from and to PLU bounds as
            // 4-byte integers at offsets 4 and 8.
            byte[] bytes = new byte[12];

            // PLU編號
            BitConverter.GetBytes(scaledata.PLUNo).CopyTo(bytes, 0);
            // 起始商品編號
            BitConverter.GetBytes(from).CopyTo(bytes, 4);
            // 結束商品編號
            BitConverter.GetBytes(to).CopyTo(bytes, 8);

            return bytes;
        }

        public override byte[] DeleteAll()
        {
            // DeleteAll sends a zeroed payload of the same 12-byte size as a Delete request.
            byte[] bytes = new byte[12];
            bytes.Initialize();
           
            return bytes;
        }
    }
}
