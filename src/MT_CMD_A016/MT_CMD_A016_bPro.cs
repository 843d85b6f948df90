/*
 * Converts the A016 command between object and bytes. The outgoing side packs a Day and a Rep
 * value into a two-byte request, and the incoming side parses a reply into either ticket or label
 * sales totals. Each reply first goes through the base class's VerifyData, which yields the
 * payload in data or reports that the transfer is finished or that the reply is unusable. Byte 0
 * of the payload selects the layout, bytes 1 to 3 hold year, month and day, and the rest is a
 * fixed run of Int32 count and sum pairs read with BitConverter. Money sums are scaled down by the
 * command's DecimalDigits, and weighted counts go through Utility.TransWeight.
 */
using System;
using System.Text;

using MTStdDataExchange.Entity;


namespace GarsaVik.MT_CMD_A016
{
    using MTStdDataExchange.Entity;

    /// <summary>
    /// Converter for the A016 command, built on AbstractConvertScaleData, which supplies VerifyData
    /// and the Command settings used below.
    /// </summary>
    class MT_CMD_A016_bPro : AbstractConvertScaleData<MT_CMD_A016>
    {
        public MT_CMD_A016_bPro(MTStdScaleInfo scaleInfo, MTStdCommand command) : base(scaleInfo, command) { }


        /// <summary>
        /// Builds the request as a two-byte buffer with Day in byte 0 and Rep in byte 1.
        /// </summary>
        public override byte[] ConvertData(MT_CMD_A016 scaledata, ref TransferDataParams<MT_CMD_A016> transferParam)
        {
            byte[] data = new byte[2];

            // A null request still yields two zero bytes rather than null.
            if (scaledata == null)
            {
                return data;
            }

            // Only the first byte of BitConverter's output is kept, which on little-endian
            // machines is the low-order byte. A Day of 300 (0x12C) would be sent as 44 (0x2C), so
            // only values 0 to 255 are sent unchanged.
            data[0] = BitConverter.GetBytes(scaledata.Day)[0];
            data[1] = BitConverter.GetBytes(scaledata.Rep)[0];

            return data;
        }

