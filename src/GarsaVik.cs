/*
 * Defines the shared contracts for moving data between the host and scales. ITransferScaleData
 * runs one command over an ICommunication link and raises data, completion and error events.
 * IConvertScaleData<T> turns typed records into byte payloads and parses received bytes back into
 * records. IScaleAgent and IScaleAgentEventHandler are the COM-visible entry points and callbacks
 * for outside callers, and ErrorCodeEnum is their error vocabulary. ScaleData_Command_Header is
 * the packed frame header, and ResponseEnum holds the response codes together with masks for the
 * control word.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Json;
using System.Windows.Forms;

using GarsaVik.Communication;
using GarsaVik.MT_CMD_C007;
using GarsaVik.MT_CMD_C006;
using GarsaVik.MT_CMD_A042;
using GarsaVik.MT_CMD_A029;
using GarsaVik.MT_CMD_A005;
using MTStdDataExchange.Entity;
using PRIRONOR.Framework.LogManager;

namespace GarsaVik
{

	#region interface
	internal interface ITransferScaleData
	{
		/// <summary>
		/// The handler types come from TransferDataEventHandler, not from the
		/// ScaleAgentEventHandler delegates declared in the last file.
		/// </summary>
		event TransferDataEventHandler.OnTransferData TransferData;
		event TransferDataEventHandler.OnTransferComplete TransferComplete;
		event TransferDataEventHandler.OnTransferError TransferError;

		ScaleAgentSettings Settings { get; }
		MTStdCommand Command { get; }
		MTStdScaleInfo ScaleInfo { get; }
		ICommunication Comm { get; }

		bool Execute();
	}

	/// <summary>
	/// 传输数据处理
	/// </summary>
	internal interface IConvertScaleData<T> where T : MTStdData
	{
		ScaleAgentSettings Settings { get; set; }
		MTStdCommand Command { get; }
		MTStdScaleInfo ScaleInfo { get; }
		T RecvData { get; }

		/// <summary>
		/// Turns one record into one outgoing payload. transferParam is passed by ref so an
		/// implementation can set fields on it, such as MaxDataCount in the C006 and C007
		/// converters.
		/// </summary>
		byte[] ConvertData( T scaledata, ref TransferDataParams<T> transferParam );
		/// <summary>
		/// Parses one received buffer of size bytes. Implementations return null when there is no
		/// record. They use transferParam.Finished and NextData to say whether another request
		/// should follow.
		/// </summary>
		T ConvertData( byte[] scaledata, int size, ref TransferDataParams<T> transferParam );

		/// <summary>
		/// Builds the payload for deleting the range from..to, while DeleteAll builds the payload
		/// that clears everything.
		/// </summary>
		byte[] Delete( T scaledata, int from, int to );
		byte[] DeleteAll();
		bool DataProcess( T recvData, ref TransferDataParams<T> transferParam );
		List<byte[]> PrepareDeleteData( T recvData );
		bool WriteConvertData( byte[] scaledata, int size, ref T recvData, ref TransferDataParams<T> transferParam );
		/// <summary>
		/// Batch form that returns one framed buffer per command to send, as the A042 converter
		/// does.
		/// </summary>
		List<byte[]> ConvertData( T[] lstscaledata, ref TransferDataParams<T> transferParam );
	}

	#endregion

	#region 触发给外部使用的功能
	/// <summary>
	/// 统一的错误代码,值不能更改，以后只能增加值。
	/// </summary>
	[ComVisible( true )]
	public enum ErrorCodeEnum
	{
		ConnectError = 0x0,

		ScaleTypeError = 0x1,

		ProgramError = 0x2,

		DirectoryError = 0x3,

		FileError = 0x4,

		OutputError = 0x5,
	}

	/// <summary>
	/// The Guid and the DispId values are the binary contract that COM clients bind to, so they
	/// must stay fixed.
	/// </summary>
	[Guid( "B1B11C44-274E-4acf-8BA8-7F7867E1F181" )]
	[ComVisible( true )]
	public interface IScaleAgent
	{
		/// <summary>
		/// COM has no overloading, so each Stop and Run overload carries its own DispId.
		/// </summary>
		[DispId( 0x10000001 )]
		void Stop();
		[DispId( 0x10000002 )]
		void Stop( string scaleID );
		[DispId( 0x10000003 )]
		void Run( bool showWindow );
		[DispId( 0x10000004 )]
		void Run( string input, string output, bool showWindow );
		[DispId( 0x10000005 )]
		void Run();
		[DispId( 0x10000006 )]
		void Run( bool showWindow, bool blocking );
		[DispId( 0x10000007 )]
		void Run( string input, string output, bool showWindow, bool blocking );
		[DispId( 0x10000008 )]
		bool GetResult();
	}

	/// <summary>
	/// Being an IDispatch-only interface lets late-bound clients sink these events, which are
	/// identified by DispIds 1 to 7.
	/// </summary>
	[InterfaceType( ComInterfaceType.InterfaceIsIDispatch )]
	[Guid( "17FD40FE-008E-444a-851D-A4BA802944F1" )]
	[ComVisible( true )]
	public interface IScaleAgentEventHandler
	{
		[DispId( 1 )]
		void PrepareData();
		[DispId( 2 )]
		void TransferComplete();
		[DispId( 3 )]
		void TransferError( ErrorCodeEnum errorcode );
		[DispId( 4 )]
		void ScalePrepareData( string deviceID, string command );
		[DispId( 5 )]
		void ScaleTransferData( string deviceID, string command, int total, int successed, int failed );
		[DispId( 6 )]
		void ScaleTransferComplete( string deviceID, string command, int total, int successed, int failed );
		[DispId( 7 )]
		void ScaleTransferError( string deviceID, string command, ErrorCodeEnum errorcode );
	}
	#endregion // events & enum class

	#region command header
	/// <summary>
	/// Pack = 1 removes padding, so marshalling this struct gives exactly 15 bytes with the fields
	/// in declared order.
	/// </summary>
	[Serializable]
	[StructLayout( LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1 )]
	internal struct ScaleData_Command_Header
	{
		public byte Start;
		public UInt16 TotalLength;
		public UInt16 PageNum;
		public UInt16 PageLength;
		public byte cmdrsp;
		public UInt16 Command;
		public UInt16 Control;
		public UInt16 DepartNo;
		public byte DeviceNo;
	};
	#endregion

	#region command structure

	internal enum ResponseEnum
	{
		/// <summary>
		/// The top nibble of the 16-bit control word carries the response, and bits 4 to 11 carry
		/// the scale type.
		/// </summary>
		MASK_CTRL_RESPONSE = 0xF000,              // 相应掩码
		MASK_CTRL_SCALE_TYPE = 0x0FF0,              // 机型掩码

		OK = 0x0000,
		FNC = -0x1000,     // 功能码超范围
		NFR = -0x2000,     // 数据区量不正确
		FC = -0x3000,      // 数据区校验不正确
		/// <summary>
		/// Cast to short, as the converters do for FinishChar, this is -16384, which has the bit
		/// pattern 0xC000.
		/// </summary>
		NF = -0x4000,      // 无数据
		WK = -0x5000,      // 执行时工作进入非设定方式
		DK = -0x6000,      // 没有方式钥匙
		BP = -0xC000,      // 包头不正确
		GE = -0xD000,      // 接受数据一般错误
		UC = -0xE000,      // 不能接收命令
		UP = -0xF000,      // 不能成功完成处理
		BSY = -0x8000,      // 忙
		ENET = -0x7000,        // 不能打开设备
		ETIMEOUT = -0x9000,    // 通讯超时
		ETYP = -0xB000,        // 文件类型不对
		/// <summary>
		/// Unlike the codes above, which step by 0x1000, these are small negatives.
		/// </summary>
		Err_ZeroLength = -1,        // 空数据
		Err_ACK = -2,	//发送成功后服务器返回确认响应
	}


	#endregion
}
