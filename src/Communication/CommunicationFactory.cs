/*
 * Maps a scale's communication type to an ICommunication: only "TCP", matched ignoring case, gives
 * an object, and any other value, null included, gives null.
 */
namespace GarsaVik.Communication
{
	/// <summary>
	/// 通信工厂: 按秤的通信方式创建通信对象
	/// </summary>
	internal static class CommunicationFactory
	{
		public const string TCP = "TCP";

		/// <summary>
		/// 创建通信对象，不支持的通信方式返回 null
		/// </summary>
		public static ICommunication CreateInstance( string commType )
		{
			if (string.Equals( commType, TCP, System.StringComparison.OrdinalIgnoreCase ))
			{
				return new TcpCommunication();
			}
			return null;
		}
	}
}
