/*
 * Declares the byte-level link to a scale: open it from the scale's info, send and receive raw
 * buffers, then close and dispose it.
 */
using PRIRONOR.Framework.LogManager;

using MTStdDataExchange.Entity;

namespace GarsaVik.Communication
{
	/// <summary>
	/// 通信接口
	/// </summary>
	internal interface ICommunication
	{
		bool Connected { get; set; }
		bool SendData( byte[] sendbuff, int sendsize );
		bool Open( MTStdScaleInfo scaleInfo );
		bool Close();
		bool RecvData( out byte[] recvbuff, out int recvsize );
		void Dispose();
	}
}
