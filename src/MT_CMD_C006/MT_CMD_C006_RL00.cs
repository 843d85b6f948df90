/*
 * Packs a trace record for this scale into a 26-byte payload: DeptNo at offset 0, TraceNo as a
 * 16-bit value at 4, and up to 20 bytes of default-encoded text at 6. Delete payloads are 12
 * bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using GarsaVik.Communication;

namespace GarsaVik.MT_CMD_C006
{
	using MTStdDataExchange.Entity;

	// 紫鑫银球RL00 溯源
	class MT_CMD_C006_RL00 : AbstractConvertScaleData<MT_CMD_C006>
	{
		public MT_CMD_C006_RL00( MTStdScaleInfo scaleInfo, MTStdCommand command )
			: base( scaleInfo, command )
		{
		}

		public override byte[] ConvertData( MT_CMD_C006 scaledata, ref TransferDataParams<MT_CMD_C006> transferParam )
		{
			byte[] datasend = new byte[26];
			// MaxDataCount is set before the null check, so even an empty payload limits the
			// transfer to one record.
			transferParam.MaxDataCount = 1;
			if (scaledata == null)
				return datasend;
			BitConverter.GetBytes( scaledata.DeptNo ).CopyTo( datasend, 0 );
			// The short cast makes TraceNo take 2 bytes here, and values above 32767 wrap. Delete
			// writes TraceNo at its own width.
			BitConverter.GetBytes( (short)scaledata.TraceNo ).CopyTo( datasend, 4 );

			// Capped at 20 characters and then at 20 bytes.
			int textlen = scaledata.TraceText.Length < 20 ? scaledata.TraceText.Length : 20;
			byte[] textBytes = Encoding.Default.GetBytes( scaledata.TraceText.Substring( 0, textlen ) );
			Array.Copy( textBytes, 0, datasend, 6, Math.Min( textBytes.Length, 20 ) );
			return datasend;
		}

		public override byte[] Delete( MT_CMD_C006 scaledata, int from, int to )
		{
			byte[] deletedata = new byte[12];
			// Layout is TraceNo at offset 0, from at 4 and to at 8.
			BitConverter.GetBytes( scaledata.TraceNo ).CopyTo( deletedata, 0 );
			BitConverter.GetBytes( from ).CopyTo( deletedata, 4 );
			BitConverter.GetBytes( to ).CopyTo( deletedata, 8 );
			return deletedata;
		}

		public override byte[] DeleteAll()
		{
			byte[] deletedata = new byte[12];
			deletedata.Initialize();
			return deletedata;
		}
	}
}
