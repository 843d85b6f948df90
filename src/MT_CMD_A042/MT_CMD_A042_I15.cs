/*
 * Turns a list of special-offer records into an ordered list of framed scale packets. First it
 * clears all A009 special headers and then all A008 special PLU entries. Then, for each offer, it
 * sends one A009 header update followed by one A008 update for each PLU in that offer. The A008
 * and A009 converters are used to build each packet body. AssemblyData frames each body with a
 * control code and the command number looked up in Settings. If any framing fails, the method
 * returns an empty list instead of a partial sequence, so the scale is never sent a clear without
 * the data that should follow it.
 */
using System.Collections.Generic;

namespace GarsaVik.MT_CMD_A042
{
    using MTStdDataExchange.Entity;

    internal class MT_CMD_A042_I15 : AbstractConvertScaleData<MT_CMD_A042>
    {
        public MT_CMD_A042_I15(MTStdScaleInfo scaleInfo, MTStdCommand command)
            : base(scaleInfo, command)
        { }

        /// <summary>
        /// 对数据进行转换
        /// </summary>
        public override List<byte[]> ConvertData(MT_CMD_A042[] lstscaledata, ref TransferDataParams<MT_CMD_A042> transferParam)
        {
            List<byte[]> retBarr = new List<byte[]>();

            GarsaVik.MT_CMD_A008.MT_CMD_A008_I15 cmdA08Deal = new GarsaVik.MT_CMD_A008.MT_CMD_A008_I15(this.ScaleInfo, this.Command);
            GarsaVik.MT_CMD_A009.MT_CMD_A009_I15 cmdA09Deal = new GarsaVik.MT_CMD_A009.MT_CMD_A009_I15(this.ScaleInfo, this.Command);

            // These parameter objects are created once and passed by ref into every conversion
            // call below, so any state a converter stores in them carries over from one record to
            // the next.
            TransferDataParams<MT_CMD_A008> cmdA08Param = new TransferDataParams<MT_CMD_A008>();
            TransferDataParams<MT_CMD_A009> cmdA09Param = new TransferDataParams<MT_CMD_A009>();


            byte[] barrA09Delete;
            ushort cmd = Settings.GetCommand("MT_CMD_A009", ScaleInfo.CODName, "delete", ScaleInfo.ScaleType.ToString());
            // The command number comes from the command type, COD name, action and scale type. The
            // cmd variable is reassigned before each AssemblyData call, so each packet gets the
            // number for its own type and action.
            if (!AssemblyData(cmdA09Deal.DeleteAll(), 1, this.GetControl(ControlTypeEnum.CleanStore), cmd, out barrA09Delete))
            {
                return new List<byte[]>();
            }
            retBarr.Add(barrA09Delete);

            cmd = Settings.GetCommand("MT_CMD_A008", ScaleInfo.CODName, "delete", ScaleInfo.ScaleType.ToString());
            byte[] barrA08Delete;
            if (!AssemblyData(cmdA08Deal.DeleteAll(), 1, this.GetControl(ControlTypeEnum.CleanStore), cmd, out barrA08Delete))
            {
                return new List<byte[]>();
            }
            retBarr.Add(barrA08Delete);

            // Within each offer, its header packet is added before its PLU packets, so the list
            // alternates one A009 packet and then that offer's A008 packets.
            foreach (MT_CMD_A042 scaledata in lstscaledata)
            {
                MT_CMD_A009 cmdA09 = new MT_CMD_A009();

                // The date part of EndDate is combined with the time of day of EndTime. For
                // example, an EndTime of 13:30:00 adds 48600 seconds to midnight of the end date.
                // The start value on the line below is built the same way.
                cmdA09.EndDateTime = scaledata.EndDate.Date.AddSeconds(scaledata.EndTime.TimeOfDay.TotalSeconds);
                cmdA09.SpecialNo = scaledata.SpecialNo;
                cmdA09.SpecialText = scaledata.SpecialText;
                cmdA09.StartDateTime = scaledata.StartDate.Date.AddSeconds(scaledata.StartTime.TimeOfDay.TotalSeconds);
                cmdA09.Status = scaledata.Status;
                byte[] barrA09;
                cmd = Settings.GetCommand("MT_CMD_A009", ScaleInfo.CODName, "update", ScaleInfo.ScaleType.ToString());
                if (!AssemblyData(cmdA09Deal.ConvertData(cmdA09, ref cmdA09Param), 1, this.GetControl(ControlTypeEnum.Update), cmd, out barrA09))
                {
                    return new List<byte[]>();
                }
                retBarr.Add(barrA09);

                foreach (SpecialPluDesc plu in scaledata.SpecialPlu)
                {
                    MT_CMD_A008 cmdA08 = new MT_CMD_A008();
                    cmdA08.DeptNo = plu.DeptNo;
                    cmdA08.PluNo = plu.PluNo;
                    cmdA08.PrevPrice = plu.PrevPrice;
                    // Each PLU entry takes its special number from the enclosing offer, not from
                    // the PLU description, which links it to the header sent just before it.
                    cmdA08.SpecialNo = scaledata.SpecialNo;
                    cmdA08.SpecialPrice = plu.SpecialPrice;
                    cmdA08.SpecialPrice2 = plu.SpecialPrice2;

                    byte[] barrA08;
                    cmd = Settings.GetCommand("MT_CMD_A008", ScaleInfo.CODName, "update", ScaleInfo.ScaleType.ToString());
                    if (!AssemblyData(cmdA08Deal.ConvertData(cmdA08, ref cmdA08Param), 1, this.GetControl(ControlTypeEnum.Update), cmd, out barrA08))
                    {
                        return new List<byte[]>();
                    }

                    retBarr.Add(barrA08);
                }
            }

            return retBarr;
        }
    }
}
