/*
 * Runs one scale's data exchange on a dedicated worker thread. If no command file exists for the
 * device ID, the worker checks that the scale can be reached, either by ping or by opening its
 * channel, and writes a one-command result. Otherwise it reads the command file, writes a first
 * response list, opens the channel, asks the scale for its real type and runs one reflected
 * transfer object per command. Every event goes through one ManualResetEvent gate, so Suspend
 * holds the worker at its next gate check and Resume releases it. Execute starts the thread once,
 * and Dispose closes the channel and aborts it.
 */
using System;
using System.IO;
using System.Threading;
using System.Collections.Generic;
using MTStdDataExchange.Entity;
using MTStdDataExchange.DataInput;
using MTStdDataExchange.DataOutput;
using GarsaVik.Communication;

namespace GarsaVik
{
    /// <summary>
    /// Owns one worker thread for one scale. Callers subscribe to the events before calling
    /// Execute, because the worker starts raising them at once.
    /// </summary>
    class TransferThread
    {
        #region Define Events and Delegates

        /// <summary>
        /// Whole-run events. PrepareData fires first. A run that finishes its branch ends with
        /// TransferComplete, and every early exit from DoWork raises TransferError with a reason
        /// code instead.
        /// </summary>
        public delegate void OnPrepareData(TransferThread Transferer, MTStdScaleInfo scaleInfo);
        public event OnPrepareData                          PrepareData;
        public delegate void OnTransferComplete(TransferThread Transferer, MTStdScaleInfo scaleInfo);
        public event OnTransferComplete                     TransferComplete;
        public delegate void OnTransferError(TransferThread Transferer, MTStdScaleInfo scaleInfo, ErrorCodeEnum errorcode);
        public event OnTransferError                        TransferError;

        /// <summary>
        /// Per-command events. In the reachability check they are raised directly with total 1. In
        /// the command-file path ScalePrepareData is raised per command, and the other three are
        /// forwarded from each transfer object by the handlers further down.
        /// </summary>
        public delegate void OnScalePrepareData(TransferThread Transferer, MTStdScaleInfo scaleInfo, MTStdCommand command);
        public event OnScalePrepareData                     ScalePrepareData;
        public delegate void OnScaleTransferData(TransferThread Transferer, MTStdScaleInfo scaleInfo, MTStdCommand command, int total, int successed, int failed);
        public event OnScaleTransferData                    ScaleTransferData;
        public delegate void OnScaleTransferComplete(TransferThread Transferer, MTStdScaleInfo scaleInfo, MTStdCommand command, int total, int successed, int failed);
        public event OnScaleTransferComplete                ScaleTransferComplete;
        public delegate void OnScaleTransferError(TransferThread Transferer, MTStdScaleInfo scaleInfo, MTStdCommand command, ErrorCodeEnum errorcode);
        public event OnScaleTransferError                   ScaleTransferError;
        #endregion 

        /// <summary>
        /// Created in the constructor but not started until Execute, so the null checks in Suspend,
        /// Resume and Execute only guard an instance whose thread was never assigned.
        /// </summary>
        Thread                              _thread;
        MTStdScaleInfo                      _scaleInfo;
        /// <summary>
        /// Holds a channel only while a run uses it. It is set back to null after each Close, so
        /// the catch blocks in DoWork close it at most once, and Dispose closes it only if DoWork
        /// has not nulled it yet.
        /// </summary>
        ICommunication                      _comm;
        /// <summary>
        /// Starts signaled, so the worker runs as soon as it is started. Each Raise method resets
        /// it while a handler runs and sets it again afterwards unless _suspended is true.
        /// </summary>
        ManualResetEvent                    _waitHandle;
        bool                                _suspended;     // 挂起: 事件结束时不再置位 _waitHandle
        /// <summary>
        /// Maps CommandID to command for the current run. RaiseTransferError reads it, so it must
        /// hold the run's commands before any error is reported. In the reachability-check path it
        /// stays empty, so that path copies no data files on error.
        /// </summary>
        Dictionary<string, MTStdCommand>    commandList;
        /// <summary>
        /// Prefix for every log line from this instance, for example "Scale (S01) ".
        /// </summary>
        string                              _logScale;
        ScaleAgentSettings                  _settings;  

        /// <summary>
        /// Copies the creating thread's culture and UI culture to the worker, so number and text
        /// formatting inside DoWork and in event handlers match the caller's thread.
        /// </summary>
        public TransferThread(ScaleAgentSettings settings, MTStdScaleInfo scaleInfo)
        {
            _settings   = settings;
            _scaleInfo  = scaleInfo;
            _logScale   = "Scale (" + _scaleInfo.DeviceID + ") ";
            _waitHandle = new ManualResetEvent(true);
            _thread     = new Thread(new ThreadStart(DoWork));
            _thread.CurrentCulture = Thread.CurrentThread.CurrentCulture;
            _thread.CurrentUICulture=Thread.CurrentThread.CurrentUICulture;
            commandList = new Dictionary<string, MTStdCommand>();
        }

