/*
 * Expands an array of A042 records into an ordered list of framed commands for this scale. The
 * list starts with delete-all frames for A009 and then A008. Each record then adds one A009
 * update, followed by one A008 update per entry in its SpecialPlu. Payloads come from the A008 and
 * A009 converters, and AssemblyData frames each one with a command code looked up in Settings by
 * name, COD name, action and scale type. If any framing fails, an empty list is returned and
 * everything built so far is discarded.
 */
using System.Collections.Generic;

using GarsaVik.Communication;

using GarsaVik.MT_CMD_A009;
using GarsaVik.MT_CMD_A008;

namespace GarsaVik.MT_CMD_A042
{
	using MTStdDataExchange.Entity;

	// 智慧沃圆bTwin
	class MT_CMD_A042_torvaTor : AbstractConvertScaleData<MT_CMD_A042>
	{
		public MT_CMD_A042_torvaTor( MTStdScaleInfo scaleInfo, MTStdCommand command )
			: base( scaleInfo, command )
		{
		}

		public override List<byte[]> ConvertData( MT_CMD_A042[] lstscaledata, ref TransferDataParams<MT_CMD_A042> transferParam )
		{
			List<byte[]> datasendlist = new List<byte[]>();
			MT_CMD_A008_torvaTor cmdBB = new MT_CMD_A008_torvaTor( ScaleInfo, Command );
			MT_CMD_A009_torvaTor cmdBC = new MT_CMD_A009_torvaTor( ScaleInfo, Command );
			// One params object per converter is shared across every update in the loop.
			TransferDataParams<MT_CMD_A008> transferParamA008 = new TransferDataParams<MT_CMD_A008>();
			TransferDataParams<MT_CMD_A009> transferParamA009 = new TransferDataParams<MT_CMD_A009>();
			ushort command;
			byte[] datasend;

			// Both delete-all frames are placed in the list ahead of every update.
			command = Settings.GetCommand( "MT_CMD_A009", ScaleInfo.CODName, "delete", ScaleInfo.ScaleType.ToString() );
			if (!AssemblyData( cmdBC.DeleteAll(), 1, GetControl( ControlTypeEnum.CMD_Delete ), command, out datasend ))
				return new List<byte[]>();
			datasendlist.Add( datasend );

			command = Settings.GetCommand( "MT_CMD_A008", ScaleInfo.CODName, "delete", ScaleInfo.ScaleType.ToString() );
			if (!AssemblyData( cmdBB.DeleteAll(), 1, GetControl( ControlTypeEnum.CMD_Delete ), command, out datasend ))
				return new List<byte[]>();
			datasendlist.Add( datasend );

			foreach (MT_CMD_A042 item in lstscaledata)
			{
				// Each date is combined with the time of day of its time field. For example,
				// EndDate at midnight plus an EndTime of 18:30 gives that day at 18:30:00; any
				// time already on EndDate is kept and added to.
				MT_CMD_A009 bcdata = new MT_CMD_A009()
				{
					EndDateTime = item.EndDate.AddSeconds( item.EndTime.TimeOfDay.TotalSeconds ),
					SpecialNo = item.SpecialNo,
					SpecialText = item.SpecialText,
					StartDateTime = item.StartDate.AddSeconds( item.StartTime.TimeOfDay.TotalSeconds ),
					Status = item.Status,
				};
				command = Settings.GetCommand( "MT_CMD_A009", ScaleInfo.CODName, "update", ScaleInfo.ScaleType.ToString() );
				if (!AssemblyData( cmdBC.ConvertData( bcdata, ref transferParamA009 ),
					1, GetControl( ControlTypeEnum.CMD_Update ), command, out datasend ))
					return new List<byte[]>();
				datasendlist.Add( datasend );

				foreach (SpecialPluDesc special in item.SpecialPlu)
				{
					// SpecialNo comes from the parent record, which ties each A008 line to the
					// A009 frame sent just before it.
					MT_CMD_A008 bbdata = new MT_CMD_A008()
					{
						DeptNo = special.DeptNo,
						PluNo = special.PluNo,
						PrevPrice = special.PrevPrice,
						SpecialNo = item.SpecialNo,
						SpecialPrice = special.SpecialPrice,
						SpecialPrice2 = special.SpecialPrice2
					};
					command = Settings.GetCommand( "MT_CMD_A008", ScaleInfo.CODName, "update", ScaleInfo.ScaleType.ToString() );
					if (!AssemblyData( cmdBB.ConvertData( bbdata, ref transferParamA008 ),
						1, GetControl( ControlTypeEnum.CMD_Update ), command, out datasend ))
						return new List<byte[]>();
					datasendlist.Add( datasend );
				}
			}
			// For two records with 3 and 0 SpecialPlu entries, the list holds 2 deletes + 2 A009
			// updates + 3 A008 updates = 7 frames.
			return datasendlist;
		}
	}
}
