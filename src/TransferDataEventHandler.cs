/*
 * Declares callback signatures for transfer progress and completion with total, succeeded and
 * failed counts, and for errors with an ErrorCodeEnum.
 */
using MTStdDataExchange.Entity;

namespace GarsaVik
{
	public class TransferDataEventHandler
	{
		public delegate void OnTransferData( MTStdCommand command, int total, int successed, int failed );
		public delegate void OnTransferComplete( MTStdCommand command, int total, int successed, int failed );
		public delegate void OnTransferError( MTStdCommand command, ErrorCodeEnum errorcode );
	}
}
