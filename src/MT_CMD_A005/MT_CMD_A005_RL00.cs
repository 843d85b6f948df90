/*
 * Converts the RunningText record for this scale type to and from a fixed 100-byte payload of
 * system-default-encoded text. A received payload yields at most one record and always ends the
 * transfer.
 */
using System;
using System.Collections.Generic;
using System.Text;

using GarsaVik.Communication;

namespace GarsaVik.MT_CMD_A005
{
	using MTStdDataExchange.Entity;

	// 紫鑫银球RL00 滚动广告
	class MT_CMD_A005_RL00 : AbstractConvertScaleData<MT_CMD_A005>
	{
		public MT_CMD_A005_RL00( MTStdScaleInfo scaleInfo, MTStdCommand command )
			: base( scaleInfo, command )
		{
		}

		public override byte[] ConvertData( MT_CMD_A005 scaledata, ref TransferDataParams<MT_CMD_A005> transferParam )
		{
			// A null record or null text still sends 100 zero bytes.
			byte[] datasend = new byte[100];
			if (scaledata == null || scaledata.RunningText == null)
				return datasend;

			// The text is capped at 100 characters and then at 100 bytes. The second cap matters
			// because multi-byte characters can grow the byte count: 60 two-byte characters make
			// 120 bytes, and only the first 100 are copied.
			int textlen = scaledata.RunningText.Length < 100 ? scaledata.RunningText.Length : 100;
			byte[] textBytes = Encoding.Default.GetBytes( scaledata.RunningText.Substring( 0, textlen ) );
			Array.Copy( textBytes, 0, datasend, 0, Math.Min( textBytes.Length, 100 ) );
			return datasend;
		}

		public override MT_CMD_A005 ConvertData( byte[] scaledata, int size, ref TransferDataParams<MT_CMD_A005> transferParam )
		{
			// FinishChar and DataLength are filled in before transferParam is handed to
			// VerifyData.
			transferParam.FinishChar = (short)ResponseEnum.NF;
			transferParam.DataLength = 100;

			byte[] recvdata;
			VerifyResult iResult = VerifyData( scaledata, size, out recvdata, ref transferParam );
			if( iResult == VerifyResult.Finished )
			{
				transferParam.NextData = null;
				transferParam.Finished = true;
				return null;
			}
			else if( iResult != VerifyResult.OK )
			{
				transferParam.Finished = false;
				return null;
			}

			MT_CMD_A005 recv = new MT_CMD_A005();
			// Exactly 100 bytes are decoded, and NUL padding is stripped from both ends.
			recv.RunningText = Encoding.Default.GetString( recvdata, 0, 100 ).Trim( new char[] { '\0' } );

			// Unlike C007, no follow-up request is set up, so a single record completes the read.
			transferParam.NextData = null;
			transferParam.Finished = true;
			return recv;
		}
	}
}
