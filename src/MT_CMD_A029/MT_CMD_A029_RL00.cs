/*
 * Builds label-format payloads for this scale type. A record becomes 42 bytes, with FormatNo at
 * offset 0 and up to 40 bytes of default-encoded text from offset 2. Range deletes and delete-all
 * use 12-byte payloads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using GarsaVik.Communication;

namespace GarsaVik.MT_CMD_A029
{
	using MTStdDataExchange.Entity;

	// 紫鑫银球RL00 标签
	class MT_CMD_A029_RL00 : AbstractConvertScaleData<MT_CMD_A029>
	{
		public MT_CMD_A029_RL00( MTStdScaleInfo scaleInfo, MTStdCommand command )
			: base( scaleInfo, command )
		{
		}

		public override byte[] ConvertData( MT_CMD_A029 scaledata, ref TransferDataParams<MT_CMD_A029> transferParam )
		{
			byte[] datasend = new byte[42];
			if (scaledata == null)
				return datasend;
			BitConverter.GetBytes( scaledata.FormatNo ).CopyTo( datasend, 0 );

			int textlen = scaledata.FormatText.Length < 40 ? scaledata.FormatText.Length : 40;
			byte[] textBytes = Encoding.Default.GetBytes( scaledata.FormatText.Substring( 0, textlen ) );
			// Text is capped at 40 characters and then at 40 bytes, so multi-byte text is cut at
			// the byte limit.
			Array.Copy( textBytes, 0, datasend, 2, Math.Min( textBytes.Length, 40 ) );
			return datasend;
		}

		public override byte[] Delete( MT_CMD_A029 scaledata, int from, int to )
		{
			// Layout is FormatNo at offset 0, from at 4 and to at 8, each written in
			// BitConverter's machine byte order.
			byte[] deletedata = new byte[12];
			BitConverter.GetBytes( scaledata.FormatNo ).CopyTo( deletedata, 0 );
			BitConverter.GetBytes( from ).CopyTo( deletedata, 4 );
			BitConverter.GetBytes( to ).CopyTo( deletedata, 8 );
			return deletedata;
		}

		/// <summary>
		/// Returns twelve zero bytes, the same size as a range delete.
		/// </summary>
		public override byte[] DeleteAll()
		{
			byte[] deletedata = new byte[12];
			deletedata.Initialize();
			return deletedata;
		}
	}
}
