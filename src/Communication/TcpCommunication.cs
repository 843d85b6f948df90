/*
 * Wraps a TcpClient so a caller can Open a connection to a scale's NetworkIPAddress and
 * NetworkPort, write request bytes with SendData and read one framed reply with RecvData. Open
 * must succeed first, because SendData and RecvData return false while Connected is false. A
 * timeout in Open or RecvData closes the connection. Close and Dispose reset all state, so Open
 * can be called again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;

using MTStdDataExchange.Entity;

namespace GarsaVik.Communication
{
	/// <summary>
	/// 网络通信: NetworkIPAddress:NetworkPort
	/// </summary>
	internal class TcpCommunication : ICommunication
	{
		private const int ConnectTimeout = 3000;
		private const int RecvTimeout = 5000;

		private TcpClient _client;
		private NetworkStream _stream;

		public bool Connected { get; set; }

		public bool Open( MTStdScaleInfo scaleInfo )
		{
			// Closing first makes a repeated Open drop any earlier client and stream before it
			// builds new ones.
			Close();
			try
			{
				_client = new TcpClient();
				IAsyncResult ar = _client.BeginConnect( scaleInfo.NetworkIPAddress, scaleInfo.NetworkPort, null, null );
				// Waits at most ConnectTimeout ms (3 s) for the asynchronous connect. If it has
				// not finished or did not connect, everything is closed and false is returned
				// instead of blocking.
				if (!ar.AsyncWaitHandle.WaitOne( ConnectTimeout ) || !_client.Connected)
				{
					Close();
					return false;
				}
				_client.EndConnect( ar );
				_stream = _client.GetStream();
				Connected = true;
				return true;
			}
			catch (SocketException)
			{
				Close();
				return false;
			}
		}

		public bool SendData( byte[] sendbuff, int sendsize )
		{
			if (!Connected) { return false; }
			_stream.Write( sendbuff, 0, sendsize );
			return true;
		}

		/// <summary>
		/// 读一个完整的回复: 从第一个 0x02 起 TotalLength + 9 个字节
		/// </summary>
		public bool RecvData( out byte[] recvbuff, out int recvsize )
		{
			recvbuff = new byte[0];
			recvsize = 0;
			if (!Connected) { return false; }
			List<byte> buf = new List<byte>();
			byte[] block = new byte[4096];
			try
			{
				while (true)
				{
					// A reply is complete once the buffer holds, counting from the first 0x02, the
					// two-byte length that follows it plus 9 bytes. For example, 02 05 00 on a
					// little-endian machine needs 5 + 9 = 14 bytes from the 0x02.
					int start = buf.IndexOf( 0x02 );
					if (start >= 0 && buf.Count - start >= 3 &&
						buf.Count - start >= BitConverter.ToUInt16( new byte[] { buf[start + 1], buf[start + 2] }, 0 ) + 9)
					{
						break;
					}
					// 在等待句柄上等待而不是阻塞在 Read 中: 超时关闭连接, 线程仍可被 Abort
					IAsyncResult ar = _stream.BeginRead( block, 0, block.Length, null, null );
					if (!ar.AsyncWaitHandle.WaitOne( RecvTimeout ))
					{
						Close();
						return false;
					}
					int n = _stream.EndRead( ar );
					// A zero-byte read means the remote side closed, and the partly filled buffer
					// is thrown away.
					if (n <= 0) { return false; }
					for (int i = 0; i < n; i++) { buf.Add( block[i] ); }
				}
			}
			catch (IOException)
			{
				return false;
			}
			catch (ObjectDisposedException)
			{
				return false;
			}
			// The whole buffer is returned, including any bytes before the 0x02 and after the
			// frame's end.
			recvbuff = buf.ToArray();
			recvsize = recvbuff.Length;
			return true;
		}

		public bool Close()
		{
			// Clearing Connected first makes SendData and RecvData return false afterwards.
			// Exceptions while closing are ignored, so Close always returns true.
			Connected = false;
			try
			{
				if (_stream != null) { _stream.Close(); }
				if (_client != null) { _client.Close(); }
			}
			catch (Exception)
			{
			}
			_stream = null;
			_client = null;
			return true;
		}

		public void Dispose()
		{
			Close();
		}
	}
}
