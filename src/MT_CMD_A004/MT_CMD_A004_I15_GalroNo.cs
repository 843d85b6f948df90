/*
 * Serializes a password-type record into the byte block the scale expects, choosing both the block
 * layout and ScaleInfo.CODName from TypeID. ConvertData builds the block. Delete sets the same
 * CODName for the type, marks the command as a MemWrite and returns eight zero bytes. Both methods
 * write to ScaleInfo, and Delete also writes to Command, so each call changes shared state of the
 * converter instance.
 */
namespace GarsaVik.MT_CMD_A004
{
    using MTStdDataExchange;
    using MTStdDataExchange.Entity;
    using System;
    using System.Text;

    internal class MT_CMD_A004_I15_GalroNo : AbstractConvertScaleData<MT_CMD_A004>
    {
        public MT_CMD_A004_I15_GalroNo(MTStdScaleInfo scaleInfo, MTStdCommand command) : base(scaleInfo, command)
        {
        }

        public override byte[] ConvertData(MT_CMD_A004 scaledata, ref TransferDataParams<MT_CMD_A004> transferParam)
        {
            // Only one record is sent per transfer.
            transferParam.MaxDataCount = 1;
            byte[] sourceArray = new byte[8];
            // A null record yields eight zero bytes and leaves CODName unchanged.
            if (scaledata == null)
            {
                return sourceArray;
            }
            switch (scaledata.TypeID)
            {
                case PasswordTypeEnum.Report:
                    ScaleInfo.CODName = "BELVANIA_Report";
                    sourceArray = new byte[4];
                    // The parse result is not checked, so unparsable TypeValue text leaves num at
                    // 0 in every branch; for example, "abc" is sent as 0.
                    int num;
                    int.TryParse(scaledata.TypeValue, out num);
                    // Report layout: the number as a 4-byte integer in machine byte order.
                    BitConverter.GetBytes(num).CopyTo(sourceArray, 0);
                    break;

                case PasswordTypeEnum.Return:
                    ScaleInfo.CODName = "BELVANIA_Return";
                    sourceArray = new byte[6];
                    int.TryParse(scaledata.TypeValue, out num);
                    // Return layout: the decimal digits right-padded with '0' to six characters
                    // and encoded as text; for example, 42 becomes "420000".
                    Encoding.Default.GetBytes(num.ToString().PadRight(6, '0')).CopyTo(sourceArray, 0);
                    break;

                default:
                {
                    ScaleInfo.CODName = "GalroNo";
                    sourceArray = new byte[8];
                    int.TryParse(scaledata.TypeValue, out num);
                    // The default layout stores each of the first six digit characters as a byte
                    // holding its numeric value, not its character code. For example, 42 becomes
                    // "420000" and then bytes 4,2,0,0,0,0, followed by two fixed trailing bytes.
                    string str = num.ToString().PadRight(6, '0');
                    for (int i = 0; i < 6; i++)
                    {
                        sourceArray[i] = Convert.ToByte(str.Substring(i, 1));
                    }
                    sourceArray[6] = 0x84;
                    sourceArray[7] = 0xfc;
                    break;
                }
            }
            return sourceArray;
        }

        public override byte[] Delete(MT_CMD_A004 scaledata, int from, int to)
        {
            byte[] buffer = new byte[8];
            buffer.Initialize();
            // The from and to arguments are not used. The CODName mapping matches ConvertData.
            switch (scaledata.TypeID)
            {
                case PasswordTypeEnum.Report:
                    ScaleInfo.CODName = "BELVANIA_Report";
                    break;

                case PasswordTypeEnum.Return:
                    ScaleInfo.CODName = "BELVANIA_Return";
                    break;

                default:
                    ScaleInfo.CODName = "GalroNo";
                    break;
            }
            this.Command.Control = ControlTypeEnum.MemWrite;
            return buffer;
        }
    }
}