        public MTStdScaleInfo ScaleInfo
        {
            get
            {
                return _scaleInfo;
            }
        }

        /// <summary>
        /// Closes the channel first and then aborts the worker. The abort lands in DoWork's
        /// ThreadAbortException catch, which reports ProgramError. Any exception here, including
        /// one from aborting, is swallowed, so Dispose never throws.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (_comm != null)
                {
                    _comm.Close();
                    Thread.Sleep(100);
                }

                if (_thread != null)
                {
                    _thread.Abort();
                }
                PRIRONOR.Framework.LogManager.MTLogger.WriteLog(_logScale + "Dispose", PRIRONOR.Framework.LogManager.LogLevel.Info);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Sets the flag before resetting the gate. A Raise method already in its finally block
        /// then sees the flag and leaves the gate closed. The worker stops at its next WaitOne, not
        /// in the middle of a step, so a handler that is running finishes first.
        /// </summary>
        public void Suspend()
        {
            if (_thread == null) { return; }
            _suspended = true;
            _waitHandle.Reset();
            PRIRONOR.Framework.LogManager.MTLogger.WriteLog(_logScale + "Suspend", PRIRONOR.Framework.LogManager.LogLevel.Info);
        }
        /// <summary>
        /// Clears the flag before setting the gate, so Raise methods that run after this call
        /// re-open the gate again.
        /// </summary>
        public void Resume()
        {
            if (_thread == null) { return; }
            _suspended = false;
            _waitHandle.Set();
            PRIRONOR.Framework.LogManager.MTLogger.WriteLog(_logScale + "Resume", PRIRONOR.Framework.LogManager.LogLevel.Info);
        }
        /// <summary>
        /// The thread can only be started once; a second call makes Thread.Start throw. The log
        /// lines that follow run on the caller's thread, while the worker may already be raising
        /// events.
        /// </summary>
        public void Execute()
        {
            if (_thread == null) { return; }
            _thread.Start();
            PRIRONOR.Framework.LogManager.MTLogger.WriteLog(_logScale+"Execute", PRIRONOR.Framework.LogManager.LogLevel.Info);
            PRIRONOR.Framework.LogManager.MTLogger.WriteLog("Scale ID = " + _scaleInfo.ScaleID.ToString(), PRIRONOR.Framework.LogManager.LogLevel.Debug);
            PRIRONOR.Framework.LogManager.MTLogger.WriteLog("Scale CommType = " + _scaleInfo.ScaleCommType, PRIRONOR.Framework.LogManager.LogLevel.Debug);
            PRIRONOR.Framework.LogManager.MTLogger.WriteLog("Scale IP = " + _scaleInfo.NetworkIPAddress.ToString() + ":" + _scaleInfo.NetworkPort, PRIRONOR.Framework.LogManager.LogLevel.Info);
            PRIRONOR.Framework.LogManager.MTLogger.WriteLog("Scale CODName = "+_scaleInfo.CODName, PRIRONOR.Framework.LogManager.LogLevel.Info);
            
        }

