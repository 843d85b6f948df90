/*
 * Turns an array of promotion records into the ordered list of frames that replaces a scale's
 * promotions. The list starts with a frame clearing promotions (command 922) and one clearing
 * groups (command 923). Then, for each promotion, it adds a 30-byte promotion frame followed by
 * its group frames in blocks of up to 20 PLU entries, condition blocks first and result blocks
 * after. Every frame is built by the base AssemblyData, and any failed frame discards the whole
 * list and returns an empty one. DeleteAll supplies a 52-byte zero payload.
 */
using System;
using System.Collections.Generic;
using MTStdDataExchange.Entity;

namespace GarsaVik.MT_CMD_A055
{
    using MTStdDataExchange.Entity;

    class MT_CMD_A055_I15 : AbstractConvertScaleData<MT_CMD_A055>
    {
        public MT_CMD_A055_I15(MTStdScaleInfo scaleInfo, MTStdCommand command)
            : base(scaleInfo, command) 
        { 

        }

        public override List<byte[]> ConvertData(MT_CMD_A055[] lstscaledata, ref TransferDataParams<MT_CMD_A055> transferParam)
        {
            List<byte[]> scaledatas = new List<byte[]>();

            // The preallocated array is replaced by the out argument. The payload is four zero
            // bytes sent with the Deleted control code.
            byte[] deletePromotions = new byte[19];
            if (!AssemblyData(new byte[4], 1, GetControl(ControlTypeEnum.Deleted), 922, out deletePromotions))
            {
                return new List<byte[]>();
            }
            scaledatas.Add(deletePromotions);

            byte[] deleteGroups = new byte[23];
            byte[] data = new byte[8];
            // The group delete payload holds short 1 at offset 2 and short 2 at offset 6, with the
            // other bytes zero.
            System.BitConverter.GetBytes((short)1).CopyTo(data, 2);
            System.BitConverter.GetBytes((short)2).CopyTo(data, 6);
            if (!AssemblyData(data, 1, GetControl(ControlTypeEnum.Deleted), 923, out deleteGroups))
            {
                return new List<byte[]>();
            }
            scaledatas.Add(deleteGroups);

            // With an empty input array, the result still holds the two delete frames.
            for (int i = 0; i < lstscaledata.Length; i++)
            {
                MT_CMD_A055 scaledata = lstscaledata[i];

                byte[] promotion = new byte[30];
                // Only the low byte of ID goes to offset 0; the full ID is written again at offset
                // 10.
                promotion[0] = (byte)scaledata.ID;
                // Dates go out as two-digit year, month and day bytes.
                promotion[2] = System.Convert.ToByte(scaledata.BeginDate.ToString("yy"));
                promotion[3] = System.Convert.ToByte(scaledata.BeginDate.Month);
                promotion[4] = System.Convert.ToByte(scaledata.BeginDate.Day);
                promotion[5] = System.Convert.ToByte(scaledata.EndDate.ToString("yy"));
                promotion[6] = System.Convert.ToByte(scaledata.EndDate.Month);
                promotion[7] = System.Convert.ToByte(scaledata.EndDate.Day);
                promotion[8] = (byte)scaledata.ConditionType;
                promotion[9] = (byte)scaledata.ResultType;
                System.BitConverter.GetBytes(scaledata.ID).CopyTo(promotion, 10);

                // ConditionType 3 sends Condition as a whole number. Other types scale it by
                // 10^DecimalDigits, e.g. 12.5 with 2 digits becomes 1250, and the cast drops any
                // further fraction.
                if (scaledata.ConditionType == 3)
                {
                    System.BitConverter.GetBytes((int)scaledata.Condition).CopyTo(promotion, 14);
                }
                else
                {
                    System.BitConverter.GetBytes((int)(scaledata.Condition * (decimal)(int)Math.Pow(10, Command.DecimalDigits)))
                                                    .CopyTo(promotion, 14);
                }

                // The result group id is ID*100+ID, e.g. 707 for ID 7, and the result blocks below
                // carry the same number.
                System.BitConverter.GetBytes(scaledata.ID * 100 + scaledata.ID).CopyTo(promotion, 18);

                // Scaling here is the reverse of the condition: only ResultType 3 is multiplied by
                // 10^DecimalDigits.
                if (scaledata.ResultType == 3)
                {
                    System.BitConverter.GetBytes((int)(scaledata.Result * (decimal)(int)Math.Pow(10, Command.DecimalDigits)))
                                                    .CopyTo(promotion, 22);
                }
                else
                {
                    System.BitConverter.GetBytes((int)scaledata.Result).CopyTo(promotion, 22);
                }

                System.BitConverter.GetBytes(scaledata.ResultLimit).CopyTo(promotion, 26);
                byte[] promotionFrame;
                if (!AssemblyData(promotion, 1, GetControl(ControlTypeEnum.New), 922, out promotionFrame))
                {
                    return new List<byte[]>();
                }
                scaledatas.Add(promotionFrame);

                // A group block is 164 bytes: a block index (short) at 0, the group kind at 2 (0
                // for condition, 1 for result), then 20 slots of 8 bytes holding a group id and a
                // PluNo. Entry j lands in slot j%20 of block j/20.
                byte[] conditionBlock = new byte[164];
                for (int j = 0; j < scaledata.ConditionGroup.Length; j++)
                {
                    PromotionGroup condgroup = scaledata.ConditionGroup[j];
                    // The first entry opens block 0 at slot 0.
                    if (j == 0)
                    {
                        System.BitConverter.GetBytes((short)0).CopyTo(conditionBlock, 0);
                        System.BitConverter.GetBytes((short)0).CopyTo(conditionBlock, 2);
                        System.BitConverter.GetBytes(scaledata.ID).CopyTo(conditionBlock, 4);
                        System.BitConverter.GetBytes(condgroup.PluNo).CopyTo(conditionBlock, 8);
                        continue;
                    }

                    if (j % 20 == 0)
                    {
                        // 每块20条: 先发出满的上一块, 本条是新一块的第一条
                        byte[] blockFrame;
                        if (!AssemblyData(conditionBlock, 1, GetControl(ControlTypeEnum.New), 923, out blockFrame))
                        {
                            return new List<byte[]>();
                        }
                        scaledatas.Add(blockFrame);
                        conditionBlock = new byte[164];
                        // The new block index is j/20, e.g. j=40 starts block 2. The kind field at
                        // 2 stays 0 from the fresh array.
                        System.BitConverter.GetBytes((short)(j / 20)).CopyTo(conditionBlock, 0);
                        System.BitConverter.GetBytes(scaledata.ID).CopyTo(conditionBlock, 4);
                        System.BitConverter.GetBytes(condgroup.PluNo).CopyTo(conditionBlock, 8);
                    }
                    else
                    {
                        System.BitConverter.GetBytes((short)(j / 20)).CopyTo(conditionBlock, 0);
                        System.BitConverter.GetBytes((short)0).CopyTo(conditionBlock, 2);
                        // Slot j%20 starts at 4 + 8*(j%20); e.g. j=23 writes the id at 28 and the
                        // PluNo at 32 in block 1.
                        System.BitConverter.GetBytes(scaledata.ID).CopyTo(conditionBlock, 4 + j %20 * 8);
                        System.BitConverter.GetBytes(condgroup.PluNo).CopyTo(conditionBlock, 8 + j %20 * 8);
                    }
                }

                // Example: 45 groups send blocks at j=20 and j=40 inside the loop, then this third
                // block with 5 entries. No groups means no block frames.
                if (scaledata.ConditionGroup.Length > 0)      // 最后一块, 满20条也要发出
                {
                    byte[] blockFrame;
                    if (!AssemblyData(conditionBlock, 1, GetControl(ControlTypeEnum.New), 923, out blockFrame))
                    {
                        return new List<byte[]>();
                    }
                    scaledatas.Add(blockFrame);
                }

                // Result blocks are filled from the same ConditionGroup list, with kind 1 and the
                // result group id ID*100+ID in every slot.
                byte[] resultBlock = new byte[164];
              
                for (int j = 0; j < scaledata.ConditionGroup.Length; j++)
                {
                    PromotionGroup condgroup = scaledata.ConditionGroup[j];
                    if (j == 0)
                    {
                        System.BitConverter.GetBytes((short)0).CopyTo(resultBlock, 0);
                        System.BitConverter.GetBytes((short)1).CopyTo(resultBlock, 2);
                        System.BitConverter.GetBytes(scaledata.ID * 100 + scaledata.ID).CopyTo(resultBlock, 4);
                        System.BitConverter.GetBytes(condgroup.PluNo).CopyTo(resultBlock, 8);
                        continue;
                    }

                    if (j % 20 == 0)
                    {
                        byte[] blockFrame;
                        if (!AssemblyData(resultBlock, 1, GetControl(ControlTypeEnum.New), 923, out blockFrame))
                        {
                            return new List<byte[]>();
                        }
                        scaledatas.Add(blockFrame);
                        resultBlock = new byte[164];
                        System.BitConverter.GetBytes((short)(j / 20)).CopyTo(resultBlock, 0);
                        System.BitConverter.GetBytes((short)1).CopyTo(resultBlock, 2);
                        System.BitConverter.GetBytes(scaledata.ID * 100 + scaledata.ID).CopyTo(resultBlock, 4);
                        System.BitConverter.GetBytes(condgroup.PluNo).CopyTo(resultBlock, 8);
                    }
                    else
                    {
                        System.BitConverter.GetBytes((short)(j / 20)).CopyTo(resultBlock, 0);
                        System.BitConverter.GetBytes((short)1).CopyTo(resultBlock, 2);
                        System.BitConverter.GetBytes(scaledata.ID * 100 + scaledata.ID).CopyTo(resultBlock, 4 + j %20 * 8);
                        System.BitConverter.GetBytes(condgroup.PluNo).CopyTo(resultBlock, 8 + j %20 * 8);
                    }
                }

                if (scaledata.ConditionGroup.Length > 0)      // 最后一块, 满20条也要发出
                {
                    byte[] blockFrame;
                    if (!AssemblyData(resultBlock, 1, GetControl(ControlTypeEnum.New), 923, out blockFrame))
                    {
                        return new List<byte[]>();
                    }
                    scaledatas.Add(blockFrame);
                }
            }

            return scaledatas;
        }

        /// <summary>
        /// A 52-byte all-zero payload, as allocated.
        /// </summary>
        public override byte[] DeleteAll()
        {
            byte[] temp = new byte[52];
            temp.Initialize();
            return temp;
        }
    }
}
