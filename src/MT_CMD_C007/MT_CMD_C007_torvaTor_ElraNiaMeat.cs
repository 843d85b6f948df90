/*
 * Converts a weighing trace record for this scale to and from a 36-byte payload. The layout is ID
 * at 0, Weight at 4, TraceNo text at 8 to 27, the generation date at 28 to 31, and SaleWeight at
 * 32. Reading is paged: each parsed record sets NextData to a record whose ID is one higher, and
 * Finished stays false. A VerifyResult.Finished reply ends the sequence.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Globalization;

using GarsaVik.Communication;

namespace GarsaVik.MT_CMD_C007
{
	using MTStdDataExchange.Entity;

	// 智慧沃圆bTwin
	class MT_CMD_C007_torvaTor_ElraNiaMeat : AbstractConvertScaleData<MT_CMD_C007>
	{
		public MT_CMD_C007_torvaTor_ElraNiaMeat( MTStdScaleInfo scaleInfo, MTStdCommand command )
			: base( scaleInfo, command )
		{
		}

		public override byte[] ConvertData( MT_CMD_C007 scaledata, ref TransferDataParams<MT_CMD_C007> transferParam )
		{
			byte[] datasend = new byte[36];
			transferParam.MaxDataCount = 1;
			if (scaledata == null)
				return datasend;
			BitConverter.GetBytes( scaledata.ID ).CopyTo( datasend, 0 );

			int textlen = scaledata.TraceNo.Length < 20 ? scaledata.TraceNo.Length : 20;
			// The array starts zeroed, so a TraceNo shorter than 20 bytes leaves NUL padding,
			// which the reader trims.
			Encoding.Default.GetBytes( scaledata.TraceNo.Substring( 0, textlen ) ).CopyTo( datasend, 8 );
			// The year is split into its century and its last two digits, so 2023 becomes 20 and
			// 23. Month and day take one byte each.
			datasend[28] = (byte)(scaledata.GenerateTime.Year / 100);
			datasend[29] = (byte)(scaledata.GenerateTime.Year % 100);
			datasend[30] = (byte)scaledata.GenerateTime.Month;
			datasend[31] = (byte)scaledata.GenerateTime.Day;
			// The uint cast stores each scaled weight in 4 bytes, and reading takes the same
			// offsets back with ToInt32.
			BitConverter.GetBytes( (uint)Utility.TransWeight( (double)scaledata.Weight, 10 ) ).CopyTo( datasend, 4 );	      //重量(单位0.1kg)
			BitConverter.GetBytes( (uint)Utility.TransWeight( (double)scaledata.SaleWeight, 10 ) ).CopyTo( datasend, 32 );        //销售重量(单位0.1kg)
			return datasend;
		}

		public override MT_CMD_C007 ConvertData( byte[] scaledata, int size, ref TransferDataParams<MT_CMD_C007> transferParam )
		{
			transferParam.FinishChar = (short)ResponseEnum.NF;
			transferParam.DataLength = 36;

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

			MT_CMD_C007 recv = new MT_CMD_C007();
			// The ID is read from the same offset 0 where ConvertData wrote it.
			recv.ID = BitConverter.ToInt32( recvdata, 0 );
			recv.TraceNo = Encoding.Default.GetString( recvdata, 8, 20 ).Trim( new char[] { '\0' } );
			IFormatProvider format = new CultureInfo( "zh-CN", false );
			// Rebuilds a date string from the four bytes; for example, 20, 23, 5, 7 gives
			// "2023-5-7 00:00:00". It is parsed with the zh-CN culture, and invalid bytes such as
			// a zero month fall back to DateTime.MinValue.
			string strgeneratetime = ((recvdata[28] * 100) + recvdata[29]).ToString() + "-" + recvdata[30] + "-" + recvdata[31];
			strgeneratetime += " 00:00:00";
			DateTime generatetime;
			if( !DateTime.TryParse( strgeneratetime, format, DateTimeStyles.None, out generatetime ) )
				generatetime = DateTime.MinValue;
			recv.GenerateTime = generatetime;
			recv.Weight = Utility.TransWeight( BitConverter.ToInt32( recvdata, 4 ), 10.0 );
			recv.SaleWeight = Utility.TransWeight( BitConverter.ToInt32( recvdata, 32 ), 10.0 );

			// Asking for ID+1 next is what moves the read forward one record at a time.
			transferParam.NextData = new MT_CMD_C007();
			transferParam.NextData.ID = recv.ID + 1;
			transferParam.Finished = false;
			return recv;
		}

		public override byte[] DeleteAll()
		{
			byte[] deletedata = new byte[12];
			deletedata.Initialize();
			return deletedata;
		}
	}
}