        /// <summary>
        /// Parses one reply. It returns null with Finished set when VerifyData reports the end, and
        /// null with Finished cleared when the reply is unusable or too short. Otherwise it returns
        /// the parsed totals, leaving Finished false with a fresh NextData.
        /// </summary>
        public override MT_CMD_A016 ConvertData(byte[] scaledata, int size, ref TransferDataParams<MT_CMD_A016> transferParam)
        {
            // The terminator code and expected payload length are stored in transferParam before
            // VerifyData runs, because VerifyData receives the same transferParam by reference.
            transferParam.FinishChar = (short)ResponseEnum.NF; transferParam.DataLength = 104;
            byte[] data; VerifyResult result = this.VerifyData(scaledata, size, out data, ref transferParam);
            // This is the only path here that sets Finished to true, and NextData is cleared so no
            // further request object is offered.
            if (result == VerifyResult.Finished)
            {
                transferParam.NextData = null; transferParam.Finished = true; return null;
            }
            else if (result != VerifyResult.OK)
            {
                // Any other non-OK result ends this call without data but leaves the transfer
                // unfinished.
                transferParam.Finished = false; return null;
            }

            MT_CMD_A016 recvData = new MT_CMD_A016();

            // Ticket is the default layout: if byte 0 is not a defined PaperTypeEnum value, the
            // payload is parsed as a ticket.
            PaperTypeEnum papertype = PaperTypeEnum.Ticket;
            if (Enum.IsDefined(typeof(PaperTypeEnum), data[0]))
            {
                papertype = (PaperTypeEnum)data[0];
            }

            // Both layouts share bytes 0 to 27: type, date, then the ByWeight, ByCount and ByLarge
            // pairs. After that the ticket carries PayType, Printed and NoPrinted pairs that the
            // label lacks, so the later fields sit at different offsets.
            switch (papertype)
            {
                case PaperTypeEnum.Ticket: //小票
                    // The ticket layout ends with the Int32 at offset 184, so 188 bytes are
                    // needed. A shorter payload returns null with Finished false and leaves
                    // NextData as it was.
                    if (data.Length < 188)
                    {
                        transferParam.Finished = false;
                        return null;
                    }

                    recvData.TicketData = new TicketRsp();
                    recvData.TicketData.PaperType = papertype;
                    // Year, month and day are single raw bytes, copied without conversion.
                    recvData.TicketData.Year = data[1];
                    recvData.TicketData.Month = data[2];
                    recvData.TicketData.Day = data[3];
                    recvData.TicketData.Ticket = new TicketsData();
                    recvData.TicketData.Ticket.ByWeight = new SalesData();
                    // Weighted counts are raw Int32 values passed to Utility.TransWeight with a
                    // factor of 10000 rather than used as integers, unlike the counts of the other
                    // pairs.
                    recvData.TicketData.Ticket.ByWeight.Counts = Utility.TransWeight(System.BitConverter.ToInt32(data, 4), 10000d);
                    // Each Sum is the raw Int32 divided, in decimal, by 10 to the power
                    // DecimalDigits. With DecimalDigits 2 a raw 12345 becomes 123.45, and with 0
                    // it stays 12345.
                    recvData.TicketData.Ticket.ByWeight.Sum = (decimal)System.BitConverter.ToInt32(data, 8) / (decimal)Math.Pow(10, this.Command.DecimalDigits);
                    recvData.TicketData.Ticket.ByCount = new SalesData();
                    // Counts outside the weighted pairs are plain Int32 values.
                    recvData.TicketData.Ticket.ByCount.Counts = System.BitConverter.ToInt32(data, 12);
                    recvData.TicketData.Ticket.ByCount.Sum = (decimal)System.BitConverter.ToInt32(data, 16) / (decimal)Math.Pow(10, this.Command.DecimalDigits);
                    recvData.TicketData.Ticket.ByLarge = new SalesData();
                    recvData.TicketData.Ticket.ByLarge.Counts = Utility.TransWeight(System.BitConverter.ToInt32(data, 20), 10000d);
                    recvData.TicketData.Ticket.ByLarge.Sum = (decimal)System.BitConverter.ToInt32(data, 24) / (decimal)Math.Pow(10, this.Command.DecimalDigits);
                    // Four payment pairs occupy offsets 28 to 59, eight bytes each: i = 0 reads 28
                    // and 32, and i = 3 reads 52 and 56.
                    recvData.TicketData.Ticket.PayType = new SalesData[] { new SalesData(), new SalesData(), new SalesData(), new SalesData() };
                    for (int i = 0; i < 4; ++i)
                    {
                        recvData.TicketData.Ticket.PayType[i].Counts = System.BitConverter.ToInt32(data, 28 + i * 8);
                        recvData.TicketData.Ticket.PayType[i].Sum = (decimal)System.BitConverter.ToInt32(data, 32 + i * 8) / (decimal)Math.Pow(10, this.Command.DecimalDigits);
                    }
                    recvData.TicketData.Ticket.Printed = new SalesData();
                    // From offset 60 the pairs continue in eight-byte steps through offset 171, in
                    // the order Printed, NoPrinted, DiscPer, Disc, TotalDiscPer, TotalDisc,
                    // TotalRound, Awards, DrawAwards, PluSales, ModiPrice, NoPluSales, Voids,
                    // Refuses.
                    recvData.TicketData.Ticket.Printed.Counts = System.BitConverter.ToInt32(data, 60);
                    recvData.TicketData.Ticket.Printed.Sum = (decimal)System.BitConverter.ToInt32(data, 64) / (decimal)Math.Pow(10, this.Command.DecimalDigits);
                    recvData.TicketData.Ticket.NoPrinted = new SalesData();
                    recvData.TicketData.Ticket.NoPrinted.Counts = System.BitConverter.ToInt32(data, 68);
                    recvData.TicketData.Ticket.NoPrinted.Sum = (decimal)System.BitConverter.ToInt32(data, 72) / (decimal)Math.Pow(10, this.Command.DecimalDigits);
                    recvData.TicketData.Ticket.DiscPer = new SalesData();
                    recvData.TicketData.Ticket.DiscPer.Counts = System.BitConverter.ToInt32(data, 76);
                    recvData.TicketData.Ticket.DiscPer.Sum = (decimal)System.BitConverter.ToInt32(data, 80) / (decimal)Math.Pow(10, this.Command.DecimalDigits);
                    recvData.TicketData.Ticket.Disc = new SalesData();
                    recvData.TicketData.Ticket.Disc.Counts = System.BitConverter.ToInt32(data, 84);
                    recvData.TicketData.Ticket.Disc.Sum = (decimal)System.BitConverter.ToInt32(data, 88) / (decimal)Math.Pow(10, this.Command.DecimalDigits);
                    recvData.TicketData.Ticket.TotalDiscPer = new SalesData();
                    recvData.TicketData.Ticket.TotalDiscPer.Counts = System.BitConverter.ToInt32(data, 92);
                    recvData.TicketData.Ticket.TotalDiscPer.Sum = (decimal)System.BitConverter.ToInt32(data, 96) / (decimal)Math.Pow(10, this.Command.DecimalDigits);
                    recvData.TicketData.Ticket.TotalDisc = new SalesData();
                    recvData.TicketData.Ticket.TotalDisc.Counts = System.BitConverter.ToInt32(data, 100);
                    recvData.TicketData.Ticket.TotalDisc.Sum = (decimal)System.BitConverter.ToInt32(data, 104) / (decimal)Math.Pow(10, this.Command.DecimalDigits);
                    recvData.TicketData.Ticket.TotalRound = new SalesData();
                    recvData.TicketData.Ticket.TotalRound.Counts = System.BitConverter.ToInt32(data, 108);
                    recvData.TicketData.Ticket.TotalRound.Sum = (decimal)System.BitConverter.ToInt32(data, 112) / (decimal)Math.Pow(10, this.Command.DecimalDigits);
                    recvData.TicketData.Ticket.Awards = new SalesData();
                    recvData.TicketData.Ticket.Awards.Counts = System.BitConverter.ToInt32(data, 116);
                    recvData.TicketData.Ticket.Awards.Sum = (decimal)System.BitConverter.ToInt32(data, 120) / (decimal)Math.Pow(10, this.Command.DecimalDigits);
                    recvData.TicketData.Ticket.DrawAwards = new SalesData();
                    recvData.TicketData.Ticket.DrawAwards.Counts = System.BitConverter.ToInt32(data, 124);
                    recvData.TicketData.Ticket.DrawAwards.Sum = (decimal)System.BitConverter.ToInt32(data, 128) / (decimal)Math.Pow(10, this.Command.DecimalDigits);
                    recvData.TicketData.Ticket.PluSales = new SalesData();
                    recvData.TicketData.Ticket.PluSales.Counts = System.BitConverter.ToInt32(data, 132);
                    recvData.TicketData.Ticket.PluSales.Sum = (decimal)System.BitConverter.ToInt32(data, 136) / (decimal)Math.Pow(10, this.Command.DecimalDigits);
                    recvData.TicketData.Ticket.ModiPrice = new SalesData();
                    recvData.TicketData.Ticket.ModiPrice.Counts = System.BitConverter.ToInt32(data, 140);
                    recvData.TicketData.Ticket.ModiPrice.Sum = (decimal)System.BitConverter.ToInt32(data, 144) / (decimal)Math.Pow(10, this.Command.DecimalDigits);
                    recvData.TicketData.Ticket.NoPluSales = new SalesData();
                    recvData.TicketData.Ticket.NoPluSales.Counts = System.BitConverter.ToInt32(data, 148);
                    recvData.TicketData.Ticket.NoPluSales.Sum = (decimal)System.BitConverter.ToInt32(data, 152) / (decimal)Math.Pow(10, this.Command.DecimalDigits);
                    recvData.TicketData.Ticket.Voids = new SalesData();
                    recvData.TicketData.Ticket.Voids.Counts = System.BitConverter.ToInt32(data, 156);
                    recvData.TicketData.Ticket.Voids.Sum = (decimal)System.BitConverter.ToInt32(data, 160) / (decimal)Math.Pow(10, this.Command.DecimalDigits);
                    recvData.TicketData.Ticket.Refuses = new SalesData();
                    recvData.TicketData.Ticket.Refuses.Counts = System.BitConverter.ToInt32(data, 164);
                    recvData.TicketData.Ticket.Refuses.Sum = (decimal)System.BitConverter.ToInt32(data, 168) / (decimal)Math.Pow(10, this.Command.DecimalDigits);
                    // Taxs and Ticket are single Int32 values with no scaling.
                    recvData.TicketData.Ticket.Taxs = System.BitConverter.ToInt32(data, 172);
                    recvData.TicketData.Ticket.Ticket = System.BitConverter.ToInt32(data, 176);
                    recvData.TicketData.Ticket.PromTotal = new PromData();
                    // PromRat is a four-byte float at offset 180 converted to decimal and not
                    // scaled by DecimalDigits. The PromTotal Sum that follows is scaled like the
                    // other sums.
                    recvData.TicketData.Ticket.PromTotal.PromRat = (decimal)System.BitConverter.ToSingle(data, 180);
                    recvData.TicketData.Ticket.PromTotal.Sum = (decimal)System.BitConverter.ToInt32(data, 184) / (decimal)Math.Pow(10, this.Command.DecimalDigits);

                    break;
                case PaperTypeEnum.Label: //标签
                    // The label layout ends with the Int32 at offset 100, so 104 bytes are needed,
                    // which matches the DataLength given to VerifyData.
                    if (data.Length < 104)
                    {
                        transferParam.Finished = false;
                        return null;
                    }

                    recvData.LabelData = new LabelRsp();
                    recvData.LabelData.PaperType = papertype;
                    recvData.LabelData.Year = data[1];
                    recvData.LabelData.Month = data[2];
                    recvData.LabelData.Day = data[3];
                    recvData.LabelData.Label = new LabelsData();
                    recvData.LabelData.Label.ByWeight = new SalesData();
                    // Same weighted-count handling and same first three pairs as the ticket
                    // layout.
                    recvData.LabelData.Label.ByWeight.Counts = Utility.TransWeight(System.BitConverter.ToInt32(data, 4), 10000d);
                    recvData.LabelData.Label.ByWeight.Sum = (decimal)System.BitConverter.ToInt32(data, 8) / (decimal)Math.Pow(10, this.Command.DecimalDigits);
                    recvData.LabelData.Label.ByCount = new SalesData();
                    recvData.LabelData.Label.ByCount.Counts = System.BitConverter.ToInt32(data, 12);
                    recvData.LabelData.Label.ByCount.Sum = (decimal)System.BitConverter.ToInt32(data, 16) / (decimal)Math.Pow(10, this.Command.DecimalDigits);
                    recvData.LabelData.Label.ByLarge = new SalesData();
                    recvData.LabelData.Label.ByLarge.Counts = Utility.TransWeight(System.BitConverter.ToInt32(data, 20), 10000d);
                    recvData.LabelData.Label.ByLarge.Sum = (decimal)System.BitConverter.ToInt32(data, 24) / (decimal)Math.Pow(10, this.Command.DecimalDigits);
                    // Without payment and printing pairs, the label's DiscPer pair starts at
                    // offset 28, and the remaining pairs run in eight-byte steps to offset 99.
                    recvData.LabelData.Label.DiscPer = new SalesData();
                    recvData.LabelData.Label.DiscPer.Counts = System.BitConverter.ToInt32(data, 28);
                    recvData.LabelData.Label.DiscPer.Sum = (decimal)System.BitConverter.ToInt32(data, 32) / (decimal)Math.Pow(10, this.Command.DecimalDigits);
                    recvData.LabelData.Label.Disc = new SalesData();
                    recvData.LabelData.Label.Disc.Counts = System.BitConverter.ToInt32(data, 36);
                    recvData.LabelData.Label.Disc.Sum = (decimal)System.BitConverter.ToInt32(data, 40) / (decimal)Math.Pow(10, this.Command.DecimalDigits);
                    recvData.LabelData.Label.TotalDiscPer = new SalesData();
                    recvData.LabelData.Label.TotalDiscPer.Counts = System.BitConverter.ToInt32(data, 44);
                    recvData.LabelData.Label.TotalDiscPer.Sum = (decimal)System.BitConverter.ToInt32(data, 48) / (decimal)Math.Pow(10, this.Command.DecimalDigits);
                    recvData.LabelData.Label.TotalDisc = new SalesData();
                    recvData.LabelData.Label.TotalDisc.Counts = System.BitConverter.ToInt32(data, 52);
                    recvData.LabelData.Label.TotalDisc.Sum = (decimal)System.BitConverter.ToInt32(data, 56) / (decimal)Math.Pow(10, this.Command.DecimalDigits);
                    recvData.LabelData.Label.TotalRound = new SalesData();
                    recvData.LabelData.Label.TotalRound.Counts = System.BitConverter.ToInt32(data, 60);
                    recvData.LabelData.Label.TotalRound.Sum = (decimal)System.BitConverter.ToInt32(data, 64) / (decimal)Math.Pow(10, this.Command.DecimalDigits);
                    recvData.LabelData.Label.PluSales = new SalesData();
                    recvData.LabelData.Label.PluSales.Counts = System.BitConverter.ToInt32(data, 68);
                    recvData.LabelData.Label.PluSales.Sum = (decimal)System.BitConverter.ToInt32(data, 72) / (decimal)Math.Pow(10, this.Command.DecimalDigits);
                    recvData.LabelData.Label.ModiPrice = new SalesData();
                    recvData.LabelData.Label.ModiPrice.Counts = System.BitConverter.ToInt32(data, 76);
                    recvData.LabelData.Label.ModiPrice.Sum = (decimal)System.BitConverter.ToInt32(data, 80) / (decimal)Math.Pow(10, this.Command.DecimalDigits);
                    recvData.LabelData.Label.NoPluSales = new SalesData();
                    recvData.LabelData.Label.NoPluSales.Counts = System.BitConverter.ToInt32(data, 84);
                    recvData.LabelData.Label.NoPluSales.Sum = (decimal)System.BitConverter.ToInt32(data, 88) / (decimal)Math.Pow(10, this.Command.DecimalDigits);
                    recvData.LabelData.Label.Voids = new SalesData();
                    recvData.LabelData.Label.Voids.Counts = System.BitConverter.ToInt32(data, 92);
                    recvData.LabelData.Label.Voids.Sum = (decimal)System.BitConverter.ToInt32(data, 96) / (decimal)Math.Pow(10, this.Command.DecimalDigits);
                    // Labels is a plain Int32 count at offset 100.
                    recvData.LabelData.Label.Labels = System.BitConverter.ToInt32(data, 100);
                    break;
                // A defined paper type other than Ticket or Label leaves both TicketData and
                // LabelData unset, yet the empty object is still returned as a success.
                default:
                    break;
            }

            // A fresh MT_CMD_A016 with default fields is offered as the next request and Finished
            // stays false. Only a Finished result from VerifyData sets Finished here.
            transferParam.NextData = new MT_CMD_A016();
            transferParam.Finished = false;

            return recvData;
        }

    }
}
