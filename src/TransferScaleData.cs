/*
 * Runs one scale command against one device and reports progress through events. The constructor
 * uses reflection to pick a converter subclass of AbstractConvertScaleData<T>, naming it from the
 * command text, scale type, CODName and format. Execute then dispatches on Command.Control to
 * delete, delete-all, read or update. Each operation loads input records with GetScaleData from an
 * XML file named by MTDataGuid, has the converter encode them, wraps them with AssemblyData and a
 * command code from Settings, and sends them through Transfer over Comm, which retries with a
 * pause. Read and update results are written as XML to the output directory. The retry counters
 * TryTimes and DataErrorTimes are instance state shared by every operation on the same object.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.IO;
using System.Reflection;
using PRIRONOR.Framework.LogManager;
using MTStdDataExchange.Entity;
using MTStdDataExchange.DataInput;
using MTStdDataExchange.DataOutput;
using GarsaVik.Communication;
namespace GarsaVik
{
    /// <summary>
    /// T is the record type the converter encodes and decodes; one instance is built per command
    /// and used for a single Execute call, since the counters and result lists are never cleared
    /// between operations.
    /// </summary>
    internal class TransferScaleData<T> : ITransferScaleData
        where T : MTStdData
    {
        /// <summary>
        /// Attempt limit used in two places: by Transfer against TryTimes, and by the read and
        /// update resend loops against DataErrorTimes.
        /// </summary>
        protected const int RepeatTime = 5;
        /// <summary>
        /// Milliseconds to wait after a failed attempt; a Transfer that uses all five attempts
        /// therefore blocks for about fifteen seconds.
        /// </summary>
        protected const int SleepTime = 3000;
        /// <summary>
        /// Byte ceiling used when deciding whether the per-record update path should send its
        /// current batch before adding another record.
        /// </summary>
        protected const int MaxDataLength = 1000;
        /// <summary>
        /// Upper bound on records per update batch; the converter can impose a lower bound through
        /// TransferDataParams.MaxDataCount.
        /// </summary>
        protected const int MaxDataCount = 8;

        public ScaleAgentSettings Settings { get; private set; }
        public MTStdCommand Command { get; private set; }
        public MTStdScaleInfo ScaleInfo { get; private set; }
        public ICommunication Comm { get; private set; }

        #region Transfer Event

        public event TransferDataEventHandler.OnTransferData TransferData;

        public event TransferDataEventHandler.OnTransferComplete TransferComplete;

        public event TransferDataEventHandler.OnTransferError TransferError;

        #endregion

        /// <summary>
        /// Records that could not be sent during update; when non-empty, OutputErrorData writes
        /// these instead of the successes.
        /// </summary>
        private List<T> _errdataList;
        /// <summary>
        /// Records the converter returned after successful update replies; written only when the
        /// error list is empty.
        /// </summary>
        private List<T> _successdataList;

        /// <summary>
        /// Set by the constructor and null when the converter class cannot be instantiated;
        /// DeleteData, DeleteAll and ReadData return early when it is null.
        /// </summary>
        private AbstractConvertScaleData<T> _convertData;

        /// <summary>
        /// Prefix placed on every log line so entries can be tied to the device and command.
        /// </summary>
        private string _logScale;

        /// <summary>
        /// Counts failed attempts inside Transfer and is reset only after a successful send and
        /// receive. Once it reaches RepeatTime it stays there, so later Transfer calls on the same
        /// instance return false without sending.
        /// </summary>
        private int TryTimes = 0;
        /// <summary>
        /// Counts resend rounds in the read and update loops. Setting it to RepeatTime forces the
        /// shared failure branch after the loop, and it is reset to zero after each round.
        /// </summary>
        private int DataErrorTimes = 0;

        /// <summary>
        /// Returns the result of the chosen operation. Control values not listed return false
        /// without raising any event.
        /// </summary>
        public bool Execute()
        {
            switch (Command.Control)
            {
                case ControlTypeEnum.Delete:
                    return DeleteData();
                case ControlTypeEnum.DeleteAll:
                    return DeleteAll(true);
                case ControlTypeEnum.All:
                case ControlTypeEnum.Date:
                case ControlTypeEnum.Flag1:
                case ControlTypeEnum.Flag2:
                case ControlTypeEnum.UnRead:
                case ControlTypeEnum.GLimitRead:
                    return ReadData();
                case ControlTypeEnum.Update:
                    return UpdateData();
                case ControlTypeEnum.ClearAndUpdate:
                    // Clearing runs DeleteAll with events suppressed and its result ignored, so
                    // only the update's progress and outcome reach listeners.
                    if (Command.IsClearData)
                    {
                        DeleteAll(false);
                    }
                    return UpdateData();
                default:
                    break;
            }
            return false;
        }

        /// <summary>
        /// Builds the log prefix and then resolves the converter class name from most to least
        /// specific. For example, with CommandText "Cmd", a scale type name "Typ", CODName "c1" and
        /// Format "f1", it tries GarsaVik.Cmd.Cmd_Typ_c1_f1, then GarsaVik.Cmd.Cmd_Typ_f1, then
        /// GarsaVik.Cmd.Cmd_Typ_c1, and finally GarsaVik.Cmd.Cmd_Typ.
        /// </summary>
        public TransferScaleData(ScaleAgentSettings settings, MTStdScaleInfo scaleInfo, MTStdCommand command, ICommunication comm)
        {
            Settings = settings;
            ScaleInfo = scaleInfo;
            Command = command;
            Comm = comm;

            _errdataList = new List<T>();
            _successdataList = new List<T>();

            _logScale = "Scale (" + scaleInfo.DeviceID + ") Command = " + command.CommandID + " ";
            TryTimes = 0;
            DataErrorTimes = 0;

            MTLogger.WriteLog(_logScale, LogLevel.Debug);
            MTLogger.WriteLog("Command Text = " + command.CommandText, LogLevel.Debug);
            MTLogger.WriteLog("Command Control = " + command.Control.ToString(), LogLevel.Debug);

            // Get Convert Data Class
            string scaleCommand = command.CommandText + "_" + Settings.ScaleTypeList[ScaleInfo.ScaleType];
            // The scale type's text comes from Settings.ScaleTypeList indexed by
            // ScaleInfo.ScaleType, so that list must contain an entry for this device's type.
            string baseClassName = "GarsaVik."+command.CommandText+"." + scaleCommand;
            string strClassFullName = baseClassName;

            // An empty CODName, or "std" in any letter case, adds no suffix, so standard devices
            // resolve straight to the base or format-specific name.
            if (scaleInfo.CODName != "" && scaleInfo.CODName.ToLower() != "std")
            {
                strClassFullName = strClassFullName + "_" + scaleInfo.CODName;
            }
            if (command.Format != "")
            {
                strClassFullName = strClassFullName + "_" + command.Format;
            }
            // Each fallback level is checked with FindClassName, so a missing specialised
            // converter drops to a less specific one instead of failing.
            if (!FindClassName(strClassFullName))
            {
                strClassFullName = baseClassName;
                if (command.Format != "")
                {
                    strClassFullName = strClassFullName + "_" + command.Format;
                }
                if (!FindClassName(strClassFullName))
                {
                    strClassFullName = baseClassName;
                    if (scaleInfo.CODName != "" && scaleInfo.CODName.ToLower() != "std")
                    {
                        strClassFullName = strClassFullName + "_" + scaleInfo.CODName;
                    }
                    if (!FindClassName(strClassFullName))
                    {
                        // The last fallback rebuilds the base name and is not checked for
                        // existence; if no such class exists, CreateInstance below yields null.
                        strClassFullName = "GarsaVik." + command.CommandText + "." + command.CommandText +
                            "_" + Settings.ScaleTypeList[ScaleInfo.ScaleType];
                    }
                }
            }
            // The converter is created with case-insensitive type lookup, and its constructor
            // receives scaleInfo and command. A found type that does not derive from
            // AbstractConvertScaleData<T> makes the cast throw.
            Assembly assembly = Assembly.Load("GarsaVik");
            _convertData = (AbstractConvertScaleData<T>)assembly.CreateInstance(strClassFullName,
                true, BindingFlags.Default, null, new object[] { scaleInfo, command }, null, null);
            if (_convertData == null)
            {
                MTLogger.WriteLog(_logScale + "Get Convert Data Class Error", LogLevel.Debug);
            }
            else
            {
                // The converter gets the same settings object, so both sides read identical
                // directories and command tables.
                _convertData.Settings = Settings;
            }
        }

        /// <summary>
        /// Scans every type in the GarsaVik assembly and returns true only for a class whose full
        /// name matches exactly, including letter case.
        /// </summary>
        private bool FindClassName(string strClassName)
        {
            Assembly myAssembly = Assembly.Load("GarsaVik");
            Type[] myTypes = myAssembly.GetTypes();
            foreach (Type myType in myTypes)
            {
                if (myType.IsClass)
                {
                    if (myType.FullName == strClassName)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Transfer Data
        /// </summary>
        /// <param name="senddata">the send data</param>
        /// <param name="recvdata">the recv data</param>
        /// <param name="recvsize">the recv data size</param>
        /// <returns></returns>
        protected bool Transfer(byte[] senddata, out byte[] recvdata, out int recvsize)
        {
            // retry time default, RepeatTime
            while (TryTimes < RepeatTime)
            {
                // Each pass is one attempt. A failure in any step increments TryTimes, pauses
                // SleepTime, and tries again until the limit.
                MTLogger.WriteLog(_logScale + "Transfer Times = " + TryTimes.ToString(), LogLevel.Debug);

                // open comm
                if (!Comm.Connected && !Comm.Open(ScaleInfo))
                {
                    // open error,repeat
                    TryTimes++;
                    // sleep a moment
                    Thread.Sleep(SleepTime);
                    continue;
                }

                // The connection is opened only when not already connected. A failed send or
                // receive closes it, so the next pass reopens it before resending the same bytes.
                try
                {
                    // send data to com
                    if (!Comm.SendData(senddata, senddata.Length))
                    {
                        TryTimes++;
                        Comm.Close();
                        Thread.Sleep(SleepTime);
                        continue;
                    }
                    // recv data from com
                    if (!Comm.RecvData(out recvdata, out recvsize))
                    {
                        TryTimes++;
                        Comm.Close();
                        Thread.Sleep(SleepTime);
                        continue;
                    }
                    // 成功之后, 下一次传输重新计算重试次数
                    TryTimes = 0;
                    return true;
                }
                catch (ThreadAbortException)
                {
                    // A thread abort ends the transfer at once, without counting an attempt or
                    // closing the connection.
                    MTLogger.WriteLog(_logScale + "Transfer Stoped", LogLevel.Warning);
                    recvdata = null;
                    recvsize = 0;
                    return false;
                }
                catch (Exception ex)
                {
                    // Any other exception is logged and handled like a failed send: the connection
                    // is closed, the attempt is counted, and the loop waits and retries.
                    MTLogger.WriteLog(_logScale + "Transfer Error", ex, LogLevel.Error);
                    TryTimes++;
                    Comm.Close();
                    Thread.Sleep(SleepTime);
                    continue;
                }
            } // end while

            // over try times
            recvdata = null;
            // All attempts are used up; callers see a null buffer with length zero.
            recvsize = 0;
            return false;
        }

        /// <summary>
        /// Raise Event of TransferData 
        /// </summary>
        /// <param name="total"></param>
        /// <param name="successed"></param>
        /// <param name="failed"></param>
        protected void RaiseTransferData(int total, int successed, int failed)
        {
            // Every progress event carries the shared Command, so listeners can match counts to
            // the command that produced them.
            if (TransferData != null)
                TransferData(Command, total, successed, failed);
        }
        /// <summary>
        /// Raise Event of TransferComplete
        /// </summary>
        /// <param name="total"></param>
        /// <param name="successed"></param>
        /// <param name="failed"></param>
        protected void RaiseTransferComplete(int total, int successed, int failed)
        {
            if (TransferComplete != null)
                TransferComplete(Command, total, successed, failed);
        }
        /// <summary>
        /// Raise Event of TransferError
        /// </summary>
        /// <param name="errorcode"></param>
        protected void RaiseTransferError(ErrorCodeEnum errorcode)
        {
            try
            {
                // For update-type commands the input file is copied to the output directory under
                // the same name, overwriting any existing file. A failed copy is ignored so that
                // the error event is still raised.
                if (Command.Control == ControlTypeEnum.Update || Command.Control == ControlTypeEnum.ClearAndUpdate)
                {
                    File.Copy(Settings.InputDirectory + Command.MTDataGuid + ".xml",
                              Settings.OutputDirectory + Command.MTDataGuid + ".xml", true);
                }
            }
            catch
            {
            }
            if (TransferError != null)
                TransferError(Command, errorcode);
        }

        /// <summary>
        /// Delete the Data
        /// </summary>
        /// <returns></returns>
        protected bool DeleteData()
        {
            // no data, error
            if (_convertData == null)
            {
                // Without a converter nothing can be encoded, so the whole command is reported as
                // a program error.
                RaiseTransferError(ErrorCodeEnum.ProgramError);
                return false;
            }
            // A null list means the input file was missing, unreadable, or not supplied for a
            // delete; this is reported as a file error.
            T[] dataList = GetScaleData();
            if (dataList == null)
            {
                MTLogger.WriteLog(_logScale + "Input File Error", LogLevel.Error);
                RaiseTransferError(ErrorCodeEnum.FileError);
                return false;
            }

            // the list need delete if execute ok and the  MTStdCommand("Control = Delete")
            int failCount = 0;
            int successCount = 0;

            // Records are sent one per packet; each one's success or failure is reported
            // immediately with the full input count as total.
            MTLogger.WriteLog(_logScale + "Scale Data List = " + dataList.Length.ToString(), LogLevel.Debug);

            // every every data
            for (int i = 0; i < dataList.Length; i++)
            {
                // recurd date data
                T recvData = dataList[i];

                // Convert Data
                byte[] convertData;
                try
                {
                    MTLogger.WriteLog(_logScale + "Convert Data", LogLevel.Debug);
                    // The converter encodes a single record for deletion. An exception counts that
                    // record as failed, and the loop moves on to the next.
                    convertData = _convertData.Delete(recvData, 0, 0);
                }
                catch (Exception ex)
                {
                    MTLogger.WriteLog(_logScale + "Convert Data Error", ex, LogLevel.Error);
                    failCount++;
                    RaiseTransferData(dataList.Length, successCount, failCount);
                    continue;
                }

                // Assemble Data
                ushort command = Settings.GetCommand(Command.CommandText, ScaleInfo.CODName, "delete",
                    ScaleInfo.ScaleType.ToString());
                byte[] sendData;
                // The delete command code comes from Settings, keyed by command text, CODName, the
                // literal "delete" and the scale type, and is looked up again for each record.
                MTLogger.WriteLog(_logScale + "Assembly Data", LogLevel.Debug);
                // Each packet declares a record count of one and a control code the converter
                // derives from the command's current Control value.
                if (!_convertData.AssemblyData(convertData, 1, _convertData.GetControl(Command.Control), command, out sendData))
                {
                    // Command is a shared object, so assigning Control here is visible to every
                    // later GetControl call and to any holder of the same command.
                    if (Command.Control != ControlTypeEnum.Delete)
                        Command.Control = ControlTypeEnum.Delete;
                    failCount++;
                    MTLogger.WriteLog(_logScale + "Assembly Data Error", LogLevel.Error);
                    RaiseTransferData(dataList.Length, successCount, failCount);
                    continue;
                }
                if (Command.Control != ControlTypeEnum.Delete)
                    Command.Control = ControlTypeEnum.Delete;

                // send, recurd
                MTLogger.WriteLog(_logScale + "Transfer Data", LogLevel.Debug);
                byte[] recvBytes;
                int recvLength;
                // A transport failure stops the loop and counts every record not yet confirmed as
                // failed. For example, with 10 records and 3 confirmed, failCount becomes 7, which
                // already includes any earlier conversion failures.
                if (!Transfer(sendData, out recvBytes, out recvLength))
                {
                    // the the other data need delete, delete recurd
                    failCount = dataList.Length - successCount;
                    MTLogger.WriteLog(_logScale + "Transfer Data Error", LogLevel.Error);
                    RaiseTransferData(dataList.Length, successCount, failCount);
                    break;
                }
                successCount++;
                RaiseTransferData(dataList.Length, successCount, failCount);
            }
            // Completion is raised even after an early stop, and true is returned; false is
            // returned only when the converter or the input data was missing.
            RaiseTransferComplete(dataList.Length, successCount, failCount);
            return true;
        }

        /// <summary>
        /// Delete all data
        /// </summary>
        /// <returns></returns>
        protected bool DeleteAll(bool events)
        {
            // no Data , error
            if (_convertData == null)
            {
                // With events set to false, as in the clear step of ClearAndUpdate, every event is
                // suppressed, including this program error.
                if (events)
                    RaiseTransferError(ErrorCodeEnum.ProgramError);
                return false;
            }

            int failCount = 0;
            int successCount = 0;

            // Convert Data
            byte[] convertData=null;
            try
            {
                MTLogger.WriteLog(_logScale + "Convert Data", LogLevel.Debug);
                // The converter builds one delete-all request with no input records, so every
                // report here uses a total of one.
                convertData = _convertData.DeleteAll();
            }
            catch (Exception ex)
            {
                MTLogger.WriteLog(_logScale+"Convert Data Error", ex, LogLevel.Error);
                if (events)
                {
                    failCount++;
                    RaiseTransferData(1, successCount, failCount);
                    RaiseTransferComplete(1, successCount, failCount);
                }
                // Conversion, assembly and transfer failures all return true; only a missing
                // converter returns false.
                return true;
            }

            // Assemble Data
            ushort command = Settings.GetCommand(Command.CommandText, ScaleInfo.CODName, "delete",
                ScaleInfo.ScaleType.ToString());
            byte[] sendData;
            MTLogger.WriteLog(_logScale + "Assembly Data", LogLevel.Debug);
            // The control code is taken from DeleteAll explicitly rather than from
            // Command.Control, so the clear step of ClearAndUpdate still sends a delete-all
            // request.
            if (!_convertData.AssemblyData(convertData, 1, _convertData.GetControl(ControlTypeEnum.DeleteAll), command, out sendData))
            {
                MTLogger.WriteLog(_logScale + "Assembly Data Error", LogLevel.Error);
                if (events)
                {
                    failCount++;
                    RaiseTransferData(1, successCount, failCount);
                    RaiseTransferComplete(1, successCount, failCount);
                }
                return true;
            }
            // send, recurd
            MTLogger.WriteLog(_logScale + "Transfer Data", LogLevel.Debug);
            byte[] recvBytes;
            int recvLength;
            if (!Transfer(sendData, out recvBytes, out recvLength))
            {
                MTLogger.WriteLog(_logScale + "Transfer Data Error", LogLevel.Error);
                if (events)
                {
                    failCount++;
                    RaiseTransferData(1, successCount, failCount);
                    RaiseTransferComplete(1, successCount, failCount);
                }
                return true;
            }
            // Success is counted only when events are wanted, because the counts exist only to
            // feed the events.
            if (events)
            {
                successCount++;
                RaiseTransferData(1, successCount, failCount);
                RaiseTransferComplete(1, successCount, failCount);
            }

            return true;
        }

        /// <summary>
        /// Read Data
        /// </summary>
        /// <returns></returns>
        protected bool ReadData()
        {
            // Reads records from the scale. For each input entry, a TransferDataParams object
            // carries state across repeated request and response rounds until the converter sets
            // Finished. Progress totals are passed as zero because the number of records to be
            // read is not known in advance.
            if (_convertData == null)
            {
                RaiseTransferError(ErrorCodeEnum.ProgramError);
                return false;
            }

            // Accumulates every record read across all input entries; it is written to the output
            // file after each save and again at the end.
            List<T> recvList = new List<T>();

            T[] dataList = GetScaleData();
            if (dataList == null)
            {
                MTLogger.WriteLog(_logScale + "Input File Error", LogLevel.Error);
                RaiseTransferError(ErrorCodeEnum.FileError);
                return false;
            }
            int failCount = 0;
            int successCount = 0;
            //  out data MT_CMD_Data<T>
            MT_CMD_Data<T> outMTData = new MT_CMD_Data<T>();

            for (int i = 0; i < dataList.Length; i++)
            {
                // the TransferDataParams record info for communication
                TransferDataParams<T> record = new TransferDataParams<T>();

                // first, we need got a apart data to request data
                T apartRecord = dataList[i];
                // A null entry, such as the single placeholder GetScaleData returns when no GUID
                // is given, leaves NextData at its default value.
                if (apartRecord != null)
                    record.NextData = apartRecord;

                //record exec state
                record.Finished = false;
                // The converter may change record.Control between rounds, and GetControl below
                // reads it instead of the command's value.
                record.Control = Command.Control;

                while (!record.Finished)
                {
                    // Convert Data
                    byte[] convertDataByte = null;
                    try
                    {
                        MTLogger.WriteLog(_logScale + "Convert Data", LogLevel.Debug);
                        // Encodes the next request from NextData. The converter receives record by
                        // reference and may update it, for example to advance NextData or set
                        // Finished.
                        convertDataByte = _convertData.ConvertData(record.NextData,ref record);
                    }
                    catch (Exception ex)
                    {
                        MTLogger.WriteLog(_logScale + "Convert Data Error", ex, LogLevel.Error);
                        failCount++;
                        // A failed request encoding ends this input entry only; the outer loop
                        // moves on to the next entry.
                        RaiseTransferData(0, successCount, failCount);
                        record.Finished = true;
                        continue;
                    }

                    // Assemble Data
                    ushort command = Settings.GetCommand(Command.CommandText, ScaleInfo.CODName, "read",
                        ScaleInfo.ScaleType.ToString());
                    byte[] sendData;
                    MTLogger.WriteLog(_logScale + "Assembly Data", LogLevel.Debug);
                    // Read requests use the "read" command code and a record count of one. An
                    // assembly failure ends this entry in the same way as a conversion failure.
                    if (!_convertData.AssemblyData(convertDataByte, 1, _convertData.GetControl(record.Control), command, out sendData))
                    {
                        failCount++;
                        MTLogger.WriteLog(_logScale + "Assembly Data Error", LogLevel.Error);
                        RaiseTransferData(0, successCount, failCount);
                        record.Finished = true;
                        continue;
                    }

                    #region send data
                    MTLogger.WriteLog(_logScale + "Transfer Data", LogLevel.Debug);
                    // recv data from com
                    while (DataErrorTimes < RepeatTime)
                    {
                        byte[] recvBytes;
                        int recvLength;
                        // A transport failure is counted once and pushes DataErrorTimes to the
                        // limit, so the check after this loop logs it and finishes this entry.
                        if (!Transfer(sendData, out recvBytes, out recvLength))
                        {
                            failCount++;
                            DataErrorTimes = RepeatTime;
                            break;
                        }

                        #region conver the data
                        T recvRecord=null;
                        try
                        {
                            MTLogger.WriteLog(_logScale + "Read Data Convert", LogLevel.Debug);
                            // Decodes the reply. A null result means either no record in this
                            // reply or the end of data, depending on whether the converter set
                            // Finished.
                            recvRecord = _convertData.ConvertData(recvBytes, recvLength,ref  record);
                        }
                        catch (Exception ex)
                        {
                            MTLogger.WriteLog(_logScale + "Read Data Convert Error", ex, LogLevel.Error);
                            failCount++;
                            RaiseTransferData(0, successCount, failCount);
                            record.Finished = true;
                            break;
                        }
                        // When no record came back and the converter signalled the end, any
                        // records it buffered in BuffList are added before leaving the loop.
                        if (recvRecord == null) // no data, thats is no record 
                        {
                            MTLogger.WriteLog(_logScale + "Read Data Null", LogLevel.Debug);
                            if (record.Finished)
                            {
                                if (record.BuffList.Count > 0)
                                {
                                    recvList.AddRange(record.BuffList);
                                }
                                RaiseTransferData(0, successCount, failCount);
                                break;
                            }

                            // No record and not finished: another resend round is counted and the
                            // same request is sent again.
                            MTLogger.WriteLog(_logScale + "Read Data Error Repeat Read", LogLevel.Warning);
                            // no record, or error, repart fro DB
                            DataErrorTimes++;
                        }
                        else
                        {
                            // A decoded record counts as a success before DataProcess runs, so a
                            // record rejected there still appears in the success count.
                            successCount++;
                            RaiseTransferData(0, successCount, failCount);
                            // one recurd ok
                            // first, need udrete record state,if the data err
                            if (!_convertData.DataProcess(recvRecord, ref record))
                            {
                                // When DataProcess returns false, this round ends without saving.
                                // The outer loop then issues a new request unless the converter
                                // has set Finished.
                                break;
                            }

                            // save data to out xml
                            MTLogger.WriteLog(_logScale + "Save Read Data", LogLevel.Debug);
                            // The value saved is record.RecvData as set by the converter, not the
                            // raw decoded record.
                            recvList.Add(record.RecvData);
                            outMTData.Items = recvList.ToArray();
                            // The full list is rewritten after every record, so the output file
                            // reflects all records read so far if the loop stops early.
                            int dataOutputResult = MTStdDataOutput.DataOutput<T>(Settings.OutputDirectory + Command.MTDataGuid + ".xml", outMTData);
                            // A result of zero means the write succeeded. Only then are the
                            // records removed from the scale, so a record is never deleted before
                            // it has been saved.
                            if (dataOutputResult == 0) //ok
                            {
                                MTLogger.WriteLog(_logScale + "Delete Scale Data", LogLevel.Debug);
                                List<byte[]> deleteRecordList = _convertData.
                                    PrepareDeleteData(record.RecvData);
                                foreach (byte[] deleteData in deleteRecordList)
                                {
                                    command = Settings.GetCommand(Command.CommandText, ScaleInfo.CODName,
                                        "delete", ScaleInfo.ScaleType.ToString());
                                    // The converter may split one record's removal into several
                                    // packets. An assembly failure skips that packet, and a
                                    // transport failure abandons the rest; neither changes the
                                    // counts.
                                    if (!_convertData.AssemblyData(deleteData, 1,
                                        _convertData.GetControl(ControlTypeEnum.Delete), command, out sendData))
                                        continue;
                                    if (!Transfer(sendData, out recvBytes, out recvLength))
                                        break;
                                }
                                // One saved record ends this resend loop; the outer loop then
                                // requests the next record with the updated state.
                                break;
                            }
                            else
                            {
                                MTLogger.WriteLog(_logScale + "Output File Error", LogLevel.Debug);
                                // An output write failure aborts the whole read with false and
                                // raises no completion event.
                                RaiseTransferError(ErrorCodeEnum.OutputError);
                                // output file error
                                return false;
                            }
                        }// end if (recvRecord == null)
                        #endregion
                    } // while (DataErrorTimes < RepeatTime)
                    // Reaching the limit, through resends or a transport failure, ends this input
                    // entry.
                    if (DataErrorTimes >= RepeatTime)
                    {
                        MTLogger.WriteLog(_logScale + "Transfer Data Error", LogLevel.Error);
                        RaiseTransferData(0, successCount, failCount);
                        record.Finished = true;
                    }
                    // Reset so the next request round, or the next input entry, starts with a
                    // fresh set of resend attempts.
                    DataErrorTimes = 0;
                    #endregion
                }//end while (!record.Finished)
                MTLogger.WriteLog(_logScale + "Read Data Finished", LogLevel.Debug);
            }

            // When nothing was read, no output file is written at all.
            if (recvList.Count > 0)
            {
                outMTData.Items = recvList.ToArray();
                int dataOutputResult = MTStdDataOutput.DataOutput<T>(Settings.OutputDirectory + Command.MTDataGuid + ".xml", outMTData);
                if (dataOutputResult != 0)
                {
                    MTLogger.WriteLog(_logScale + "Output File Error", LogLevel.Debug);
                    RaiseTransferError(ErrorCodeEnum.OutputError);
                    return false;
                }
            }

            RaiseTransferComplete(0, successCount, failCount);
            return true;
        }

        /// <summary>
        /// Update Data
        /// </summary>
        /// <returns></returns>
        protected bool UpdateData()
        {
            // Sends input records to the scale. If the converter can prepare every packet up
            // front, those packets are sent as they are. Otherwise records are encoded one by one
            // and sent in batches. Successes and failures are collected in the result lists, and
            // OutputErrorData writes them out.
            if (ScaleInfo == null)
            {
                RaiseTransferError(ErrorCodeEnum.ProgramError);
                return false;
            }
            T[] dataList = GetScaleData();
            if (dataList == null)
            {
                MTLogger.WriteLog(_logScale + "Input File Error", LogLevel.Error);
                RaiseTransferError(ErrorCodeEnum.FileError);
                return false;
            }

            MTLogger.WriteLog(_logScale + "Scale Data List = " + dataList.Length.ToString(), LogLevel.Debug);

            // two count
            int failCount = 0;
            int successCount = 0;

            // every data
            List<T> recordList = new List<T>();

            // the byte data list order 0 k, transfer count = k
            List<byte[]> convertList = new List<byte[]>();

            bool needTransfer = false;

            // One TransferDataParams object is shared by every conversion and reply in this
            // update, so state the converter sets on it carries over between batches.
            TransferDataParams<T> record = new TransferDataParams<T>();

            List<byte[]> convertListComplete = new List<byte[]>();

            #region// convert all Data
            try
            {
                MTLogger.WriteLog(_logScale + "Convert Data List", LogLevel.Debug);
                // The converter may return ready packets for the whole list; an empty result
                // selects the per-record batching path below. A null converter makes this call
                // throw, which is handled by the catch below.
                convertListComplete = _convertData.ConvertData(dataList, ref record);
            }
            catch (Exception ex)
            {
                MTLogger.WriteLog(_logScale + "Convert Data List Error", ex, LogLevel.Error);
                // Every input record is counted as failed and written to the output file as an
                // error record; true is still returned.
                failCount += dataList.Length;
                RaiseTransferData(dataList.Length, successCount, failCount);
                AddErrorList(dataList, 0, dataList.Length);
                OutputErrorData();
                RaiseTransferComplete(dataList.Length, successCount, failCount);
                return true;
            }
            
            #endregion

            // convertListComplete.Count = Transfer Times
            if(convertListComplete.Count>0){
                // Each prepared packet is one transfer unit, and progress totals on this path
                // count packets rather than records.
                for (int i = 0; i < convertListComplete.Count; i++)
                {
                    byte[] convertData = convertListComplete[i];

                    // send
                    MTLogger.WriteLog(_logScale + "Transfer Data", LogLevel.Debug);
                    while (DataErrorTimes < RepeatTime)
                    {
                        byte[] recvBytes;
                        int recvLength;
                        // Prepared packets are sent without AssemblyData, so they must already
                        // carry any framing the scale expects.
                        if (!Transfer(convertData, out recvBytes, out recvLength))
                        {
                            DataErrorTimes = RepeatTime;
                            break;
                        }

                        T retData = null;
                        // The converter parses the reply into retData. Returning false with
                        // Finished set stops resending at once; returning false without it counts
                        // another round and resends the packet.
                        if (!_convertData.WriteConvertData(recvBytes, recvLength, ref retData, ref record))
                        {
                            if (record.Finished)
                            {
                                DataErrorTimes = RepeatTime;
                                break;
                            }
                            MTLogger.WriteLog(_logScale + "Update Data Error Repeat Read", LogLevel.Warning);
                            // no record, or error, repart fro DB
                            DataErrorTimes++;
                        }
                        else
                        {
                            // An accepted reply with no record still counts the packet as sent but
                            // adds nothing to the success list.
                            if (retData == null)
                                break;
                            AddSuccessList(retData);
                            break;
                        }
                    } // while (DataErrorTimes < RepeatTime)
                    // On failure, packets not yet confirmed are counted as failed, and the whole
                    // input list goes to the error list. Because the error list now has entries,
                    // OutputErrorData writes those instead of the successes.
                    if (DataErrorTimes >= RepeatTime)
                    {
                        MTLogger.WriteLog(_logScale + "Transfer Data Error", LogLevel.Debug);
                        failCount = convertListComplete.Count - successCount;
                        RaiseTransferData(convertListComplete.Count, successCount, failCount);
                        AddErrorList(dataList, 0, dataList.Length);
                        DataErrorTimes = 0;
                        break;
                    }
                    // RaiseTransferData here uses the packet count as total, while
                    // RaiseTransferComplete at the end reports dataList.Length.
                    successCount++;
                    RaiseTransferData(convertListComplete.Count, successCount, failCount);
                    DataErrorTimes = 0;
                }
            }else{
            #region every data
            // recordList holds the input records in the current batch and convertList holds their
            // encoded forms; both are cleared after every send or failure.
            for (int i = 0; i < dataList.Length; i++)
            {
                // the recurd date data
                T recvData = dataList[i];
                // record list
                recordList.Add(recvData);
                byte[] convertData;
                try
                {
                    MTLogger.WriteLog(_logScale + "Convert Data", LogLevel.Debug);
                    convertData = _convertData.ConvertData(recvData, ref record);
                    convertList.Add(convertData);

                    // send it or not, the send condition:
                    //  1. last data. 2. too long , but it is not happen 3. already eight records
                    needTransfer = (i == dataList.Length - 1) ||
                        (convertData.Length * (convertList.Count + 1) >= MaxDataLength) ||
                        convertList.Count >= record.MaxDataCount || convertList.Count >= MaxDataCount;
                }
                catch (Exception ex)
                {
                    MTLogger.WriteLog(_logScale + "Convert Data Error", ex, LogLevel.Error);
                    // A conversion failure drops the whole pending batch, this record included,
                    // and counts each of its records as failed.
                    failCount += recordList.Count;
                    RaiseTransferData(dataList.Length, successCount, failCount);
                    AddErrorList(recordList);
                    recordList.Clear();
                    convertList.Clear();
                    continue;
                }

                // transfer
                if (needTransfer)
                {
                    needTransfer = false;
                    // packing package
                    byte[] transferData = new byte[convertList.Count * convertList[0].Length];
                    for (int j = 0; j < convertList.Count; j++)
                    {
                        convertList[j].CopyTo(transferData, j * convertList[j].Length);
                    }

                    ushort command = Settings.GetCommand(Command.CommandText, ScaleInfo.CODName, "update",
                        ScaleInfo.ScaleType.ToString());
                    byte[] sendData;
                    MTLogger.WriteLog(_logScale + "Assembly Data", LogLevel.Debug);
                    // The record count in the header is the batch size cast to ushort, and the
                    // control code comes from Command.Control.
                    if (!_convertData.AssemblyData(transferData, (ushort)convertList.Count,
                        _convertData.GetControl(Command.Control), command, out sendData))
                    {
                        // An assembly failure drops this batch only; later records continue with a
                        // new batch.
                        failCount += recordList.Count;
                        MTLogger.WriteLog(_logScale + "Assembly Data Error", LogLevel.Debug);
                        RaiseTransferData(dataList.Length, successCount, failCount);
                        AddErrorList(recordList);
                        recordList.Clear();
                        convertList.Clear();
                        continue;
                    }
                    // send
                    MTLogger.WriteLog(_logScale + "Transfer Data", LogLevel.Debug);
                    while (DataErrorTimes < RepeatTime)
                    {
                        byte[] recvBytes;
                        int recvLength;
                        // Each batch reply goes through WriteConvertData with the same resend
                        // rules as the prepared-packet path above.
                        if (!Transfer(sendData, out recvBytes, out recvLength))
                        {
                            DataErrorTimes = RepeatTime;
                            break;
                        }

                       T retData = null;
                        if (!_convertData.WriteConvertData(recvBytes, recvLength, ref retData, ref record))
                        {
                            if (record.Finished)
                            {
                                DataErrorTimes = RepeatTime;
                                break;
                            }
                            MTLogger.WriteLog(_logScale + "Update Data Error Repeat Read", LogLevel.Warning);
                            // no record, or error, repart fro DB
                            DataErrorTimes++;
                        }
                        else
                        {
                            if (retData == null)
                                break;

                            AddSuccessList(retData);
                            break;
                        }

                    } // while (DataErrorTimes < RepeatTime)
                    // On failure, every record not yet confirmed is counted as failed, and input
                    // records from index i to the end go to the error list before the loop stops.
                    if (DataErrorTimes >= RepeatTime)
                    {
                        MTLogger.WriteLog(_logScale + "Transfer Data Error", LogLevel.Debug);
                        failCount = dataList.Length - successCount;
                        RaiseTransferData(dataList.Length, successCount, failCount);
                        AddErrorList(dataList, i, dataList.Length);
                        recordList.Clear();
                        convertList.Clear();
                        DataErrorTimes = 0;
                        break;
                    }
                    // transfer success
                    successCount += recordList.Count;
                    RaiseTransferData(dataList.Length, successCount, failCount);
                    recordList.Clear();
                    convertList.Clear();
                    DataErrorTimes = 0;
                    }
                } // every data
            #endregion
            }
            // The output file holds the error records if there are any, otherwise the success
            // records, and is not written when both lists are empty.
            OutputErrorData();
            RaiseTransferComplete(dataList.Length, successCount, failCount);
            return true;
        }

        /// <summary>
        /// Both branches write to the same output path that ReadData uses, named by MTDataGuid.
        /// </summary>
        private void OutputErrorData()
        {
            if (_errdataList.Count > 0)
            {
                MT_CMD_Data<T> outData = new MT_CMD_Data<T>();
                outData.Items = _errdataList.ToArray();
                MTStdDataOutput.DataOutput<T>(Settings.OutputDirectory + Command.MTDataGuid + ".xml", outData);
            }
            else if (_successdataList.Count > 0)
            {
                MT_CMD_Data<T> outData = new MT_CMD_Data<T>();
                outData.Items = _successdataList.ToArray();
                MTStdDataOutput.DataOutput<T>(Settings.OutputDirectory + Command.MTDataGuid + ".xml", outData);
            }
        }
        private void AddSuccessList(T data)
        {
            _successdataList.Add(data);
        }
        /// <summary>
        /// Appends a copy of every pending batch record, so clearing recordList afterwards does not
        /// remove them from the error list.
        /// </summary>
        private void AddErrorList(List<T> dataList)
        {
            foreach (T data in dataList)
            {
                _errdataList.Add(data);
            }
        }
        /// <summary>
        /// Adds entries from start inclusive to end exclusive; for example, start 3 and end 5 add
        /// indexes 3 and 4.
        /// </summary>
        private void AddErrorList(T[] dataList, int start, int end)
        {
            for (int i = start; i < end; i++)
            {
                _errdataList.Add(dataList[i]);
            }
        }
        /// <summary>
        /// Returns null when input is required but missing, the file does not exist, or reading
        /// throws. Callers treat null as a file error.
        /// </summary>
        protected T[] GetScaleData()
        {
            try
            {
                // Without a GUID, commands that need input records get null, while read-type
                // commands get a single null entry so the read loop runs exactly once with no
                // starting record.
                if (this.Command.MTDataGuid == "")
                {
                    // Update or Delete need input data
                    if (Command.Control == ControlTypeEnum.Update || Command.Control == ControlTypeEnum.Delete || Command.Control == ControlTypeEnum.ClearAndUpdate)
                    {
                        return null;
                    }
                    T[] dataList = new T[1];
                    dataList[0] = null;

                    return dataList;
                }
                // The directory setting is joined to the file name directly, so it must end with a
                // path separator.
                string dataFilename = Settings.InputDirectory + Command.MTDataGuid + ".xml";
                if (!File.Exists(dataFilename))
                {
                    return null;
                }
                MT_CMD_Data<T> inputMTData = MTStdDataInput.DataInput<T>(dataFilename);
                return inputMTData.Items;
            }
            catch (Exception ex)
            {
                // Parse and I/O errors are logged here and turned into null instead of being
                // thrown.
                MTLogger.WriteLog(_logScale + "GetScaleData Error", ex, LogLevel.Error);
                return null;
            }
        }
    }
}
