/*
 * Groups the delegate signatures for agent-level and per-scale events. Their parameters match the
 * methods of IScaleAgentEventHandler one for one.
 */
namespace GarsaVik
{
	public class ScaleAgentEventHandler
	{
		public delegate void OnPrepareData();
		public delegate void OnScalePrepareData( string deviceID, string command );
		public delegate void OnScaleTransferComplete( string deviceID, string command, int total, int successed, int failed );
		public delegate void OnScaleTransferData( string deviceID, string command, int total, int successed, int failed );
		public delegate void OnScaleTransferError( string deviceID, string command, ErrorCodeEnum errorcode );
		public delegate void OnTransferComplete();
		public delegate void OnTransferError( ErrorCodeEnum errorcode );
	}
}