        /// <summary>
        /// Picks one of two paths by whether "&lt;InputDirectory&gt;&lt;DeviceID&gt;.xml" exists.
        /// Both paths end either in TransferComplete at the bottom or in a RaiseTransferError
        /// followed by return. The outer catches make sure that an abort or an unexpected exception
        /// still closes the channel and reports ProgramError.
        /// </summary>
        private void DoWork()
        {
            try
            {
                // Honors a Suspend made before the thread started.
                _waitHandle.WaitOne();
                RaisePrepareData(this, _scaleInfo);
                // Plain concatenation, so InputDirectory must end with a path separator. For
                // example, "C:\in\" with device "S01" gives "C:\in\S01.xml".
                string filepath = _settings.InputDirectory + _scaleInfo.DeviceID + ".xml";
                // With no command file, the run becomes a reachability check that produces a
                // single synthetic command and its result.
                if (!File.Exists(filepath))
                {
                    // Builds the check command in code. Its new GUID names the result file written
                    // to the output directory below.
                    MTStdCommand command = new MTStdCommand()
                    {
                        CommandID = "MT_CMD_A050_Check",
                        CommandText = "MT_CMD_A050",
                        Control = ControlTypeEnum.C,
                        DecimalDigits = 2,
                        MTDataGuid = Guid.NewGuid().ToString()
                    };
                    RaiseScalePrepareData(this, _scaleInfo, command);

                    MT_CMD_Data<MT_CMD_A050> rsp_logdata = new MT_CMD_Data<MT_CMD_A050>();
                    rsp_logdata.Items = new MT_CMD_A050[1] {
                        new MT_CMD_A050()
                    };
                    rsp_logdata.Items[0].ScaleNo = _scaleInfo.ScaleID;
                    rsp_logdata.Items[0].ScaleType = _scaleInfo.ScaleType;
                    int Succeed = 0;
                    int Failed = 0;
                    // Scale type codes of 9000 and above are checked with an ICMP ping with a 3000
                    // ms timeout. Lower codes are checked by opening the scale's communication
                    // channel.
                    if ((int)_scaleInfo.ScaleType >= 9000)
                    {
                        try
                        {
                            System.Net.NetworkInformation.Ping ping = new System.Net.NetworkInformation.Ping();
                            System.Net.NetworkInformation.PingReply pingresult = ping.Send(_scaleInfo.NetworkIPAddress, 3000);
                            // Records the ping status name, such as "Success" or "TimedOut", as
                            // the result text.
                            rsp_logdata.Items[0].OtherInfo = pingresult.Status.ToString();
                            if (pingresult.Status == System.Net.NetworkInformation.IPStatus.Success)
                            {
                                Succeed = 1;
                                Failed = 0;
                            }
                            else
                            {
                                Succeed = 0;
                                Failed = 1;
                            }
                        }
                        catch (Exception e)
                        {
                            PRIRONOR.Framework.LogManager.MTLogger.WriteLog(_logScale + "Ping Error", e, PRIRONOR.Framework.LogManager.LogLevel.Warning);
                            // A ping that throws ends the run with ProgramError before any result
                            // file is written.
                            RaiseTransferError(this, _scaleInfo, ErrorCodeEnum.ProgramError);
                            return;
                        }
                    }
                    else
                    {
                        _comm = CommunicationFactory.CreateInstance(_scaleInfo.ScaleCommType);
                        if (_comm == null)
                        {
                            PRIRONOR.Framework.LogManager.MTLogger.WriteLog(_logScale + "Comm Instance Error", PRIRONOR.Framework.LogManager.LogLevel.Warning);
                            RaiseTransferError(this, _scaleInfo, ErrorCodeEnum.ProgramError);
                            return;
                        }
                        // A failed open is recorded with the TimedOut status name, so both check
                        // methods report with the same IPStatus names.
                        if (!_comm.Open(_scaleInfo))
                        {
                            Succeed = 0;
                            Failed = 1;
                            rsp_logdata.Items[0].OtherInfo = System.Net.NetworkInformation.IPStatus.TimedOut.ToString();
                        }
                        else
                        {
                            Succeed = 1;
                            Failed = 0;
                            rsp_logdata.Items[0].OtherInfo = System.Net.NetworkInformation.IPStatus.Success.ToString();
                        }
                        // Only whether the channel opens matters here, so it is closed at once.
                        _comm.Close();
                        _comm = null;
                    }
                    // Reports one item with a success/failure split of 1/0 or 0/1.
                    RaiseScaleTransferData(this, _scaleInfo, command, 1, Succeed, Failed);
                    try
                    {
                        // Writes two files: the result data named by the command's GUID, and the
                        // device's command list, which holds just this command.
                        MTStdDataOutput.DataOutput<MT_CMD_A050>(_settings.OutputDirectory + command.MTDataGuid + ".xml", rsp_logdata);
                        string outfile = _settings.OutputDirectory + _scaleInfo.DeviceID + ".xml";
                        MT_CMD_ALL cmd_list = new MT_CMD_ALL();
                        cmd_list.Items = new MTStdCommand[1] { command };
                        MTCommonDataOutput.CommandDataOutput(outfile, cmd_list);
                    }
                    catch (Exception e)
                    {
                        PRIRONOR.Framework.LogManager.MTLogger.WriteLog(_logScale + "Output File Error", e, PRIRONOR.Framework.LogManager.LogLevel.Warning);
                        RaiseTransferError(this, _scaleInfo, ErrorCodeEnum.OutputError);
                        return;
                    }
                    RaiseScaleTransferComplete(this, _scaleInfo, command, 1, Succeed, Failed);
                }
                else
                {
                    if (!Directory.Exists(_settings.InputDirectory))
                    {
                        PRIRONOR.Framework.LogManager.MTLogger.WriteLog(_logScale + "Input Directory is not exist", PRIRONOR.Framework.LogManager.LogLevel.Warning);
                        RaiseTransferError(this, _scaleInfo, ErrorCodeEnum.DirectoryError);
                        return;
                    }
                    #region Read Command File
                    // Replaces the dictionary before reading. From here on RaiseTransferError sees
                    // this run's commands and can copy their data files.
                    commandList = new Dictionary<string, MTStdCommand>();
                    try
                    {
                        MT_CMD_ALL list = MTCommonDataInput.CommandInput(filepath);

                        MTStdCommand[] commands = list.Items;
                        foreach (MTStdCommand command in commands)
                        {
                            // Checks the gate per command, so a Suspend also pauses reading the
                            // list.
                            _waitHandle.WaitOne();
                            // Default ID is CommandText, an underscore and Control. For example,
                            // MT_CMD_A050 with control C gives "MT_CMD_A050_C".
                            string key = command.CommandText + "_" + command.Control;
                            if (command.CommandID == "" || command.CommandID == null)
                            {
                                command.CommandID = key;
                            }
                            // If two commands share an ID, the first one is kept and later ones
                            // are dropped without a log line.
                            if (!commandList.ContainsKey(command.CommandID))
                            {
                                // Only an empty MTDataGuid is replaced with a new GUID.
                                if (command.MTDataGuid == "")
                                {
                                    command.MTDataGuid = Guid.NewGuid().ToString();
                                }
                                commandList.Add(command.CommandID, command);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        PRIRONOR.Framework.LogManager.MTLogger.WriteLog(_logScale + "Input File Error", e, PRIRONOR.Framework.LogManager.LogLevel.Warning);
                        RaiseTransferError(this, _scaleInfo, ErrorCodeEnum.FileError);
                        return;
                    }
                    #endregion
                    PRIRONOR.Framework.LogManager.MTLogger.WriteLog(_logScale + "Command List = " + commandList.Count.ToString(), PRIRONOR.Framework.LogManager.LogLevel.Info);

                    // Announces every command before any file is written or any connection opened.
                    // The same command objects are written to the response file next, so changes a
                    // handler makes to them are carried into it.
                    foreach (string id in commandList.Keys)
                    {
                        MTStdCommand command = commandList[id];
                        RaiseScalePrepareData(this, _scaleInfo, command);
                    }

                    #region 写命令响应文件
                    // The first response file lists every accepted command and is written before
                    // connecting. The second write after the transfers replaces it only if at
                    // least one command produced an output file.
                    try
                    {
                        List<MTStdCommand> outCommandList = new List<MTStdCommand>();
                        foreach (string id in commandList.Keys)
                        {
                            outCommandList.Add(commandList[id]);
                        }
                        if (outCommandList.Count > 0)
                        {
                            string outfile = _settings.OutputDirectory + _scaleInfo.DeviceID + ".xml";
                            MT_CMD_ALL cmd_list = new MT_CMD_ALL();
                            cmd_list.Items = outCommandList.ToArray();
                            MTCommonDataOutput.CommandDataOutput(outfile, cmd_list);
                        }
                    }
                    catch (Exception e)
                    {
                        PRIRONOR.Framework.LogManager.MTLogger.WriteLog(_logScale + "Output File Error", e, PRIRONOR.Framework.LogManager.LogLevel.Warning);
                        // For commands with control A or J, the GUID-named input data file is
                        // copied unchanged to the output directory, overwriting any existing copy.
                        // The same copying is repeated before every early error return below.
                        foreach (string id in commandList.Keys)
                        {
                            if (commandList[id].Control == ControlTypeEnum.A || commandList[id].Control == ControlTypeEnum.J)
                            {
                                if (File.Exists(_settings.InputDirectory + commandList[id].MTDataGuid + ".xml"))
                                {
                                    File.Copy(_settings.InputDirectory + commandList[id].MTDataGuid + ".xml", _settings.OutputDirectory + commandList[id].MTDataGuid + ".xml", true);
                                }
                            }
                        }
                        RaiseTransferError(this, _scaleInfo, ErrorCodeEnum.OutputError);
                        return;
                    }
                    #endregion
                    #region 开始传输数据
                    _comm = CommunicationFactory.CreateInstance(_scaleInfo.ScaleCommType);
                    if (_comm == null)
                    {
                        PRIRONOR.Framework.LogManager.MTLogger.WriteLog(_logScale + "Comm Instance Error", PRIRONOR.Framework.LogManager.LogLevel.Warning);
                        foreach (string id in commandList.Keys)
                        {
                            if (commandList[id].Control == ControlTypeEnum.A || commandList[id].Control == ControlTypeEnum.J)
                            {
                                if (File.Exists(_settings.InputDirectory + commandList[id].MTDataGuid + ".xml"))
                                {
                                    File.Copy(_settings.InputDirectory + commandList[id].MTDataGuid + ".xml", _settings.OutputDirectory + commandList[id].MTDataGuid + ".xml", true);
                                }
                            }
                        }
                        RaiseTransferError(this, _scaleInfo, ErrorCodeEnum.ProgramError);
                        return;
                    }
                    // A failed open is closed and cleared before reporting ConnectError, so the
                    // later catch blocks find no channel left to close.
                    if (!_comm.Open(_scaleInfo))
                    {
                        _comm.Close();
                        _comm = null;
                        foreach (string id in commandList.Keys)
                        {
                            if (commandList[id].Control == ControlTypeEnum.A || commandList[id].Control == ControlTypeEnum.J)
                            {
                                if (File.Exists(_settings.InputDirectory + commandList[id].MTDataGuid + ".xml"))
                                {
                                    File.Copy(_settings.InputDirectory + commandList[id].MTDataGuid + ".xml", _settings.OutputDirectory + commandList[id].MTDataGuid + ".xml", true);
                                }
                            }
                        }
                        RaiseTransferError(this, _scaleInfo, ErrorCodeEnum.ConnectError);
                        return;
                    }
                    // Queries the scale over the open channel. If sending, receiving or decoding
                    // fails, GetScaleType returns the type the scale already had.
                    _scaleInfo.ScaleType = GetScaleType(_scaleInfo);//检测真实的秤型号
                    PRIRONOR.Framework.LogManager.MTLogger.WriteLog(_logScale + "Scale Type = " + _scaleInfo.ScaleType, PRIRONOR.Framework.LogManager.LogLevel.Debug);


                    // The detected type must be listed in the settings' ScaleTypeList. Otherwise
                    // the run ends with ScaleTypeError before any command is transferred.
                    if (!_settings.ScaleTypeList.ContainsKey(_scaleInfo.ScaleType))
                    {
                        _comm.Close();
                        _comm = null;
                        PRIRONOR.Framework.LogManager.MTLogger.WriteLog(_logScale + "ScaleType Error ", PRIRONOR.Framework.LogManager.LogLevel.Warning);
                        foreach (string id in commandList.Keys)
                        {
                            if (commandList[id].Control == ControlTypeEnum.A || commandList[id].Control == ControlTypeEnum.J)
                            {
                                if (File.Exists(_settings.InputDirectory + commandList[id].MTDataGuid + ".xml"))
                                {
                                    File.Copy(_settings.InputDirectory + commandList[id].MTDataGuid + ".xml", _settings.OutputDirectory + commandList[id].MTDataGuid + ".xml", true);
                                }
                            }
                        }
                        RaiseTransferError(this, _scaleInfo, ErrorCodeEnum.ScaleTypeError);
                        return;
                    }
                    _waitHandle.WaitOne();

                    // Every command runs over the same open channel, one after another, with a
                    // gate check before each.
                    foreach (string id in commandList.Keys)
                    {
                        MTStdCommand command = commandList[id];
                        _waitHandle.WaitOne();
                        try
                        {
                            Type transferType = typeof(TransferScaleData<>);
                            // Loads the MTStdDataExchange assembly, creates the entity class named
                            // by CommandText and closes TransferScaleData<T> over its type. If the
                            // name is unknown, CreateInstance gives null, GetType throws, and the
                            // catch below logs it and moves to the next command.
                            transferType = transferType.MakeGenericType(System.Reflection.Assembly.Load("MTStdDataExchange").CreateInstance("MTStdDataExchange.Entity." + command.CommandText).GetType());
                            // Constructor arguments are passed in this order: settings, scale
                            // info, command, channel.
                            ITransferScaleData transferData = Activator.CreateInstance(transferType, new object[] { _settings,
                                                                                                                _scaleInfo,
                                                                                                                command,
                                                                                                                _comm}) as ITransferScaleData;
                            if (transferData == null)
                            {
                                PRIRONOR.Framework.LogManager.MTLogger.WriteLog(_logScale + "Command = " + command.CommandID + " Error", PRIRONOR.Framework.LogManager.LogLevel.Warning);
                                continue;
                            }
                            // The handlers forward this object's events as this class's
                            // per-command events, with this instance and the scale info added.
                            transferData.TransferComplete += new TransferDataEventHandler.OnTransferComplete(transferData_TransferComplete);
                            transferData.TransferData += new TransferDataEventHandler.OnTransferData(transferData_TransferData);
                            transferData.TransferError += new TransferDataEventHandler.OnTransferError(transferData_TransferError);
                            transferData.Execute();
                        }
                        catch (Exception ev)
                        {
                            // A failure in one command is only logged. The loop goes on, and no
                            // whole-run TransferError is raised for it.
                            PRIRONOR.Framework.LogManager.MTLogger.WriteLog(ev.Message, ev, PRIRONOR.Framework.LogManager.LogLevel.Warning);
                        }
                    }
                    _comm.Close();
                    _comm = null;

                    #endregion
                    #region 写命令响应文件
                    // The final response lists only the commands whose GUID-named output file now
                    // exists. If none exists, the list written before connecting stays in place.
                    try
                    {
                        List<MTStdCommand> outCommandList = new List<MTStdCommand>();
                        foreach (string id in commandList.Keys)
                        {
                            if (File.Exists(_settings.OutputDirectory + commandList[id].MTDataGuid + ".xml"))
                            {
                                outCommandList.Add(commandList[id]);
                            }
                        }
                        PRIRONOR.Framework.LogManager.MTLogger.WriteLog(_logScale + "Output Command List = " + outCommandList.Count.ToString(), PRIRONOR.Framework.LogManager.LogLevel.Debug);
                        if (outCommandList.Count > 0)
                        {
                            string outfile = _settings.OutputDirectory + _scaleInfo.DeviceID + ".xml";
                            MT_CMD_ALL cmd_list = new MT_CMD_ALL();
                            cmd_list.Items = outCommandList.ToArray();
                            MTCommonDataOutput.CommandDataOutput(outfile, cmd_list);
                        }
                    }
                    catch (Exception e)
                    {
                        PRIRONOR.Framework.LogManager.MTLogger.WriteLog(_logScale + "Output File Error", e, PRIRONOR.Framework.LogManager.LogLevel.Warning);
                        RaiseTransferError(this, _scaleInfo, ErrorCodeEnum.OutputError);
                        return;
                    }
                    #endregion
                }
            }
            catch (ThreadAbortException ) 
            {
                if (_comm != null)
                {
                    _comm.Close();
                    _comm = null;
                }
                RaiseTransferError(this, _scaleInfo, ErrorCodeEnum.ProgramError);
                return;
            }
            catch (Exception e)
            {
                if (_comm != null)
                {
                    _comm.Close();
                    _comm = null;
                }
                PRIRONOR.Framework.LogManager.MTLogger.WriteLog(_logScale+"Program Error", e, PRIRONOR.Framework.LogManager.LogLevel.Warning);
                RaiseTransferError(this, _scaleInfo, ErrorCodeEnum.ProgramError);
                return;
            }

            // Reached only when neither path returned early.
            RaiseTransferComplete(this, _scaleInfo);
        }

        /// <summary>
        /// Handlers run on whatever thread the transfer object raises its events from. Each
        /// forwards through a Raise method, so it also waits on the gate.
        /// </summary>
        void transferData_TransferError(MTStdCommand command, ErrorCodeEnum errorcode)
        {
            RaiseScaleTransferError(this, _scaleInfo, command, errorcode);
        }

        void transferData_TransferData(MTStdCommand command, int total, int successed, int failed)
        {
            RaiseScaleTransferData(this, _scaleInfo, command, total, successed, failed);
        }

        void transferData_TransferComplete(MTStdCommand command, int total, int successed, int failed)
        {
            RaiseScaleTransferComplete(this, _scaleInfo, command, total, successed, failed);
        }
        /// <summary>
        /// Sends a fixed 23-byte request and decodes the reply with CheckScaleType. A send failure,
        /// a receive failure or an exception keeps the scale's current type, so the caller always
        /// gets a usable value.
        /// </summary>
        private ScaleTypeEnum GetScaleType(MTStdScaleInfo scaleInfo)
        {
            ScaleTypeEnum returnValue = scaleInfo.ScaleType;
            try
            {
                byte[] buf = new byte[] { 0x02, 0x0E,
	                                            0x00, 0x01, 
	                                            0x00, 0x06, 
	                                            0x00, 0x00, 0xEE, 0x00, //A000控制命令
	                                            0xF2, 0x0F,
	                                            0x00,       //秤号:0000
	                                            0x00, 0x00, 
	                                            0x00, 0x00, 0x00, 0x00, 0x00, 0x00,//秤类型： A03 获取秤巡检状态 
	                                            0xCF,0xBB};
                // The CRC comes from Utility.CalcCRC16, starting at offset 1. Its two bytes
                // replace the last two bytes of the frame.
                ushort ret = Utility.CalcCRC16(buf, 1, buf.Length - 2);
                // BitConverter uses host byte order. On a little-endian host a CRC of 0x1234 gives
                // {0x34, 0x12}, so the next two lines store 0x12 at index 21 and 0x34 at index 22,
                // high byte first.
                byte[] crcbuf = BitConverter.GetBytes(ret);
                buf[21] = crcbuf[1];
                buf[22] = crcbuf[0];
                #region 写数据
                // Sends exactly the 23 bytes of the frame.
                if (!_comm.SendData(buf, 23))
                {
                    return returnValue;
                }
                #endregion
                #region 读回复数据
                byte[] recvbuf;
                int bufsize;
                if (!_comm.RecvData(out recvbuf, out bufsize))
                {
                    return returnValue;
                }
                #endregion
                returnValue = CheckScaleType(recvbuf, bufsize, scaleInfo.ScaleType);
            }
            catch (Exception e)
            {
                PRIRONOR.Framework.LogManager.MTLogger.WriteLog(_logScale + "Check Scale Type Error", e, PRIRONOR.Framework.LogManager.LogLevel.Warning);
            }
            return returnValue;
        }

        /// <summary>
        /// Validates the reply step by step and returns the passed-in type at the first check that
        /// fails. The reply must be at least bufsize long and start with 0x66. The frame starts at
        /// the first 0x02, and at least 15 bytes must follow it. A nonzero control word read at
        /// offset 10 from that start is masked and shifted right 4 bits, and the result is used
        /// only if ScaleTypeEnum defines it.
        /// </summary>
        private ScaleTypeEnum CheckScaleType(byte[] recvbuf, int bufsize, ScaleTypeEnum scaleType)
        {
            ScaleTypeEnum returnType = scaleType;
            try
            {
                if (recvbuf.Length < bufsize) { return returnType; }
                if (recvbuf[0] != 0x66) { return returnType; }
                //因有对方的原因，前面可能有不应该有的字节。这里手机类型0x99之前有0x00，导致返回数据错位
                int beginPosition = 0;
                // If no 0x02 appears within bufsize, beginPosition ends equal to bufsize, and the
                // length check below usually rejects the reply.
                for (; beginPosition < bufsize && recvbuf[beginPosition] != 0x02; beginPosition++)
                {
                }
                if (recvbuf.Length - beginPosition < 15) { return returnType; }
                // Read in host byte order from frame bytes 10 and 11.
                ushort control = BitConverter.ToUInt16(recvbuf, 10 + beginPosition);
                if (control == 0) { return returnType; }
                // For example, if masking leaves 0x0120, shifting right by 4 gives 0x12, which is
                // 18.
                ushort scaleTypeCode = (ushort)((control & (int)ResponseEnum.MASK_CTRL_SCALE_TYPE) >> 4);
                if (Enum.IsDefined(typeof(ScaleTypeEnum), scaleTypeCode))
                {
                    returnType = (ScaleTypeEnum)scaleTypeCode;
                }

            }
            catch (Exception e)
            {
                PRIRONOR.Framework.LogManager.MTLogger.WriteLog(_logScale + "Check Scale Type Error", e, PRIRONOR.Framework.LogManager.LogLevel.Warning);
            }
            return returnType;
        }

        #region Raise Events and Delegates
        /// <summary>
        /// Every Raise method follows one pattern. It waits on the gate, closes it while logging
        /// and calling handlers, and swallows handler exceptions so a subscriber cannot end the
        /// run. In finally it re-opens the gate unless suspended, then sleeps 1 ms. A handler that
        /// calls Suspend therefore leaves the gate closed until Resume.
        /// </summary>
        private void RaiseScaleTransferData(TransferThread Transferer, MTStdScaleInfo scaleInfo, MTStdCommand command, int total, int successed, int failed)
        {
            try
            {
                _waitHandle.WaitOne();
                // While the gate is reset, any other WaitOne caller blocks until the handler
                // returns. A handler that makes this instance raise another event on the same
                // thread would block at that event's WaitOne.
                _waitHandle.Reset();
                string logMessage = "Scale (" + scaleInfo.DeviceID + ") " + "Command = " + command.CommandID + " Total = " + total.ToString() + " Succeed = " + successed.ToString() + " Failed = " + failed.ToString();
                PRIRONOR.Framework.LogManager.MTLogger.WriteLog(logMessage, PRIRONOR.Framework.LogManager.LogLevel.Debug);
                if (ScaleTransferData != null)
                {
                    ScaleTransferData(Transferer, scaleInfo, command, total, successed, failed);
                }
            }
            catch (Exception ) 
            {
            }
            finally
            {
                if (!_suspended)
                    _waitHandle.Set();
                // Sleeping 1 ms yields the processor after each event, whether or not the gate was
                // re-opened.
                Thread.Sleep(1);
            }
        }
        /// <summary>
        /// The same gate pattern as RaiseScaleTransferData; it logs at Info level.
        /// </summary>
        private void RaiseScalePrepareData(TransferThread Transferer, MTStdScaleInfo scaleInfo, MTStdCommand command)
        {
            try
            {
                _waitHandle.WaitOne();
                _waitHandle.Reset();
                string logMessage = "Scale (" + scaleInfo.DeviceID + ") " + "Command = " + command.CommandID + " PrepareData";
                PRIRONOR.Framework.LogManager.MTLogger.WriteLog(logMessage, PRIRONOR.Framework.LogManager.LogLevel.Info);
                if (ScalePrepareData != null)
                {
                    ScalePrepareData(Transferer, scaleInfo, command);
                }
            }
            catch (Exception )
            {
            }
            finally
            {
                if (!_suspended)
                    _waitHandle.Set();
                Thread.Sleep(1);
            }
        }
        /// <summary>
        /// The same gate pattern; it reports the final counts for one command.
        /// </summary>
        private void RaiseScaleTransferComplete(TransferThread Transferer, MTStdScaleInfo scaleInfo, MTStdCommand command, int total, int successed, int failed)
        {
            try
            {
                _waitHandle.WaitOne();
                _waitHandle.Reset();
                string logMessage = "Scale (" + scaleInfo.DeviceID + ") " + "Command = " + command.CommandID + " Transfer Complete,Total = " + total.ToString() + " Succeed = " + successed.ToString() + ",Failed = " + failed.ToString();
                PRIRONOR.Framework.LogManager.MTLogger.WriteLog(logMessage, PRIRONOR.Framework.LogManager.LogLevel.Info);
                if (ScaleTransferComplete != null)
                {
                    ScaleTransferComplete(Transferer, scaleInfo, command, total, successed, failed);
                }
            }
            catch (Exception )
            {
            }
            finally
            {
                if (!_suspended)
                    _waitHandle.Set();
                Thread.Sleep(1);
            }
        }
        /// <summary>
        /// The same gate pattern; it reports a per-command error code without ending the run.
        /// </summary>
        private void RaiseScaleTransferError(TransferThread Transferer, MTStdScaleInfo scaleInfo, MTStdCommand command, ErrorCodeEnum errorcode)
        {
            try
            {
                _waitHandle.WaitOne();
                _waitHandle.Reset();
                string logMessage = "Scale (" + scaleInfo.DeviceID + ") " + "Command = "  + command.CommandID+ " Error=" + errorcode.ToString();
                PRIRONOR.Framework.LogManager.MTLogger.WriteLog(logMessage, PRIRONOR.Framework.LogManager.LogLevel.Warning);
                if (ScaleTransferError != null)
                {
                    ScaleTransferError(Transferer, scaleInfo, command, errorcode);
                }
            }
            catch (Exception ) 
            {
            }
            finally
            {
                if (!_suspended)
                    _waitHandle.Set();
                Thread.Sleep(1);
            }
        }
        /// <summary>
        /// The same gate pattern; the first event of every run.
        /// </summary>
        private void RaisePrepareData(TransferThread Transferer, MTStdScaleInfo scaleInfo)
        {
            try
            {
                _waitHandle.WaitOne();
                _waitHandle.Reset();
                string logMessage = "Scale (" + scaleInfo.DeviceID + ") " + "PrepareData";
                PRIRONOR.Framework.LogManager.MTLogger.WriteLog(logMessage, PRIRONOR.Framework.LogManager.LogLevel.Info);
                if (PrepareData != null)
                {
                    PrepareData(Transferer, scaleInfo);
                }
            }
            catch (Exception )
            {
            }
            finally
            {
                if (!_suspended)
                    _waitHandle.Set();
                Thread.Sleep(1);
            }
        }
        /// <summary>
        /// The same gate pattern; raised only after DoWork finishes a path with no early return.
        /// </summary>
        private void RaiseTransferComplete(TransferThread Transferer, MTStdScaleInfo scaleInfo)
        {
            try
            {
                _waitHandle.WaitOne();
                _waitHandle.Reset();
                string logMessage = "Scale (" + scaleInfo.DeviceID + ") " + "Transfer Complete";
                PRIRONOR.Framework.LogManager.MTLogger.WriteLog(logMessage, PRIRONOR.Framework.LogManager.LogLevel.Info);
                if (TransferComplete != null)
                {
                    TransferComplete(Transferer, scaleInfo);
                }
            }
            catch (Exception )
            {
            }
            finally
            {
                if (!_suspended)
                    _waitHandle.Set();
                Thread.Sleep(1);
            }
        }
        /// <summary>
        /// Before notifying, it copies each A or J command's GUID-named input file to the output
        /// directory and writes the device command list with those commands. Any file error is
        /// swallowed. The event still fires, and the gate is re-opened in the final finally block.
        /// </summary>
        private void RaiseTransferError(TransferThread Transferer, MTStdScaleInfo scaleInfo, ErrorCodeEnum errorcode)
        {
            try
            {
                _waitHandle.WaitOne();
                _waitHandle.Reset();
                List<MTStdCommand> outCommandList = new List<MTStdCommand>();
                foreach (string id in commandList.Keys)
                {
                    MTStdCommand command = commandList[id];
                    if ((command.Control == ControlTypeEnum.A || command.Control == ControlTypeEnum.J) && File.Exists(_settings.InputDirectory + command.MTDataGuid + ".xml"))
                    {
                        File.Copy(_settings.InputDirectory + command.MTDataGuid + ".xml", _settings.OutputDirectory + command.MTDataGuid + ".xml", true);
                        outCommandList.Add(command);
                    }
                    // Rewritten after each command once the list is non-empty, so the last write
                    // lists every command copied so far.
                    if (outCommandList.Count > 0)
                    {
                        string outfile = _settings.OutputDirectory + _scaleInfo.DeviceID + ".xml";
                        MT_CMD_ALL cmd_list = new MT_CMD_ALL();
                        cmd_list.Items = outCommandList.ToArray();
                        MTCommonDataOutput.CommandDataOutput(outfile, cmd_list);
                    }
                }
            }
            catch (Exception ) 
            { 
            }
            // Runs between the two try blocks, while the gate is still closed.
            string logMessage = "Scale (" + scaleInfo.DeviceID + ") " + "Error=" + errorcode.ToString();
            PRIRONOR.Framework.LogManager.MTLogger.WriteLog(logMessage, PRIRONOR.Framework.LogManager.LogLevel.Warning);
            try
            {
                if (TransferError != null)
                {
                    TransferError(Transferer, scaleInfo, errorcode);
                }
            }
            catch (Exception ) 
            { 
            }
            finally
            {
                if (!_suspended)
                    _waitHandle.Set();
                Thread.Sleep(1);
            }
        }
        #endregion 
    }
}
