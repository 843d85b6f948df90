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

            byte[] A0550 = new byte[19];
            if (!AssemblyData(new byte[4], 1, GetControl(ControlTypeEnum.Deleted), 922, out A0550))
            {
                return new List<byte[]>();
            }
            scaledatas.Add(A0550);

            byte[] A0551 = new byte[23];
            byte[] data = new byte[8];
            System.BitConverter.GetBytes((short)1).CopyTo(data, 2);
            System.BitConverter.GetBytes((short)2).CopyTo(data, 6);
            if (!AssemblyData(data, 1, GetControl(ControlTypeEnum.Deleted), 923, out A0551))
            {
                return new List<byte[]>();
            }
            scaledatas.Add(A0551);

            for (int i = 0; i < lstscaledata.Length; i++)
            {
                MT_CMD_A055 scaledata = lstscaledata[i];

                byte[] Data_922 = new byte[30];
                Data_922[0] = (byte)scaledata.ID;
                Data_922[2] = System.Convert.ToByte(scaledata.BeginDate.ToString("yy"));
                Data_922[3] = System.Convert.ToByte(scaledata.BeginDate.Month);
                Data_922[4] = System.Convert.ToByte(scaledata.BeginDate.Day);
                Data_922[5] = System.Convert.ToByte(scaledata.EndDate.ToString("yy"));
                Data_922[6] = System.Convert.ToByte(scaledata.EndDate.Month);
                Data_922[7] = System.Convert.ToByte(scaledata.EndDate.Day);
                Data_922[8] = (byte)scaledata.ConditionType;
                Data_922[9] = (byte)scaledata.ResultType;
                System.BitConverter.GetBytes(scaledata.ID).CopyTo(Data_922, 10);

                if (scaledata.ConditionType == 3)
                {
                    System.BitConverter.GetBytes((int)scaledata.Condition).CopyTo(Data_922, 14);
                }
                else
                {
                    System.BitConverter.GetBytes((int)(scaledata.Condition * (decimal)(int)Math.Pow(10, Command.DecimalDigits)))
                                                    .CopyTo(Data_922, 14);
                }

                System.BitConverter.GetBytes(scaledata.ID * 100 + scaledata.ID).CopyTo(Data_922, 18);

                if (scaledata.ResultType == 3)
                {
                    System.BitConverter.GetBytes((int)(scaledata.Result * (decimal)(int)Math.Pow(10, Command.DecimalDigits)))
                                                    .CopyTo(Data_922, 22);
                }
                else
                {
                    System.BitConverter.GetBytes((int)scaledata.Result).CopyTo(Data_922, 22);
                }

                System.BitConverter.GetBytes((int)scaledata.ResultLimit).CopyTo(Data_922, 26);
                byte[] Data_923;
                if (!AssemblyData(Data_922, 1, GetControl(ControlTypeEnum.New), 922, out Data_923))
                {
                    return new List<byte[]>();
                }
                scaledatas.Add(Data_923);

                byte[] Data_9230 = new byte[164];
                for (int j = 0; j < scaledata.ConditionGroup.Length; j++)
                {
                    PromotionGroup condgroup = scaledata.ConditionGroup[j];
                    if (j == 0)
                    {
                        System.BitConverter.GetBytes((short)0).CopyTo(Data_9230, 0);
                        System.BitConverter.GetBytes((short)0).CopyTo(Data_9230, 2);
                        System.BitConverter.GetBytes(scaledata.ID).CopyTo(Data_9230, 4);
                        System.BitConverter.GetBytes(condgroup.PluNo).CopyTo(Data_9230, 8);
                        continue;
                    }

                    if (j % 20 == 0)
                    {
                        // 每块20条: 先发出满的上一块, 本条是新一块的第一条
                        byte[] Data_9234;
                        if (!AssemblyData(Data_9230, 1, GetControl(ControlTypeEnum.New), 923, out Data_9234))
                        {
                            return new List<byte[]>();
                        }
                        scaledatas.Add(Data_9234);
                        Data_9230 = new byte[164];
                        System.BitConverter.GetBytes((short)(j / 20)).CopyTo(Data_9230, 0);
                        System.BitConverter.GetBytes(scaledata.ID).CopyTo(Data_9230, 4);
                        System.BitConverter.GetBytes(condgroup.PluNo).CopyTo(Data_9230, 8);
                    }
                    else
                    {
                        System.BitConverter.GetBytes((short)(j / 20)).CopyTo(Data_9230, 0);
                        System.BitConverter.GetBytes((short)0).CopyTo(Data_9230, 2);
                        System.BitConverter.GetBytes(scaledata.ID).CopyTo(Data_9230, 4 + j %20 * 8);
                        System.BitConverter.GetBytes(condgroup.PluNo).CopyTo(Data_9230, 8 + j %20 * 8);
                    }
                }

                if (scaledata.ConditionGroup.Length > 0)      // 最后一块, 满20条也要发出
                {
                    byte[] Data_9231;
                    if (!AssemblyData(Data_9230, 1, GetControl(ControlTypeEnum.New), 923, out Data_9231))
                    {
                        return new List<byte[]>();
                    }
                    scaledatas.Add(Data_9231);
                }

                byte[] Data_9231_0 = new byte[164];
              
                for (int j = 0; j < scaledata.ConditionGroup.Length; j++)
                {
                    PromotionGroup condgroup = scaledata.ConditionGroup[j];
                    if (j == 0)
                    {
                        System.BitConverter.GetBytes((short)0).CopyTo(Data_9231_0, 0);
                        System.BitConverter.GetBytes((short)1).CopyTo(Data_9231_0, 2);
                        System.BitConverter.GetBytes(scaledata.ID * 100 + scaledata.ID).CopyTo(Data_9231_0, 4);
                        System.BitConverter.GetBytes(condgroup.PluNo).CopyTo(Data_9231_0, 8);
                        continue;
                    }

                    if (j % 20 == 0)
                    {
                        byte[] Data_9234;
                        if (!AssemblyData(Data_9231_0, 1, GetControl(ControlTypeEnum.New), 923, out Data_9234))
                        {
                            return new List<byte[]>();
                        }
                        scaledatas.Add(Data_9234);
                        Data_9231_0 = new byte[164];
                        System.BitConverter.GetBytes((short)(j / 20)).CopyTo(Data_9231_0, 0);
                        System.BitConverter.GetBytes((short)1).CopyTo(Data_9231_0, 2);
                        System.BitConverter.GetBytes(scaledata.ID * 100 + scaledata.ID).CopyTo(Data_9231_0, 4);
                        System.BitConverter.GetBytes(condgroup.PluNo).CopyTo(Data_9231_0, 8);
                    }
                    else
                    {
                        System.BitConverter.GetBytes((short)(j / 20)).CopyTo(Data_9231_0, 0);
                        System.BitConverter.GetBytes((short)1).CopyTo(Data_9231_0, 2);
                        System.BitConverter.GetBytes(scaledata.ID * 100 + scaledata.ID).CopyTo(Data_9231_0, 4 + j %20 * 8);
                        System.BitConverter.GetBytes(condgroup.PluNo).CopyTo(Data_9231_0, 8 + j %20 * 8);
                    }
                }

                if (scaledata.ConditionGroup.Length > 0)      // 最后一块, 满20条也要发出
                {
                    byte[] Data_9231_1;
                    if (!AssemblyData(Data_9231_0, 1, GetControl(ControlTypeEnum.New), 923, out Data_9231_1))
                    {
                        return new List<byte[]>();
                    }
                    scaledatas.Add(Data_9231_1);
                }
            }

            return scaledatas;
        }

        public override byte[] DeleteAll()
        {
            byte[] temp = new byte[52];
            temp.Initialize();
            return temp;
        }
    }
}
