/*
 * Runs a scale data transfer as a COM-visible agent. Run records the input and output list paths,
 * checks the directories, optionally creates a progress window and starts DoWork on a new thread.
 * DoWork reads the scale list, copies it to the output path, and starts one TransferThread for
 * each distinct DeviceID, wiring that thread's events to the handlers here. Those handlers, the
 * window's stop callbacks and the public Stop methods all serialize on _waitHandle. They update
 * the progress window and re-raise the events to COM clients, with "ALL" standing for a missing
 * command. When completethread reaches totalthread, the per-device output files that exist are
 * merged into the output list and TransferComplete fires. isSuccess, read by GetResult, is cleared
 * by any error, any stop and any command that reports failures.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Threading;
using System.Runtime.InteropServices;
using MTStdDataExchange;
using MTStdDataExchange.Entity;
using MTStdDataExchange.DataInput;
using MTStdDataExchange.DataOutput;
using System.Reflection;
using PRIRONOR.Framework.LogManager;

namespace GarsaVik
{
    /// <summary>
    /// Exposed to COM with no generated class interface, so clients call it through IScaleAgent and
    /// receive the events declared by IScaleAgentEventHandler.
    /// </summary>
    [ComVisible(true),
    Guid("4EF5E861-875C-41b6-93E8-7C754331395F"),
    ClassInterface(ClassInterfaceType.None),
    ComSourceInterfaces(typeof(IScaleAgentEventHandler))]
    public class ScaleAgent : IScaleAgent
    {
        private const int MaxScaleCounts = 10;
        /// <summary>
        /// Per-scale events carry the DeviceID and a command ID, which is "ALL" when the
        /// notification covers the whole device rather than one command.
        /// </summary>
        public event ScaleAgentEventHandler.OnScaleTransferData ScaleTransferData;
        public event ScaleAgentEventHandler.OnScalePrepareData ScalePrepareData;
        public event ScaleAgentEventHandler.OnScaleTransferComplete ScaleTransferComplete;
        public event ScaleAgentEventHandler.OnScaleTransferError ScaleTransferError;

        /// <summary>
        /// Run-level events. TransferError also fires when Run finds no input directory, when
        /// DoWork throws, or when a TransferComplete subscriber throws.
        /// </summary>
        public event ScaleAgentEventHandler.OnTransferComplete TransferComplete;
        public event ScaleAgentEventHandler.OnTransferError TransferError;
        public event ScaleAgentEventHandler.OnPrepareData PrepareData;

        private FrmProgress _frmProgress;
        /// <summary>
        /// Holds one TransferThread per distinct DeviceID of the current run. DoWork replaces the
        /// list at the start of a run, and Stop() swaps in an empty one.
        /// </summary>
        private List<TransferThread> _threadList;
        /// <summary>
        /// Scales whose per-device XML file existed when their thread finished.
        /// RaiseTransferComplete writes these out as the merged list.
        /// </summary>
        private List<MTStdScaleInfo> _scaleList;

        /// <summary>
        /// Used as a mutual-exclusion gate rather than as a signal. It starts signaled, WaitOne
        /// admits one caller and leaves it unsignaled, and Set lets the next caller in. Every
        /// handler and stop path brackets its work this way, so the counters, the lists and the
        /// window are touched by one thread at a time.
        /// </summary>
        private AutoResetEvent _waitHandle;

        /// <summary>
        /// completethread counts threads that reported TransferComplete or TransferError, and
        /// totalthread counts threads started. DoWork resets both for each run.
        /// </summary>
        private int completethread = 0;
        private int totalthread = 0;
        /// <summary>
        /// Overall outcome for GetResult. Only Run sets it back to true; everything else can only
        /// keep it or clear it.
        /// </summary>
        private bool isSuccess = true;

        public ScaleAgent()
        {
            _settings = new ScaleAgentSettings();
            _threadList = new List<TransferThread>();
            _scaleList = new List<MTStdScaleInfo>();

            // Starts signaled so that the first handler or stop call can pass the gate.
            _waitHandle = new AutoResetEvent(true);
        }

        #region 界面事件

        /// <summary>
        /// Called when the window asks to stop everything. It disposes each thread under the gate
        /// and swallows per-thread exceptions, so one failing Dispose does not leave the rest
        /// running. Unlike Stop(), it leaves _threadList in place.
        /// </summary>
        void _frmProgress_StopTransfer()
        {
            _waitHandle.WaitOne();
            _waitHandle.Reset();
            try
            {
                foreach (TransferThread thread in _threadList)
                {
                    try
                    {
                        if (thread != null)
                        {
                            thread.Dispose();
                            Thread.Sleep(1);
                        }
                    }
                    catch (Exception)
                    { }
                }
            }
            catch (Exception)
            {
            }

            isSuccess = false;

            MTLogger.WriteLog("GarsaVik Stop ", PRIRONOR.Framework.LogManager.LogLevel.Info);
            _waitHandle.Set();
        }

        /// <summary>
        /// Stops only the first thread whose ScaleID matches, because the break ends the scan;
        /// Stop(string) disposes every match. A null entry throws inside the inner try and is
        /// skipped.
        /// </summary>
        void _frmProgress_StopScaleTransfer(int scaleID)
        {
            _waitHandle.WaitOne();
            _waitHandle.Reset();
            try
            {
                foreach (TransferThread thread in _threadList)
                {
                    try
                    {
                        if (thread.ScaleInfo.ScaleID == scaleID)
                        {
                            thread.Dispose();
                            Thread.Sleep(1);
                            break;
                        }
                    }
                    catch (Exception)
                    { }
                }
            }
            catch (Exception)
            {
            }
            isSuccess = false;

            MTLogger.WriteLog("GarsaVik Stop " + scaleID.ToString(), PRIRONOR.Framework.LogManager.LogLevel.Info);
            _waitHandle.Set();
        }

        #endregion

        #region 线程事件

        /// <summary>
        /// Called when a thread ends with an error for the whole device. The thread still counts as
        /// finished, and its device output file is merged if it exists, so partial results are
        /// kept. The window is given "ALL" directly, and clients get "ALL" because a null command
        /// is passed on.
        /// </summary>
        void thread_TransferError(TransferThread sender, MTStdScaleInfo scaleInfo, ErrorCodeEnum errorcode)
        {
            _waitHandle.WaitOne();
            _waitHandle.Reset();
            completethread++;
            try
            {
                // The file name is appended to OutputDirectory by plain string concatenation. The
                // path therefore lies inside that directory only if OutputDirectory ends with a
                // separator.
                if (File.Exists(_settings.OutputDirectory + scaleInfo.DeviceID + ".xml"))
                {
                    _scaleList.Add(scaleInfo);
                }

                if (_frmProgress != null)
                {
                    _frmProgress.ScaleTransferError(scaleInfo.DeviceID, "ALL", errorcode);
                }
            }
            catch (Exception)
            {}
            RaiseScaleTransferError(scaleInfo, null, errorcode);
            // Because the test is >=, the final merge and TransferComplete run on the call that
            // brings completethread up to totalthread, and on any later call. The gate is released
            // before the old handle is closed.
            if (completethread >= totalthread)
            {
                RaiseTransferComplete();
                _waitHandle.Set();
                _waitHandle.Close();
                _waitHandle = new AutoResetEvent(true);     // 之后的停止与再次运行用新的句柄
            }
            else
            {
                _waitHandle.Set();
            }
        }

        /// <summary>
        /// Normal end of a thread, counted and merged like the error path but without raising an
        /// error. Example: with totalthread 3, the first two calls only release the gate, and the
        /// third runs RaiseTransferComplete.
        /// </summary>
        void thread_TransferComplete(TransferThread sender, MTStdScaleInfo scaleInfo)
        {
            _waitHandle.WaitOne();
            _waitHandle.Reset();
            try
            {
                completethread++;
                if (File.Exists(_settings.OutputDirectory + scaleInfo.DeviceID + ".xml"))
                {
                    _scaleList.Add(scaleInfo);
                }
            }
            catch (Exception)
            {}
            if (completethread >= totalthread)
            {
                RaiseTransferComplete();
                _waitHandle.Set();
                _waitHandle.Close();
                _waitHandle = new AutoResetEvent(true);     // 之后的停止与再次运行用新的句柄
            }
            else
            {
                _waitHandle.Set();
            }
        }

        void thread_PrepareData(TransferThread sender, MTStdScaleInfo scaleInfo)
        {
        }

        /// <summary>
        /// Registers the scale and command with the window before marking them as being prepared,
        /// then notifies clients.
        /// </summary>
        void thread_ScalePrepareData(TransferThread Transferer, MTStdScaleInfo scaleInfo, MTStdCommand command)
        {
            _waitHandle.WaitOne();
            _waitHandle.Reset();
            try
            {
                if (_frmProgress != null)
                {
                    _frmProgress.AddScale(scaleInfo, command);
                    _frmProgress.ScalePrepare(scaleInfo.DeviceID, command.CommandID);
                }
            }
            catch (Exception)
            {}
            RaiseScalePrepareData(scaleInfo, command);
            _waitHandle.Set();
        }

        /// <summary>
        /// Forwards one command's running counts to the window and to clients. It does not touch
        /// isSuccess.
        /// </summary>
        void thread_ScaleTransferData(TransferThread sender, MTStdScaleInfo scaleInfo, MTStdCommand command, int total, int successed, int failed)
        {
            _waitHandle.WaitOne();
            _waitHandle.Reset();
            try
            {
                if (_frmProgress != null)
                {
                    _frmProgress.ScaleProgress(scaleInfo.DeviceID, command.CommandID, total, successed, failed);
                }
            }
            catch (Exception)
            {}
            RaiseScaleTransferData(scaleInfo, command, total, successed, failed);
            
            _waitHandle.Set();
        }

        void thread_ScaleTransferError(TransferThread sender, MTStdScaleInfo scaleInfo, MTStdCommand command, ErrorCodeEnum errorcode)
        {
            _waitHandle.WaitOne();
            _waitHandle.Reset();
            try
            {
                if (_frmProgress != null)
                {
                    _frmProgress.ScaleTransferError(scaleInfo.DeviceID, command.CommandID, errorcode);
                }
            }
            catch (Exception)
            {}
            RaiseScaleTransferError(scaleInfo, command, errorcode);
            _waitHandle.Set();
        }

        /// <summary>
        /// Completion of one command. RaiseScaleTransferComplete folds its failed count into
        /// isSuccess.
        /// </summary>
        void thread_ScaleTransferComplete(TransferThread sender, MTStdScaleInfo scaleInfo, MTStdCommand command, int total, int successed, int failed)
        {
            _waitHandle.WaitOne();
            _waitHandle.Reset();
            try
            {
                if (_frmProgress != null)
                {
                    _frmProgress.ScaleTransferComplete(scaleInfo.DeviceID, command.CommandID, total, successed, failed);
                }
            }
            catch (Exception)
            {}
            RaiseScaleTransferComplete(scaleInfo, command, total, successed, failed);
            _waitHandle.Set();
        }

        #endregion

        #region 触发事件

        /// <summary>
        /// Each Raise method returns early when no client has subscribed, which also skips the 1 ms
        /// sleep. Any exception a subscriber throws is logged here instead of reaching the transfer
        /// thread.
        /// </summary>
        private void RaiseScaleTransferData(MTStdScaleInfo scaleInfo, MTStdCommand command, int total, int successed, int failed)
        {

            try
            {
                if (ScaleTransferData == null)
                    return;
                // A null command means the event covers the whole device.
                string commandId = command == null ? "ALL" : command.CommandID;
                ScaleTransferData(scaleInfo.DeviceID, commandId, total, successed, failed);
            }
            catch (Exception ex)
            {
                MTLogger.WriteLog(ex.Message, ex, PRIRONOR.Framework.LogManager.LogLevel.Error);
            }

            Thread.Sleep(1);
        }

        private void RaiseScalePrepareData(MTStdScaleInfo scaleInfo, MTStdCommand command)
        {

            try
            {
                if (ScalePrepareData == null)
                    return;
                string commandId = command == null ? "ALL" : command.CommandID;
                ScalePrepareData(scaleInfo.DeviceID, commandId);
            }
            catch (Exception ex)
            {
                MTLogger.WriteLog(ex.Message, ex, PRIRONOR.Framework.LogManager.LogLevel.Error);
            }

            Thread.Sleep(1);
        }

        private void RaiseScaleTransferComplete(MTStdScaleInfo scaleInfo, MTStdCommand command, int total, int successed, int failed)
        {
            try
            {
                // isSuccess is updated before the subscriber check, so the result is tracked even
                // with no clients. Once false it stays false: failed counts of 0, 2, 0 leave it
                // true, false, false.
                if (isSuccess)
                {
                    isSuccess = failed == 0;
                }
                if (ScaleTransferComplete == null)
                    return;
                string commandId = command == null ? "ALL" : command.CommandID;
                ScaleTransferComplete(scaleInfo.DeviceID, commandId, total, successed, failed);
            }
            catch (Exception ex)
            {
                MTLogger.WriteLog(ex.Message, ex, PRIRONOR.Framework.LogManager.LogLevel.Error);
            }

            Thread.Sleep(1);
        }

        /// <summary>
        /// Runs once all threads have finished, while the caller holds the gate. The output path
        /// already holds DoWork's copy of the input list. That copy is overwritten by the merged
        /// list only when at least one device file was found; otherwise it stays as is.
        /// </summary>
        private void RaiseTransferComplete()
        {
            try
            {
                if (_frmProgress != null)
                {
                    _frmProgress.TransferComplete();
                }

                if (_scaleList.Count > 0)
                {
                    string output = _settings.Output;
                    MT_SCALE_ALL scale_all = new MT_SCALE_ALL();
                    scale_all.Items = _scaleList.ToArray();
                    MTCommonDataOutput.ScaleInfoOutput(output, scale_all);
                }
            }
            catch (Exception ex)
            {
                // A failure while writing the merged file is only logged, and the TransferComplete
                // event below still fires.
                MTLogger.WriteLog("Output File Error", ex, PRIRONOR.Framework.LogManager.LogLevel.Error);
            }

            try
            {

                if (TransferComplete == null)
                    return;
                TransferComplete();
            }
            catch (Exception ex)
            {
                MTLogger.WriteLog(ex.Message, ex, PRIRONOR.Framework.LogManager.LogLevel.Error);
                // An exception thrown by a TransferComplete subscriber becomes a TransferError
                // with ProgramError, which also clears isSuccess.
                RaiseTransferError(ErrorCodeEnum.ProgramError);
            }

            Thread.Sleep(1);
        }

        private void RaiseScaleTransferError(MTStdScaleInfo scaleInfo, MTStdCommand command, ErrorCodeEnum errorcode)
        {
            try
            {
                // Any per-scale error, whether for one command or for a whole device, marks the
                // run as failed even when no one is subscribed.
                isSuccess = false;
                if (ScaleTransferError == null)
                    return;
                string commandId = command == null ? "ALL" : command.CommandID;
                ScaleTransferError(scaleInfo.DeviceID, commandId, errorcode);
            }
            catch (Exception ex)
            {
                MTLogger.WriteLog(ex.Message, ex, PRIRONOR.Framework.LogManager.LogLevel.Error);
            }

            Thread.Sleep(1);
        }

        private void RaiseTransferError(ErrorCodeEnum errorcode)
        {
            try
            {
                isSuccess = false;

                if (TransferError == null)
                    return;
                TransferError(errorcode);
            }
            catch (Exception ex)
            {
                MTLogger.WriteLog(ex.Message, ex, PRIRONOR.Framework.LogManager.LogLevel.Error);
            }

            Thread.Sleep(1);
        }


        /// <summary>
        /// Raised once per run from DoWork, before the input list is read.
        /// </summary>
        private void RaisePrepareData()
        {
            try
            {
                if (PrepareData == null)
                    return;
                PrepareData();
            }
            catch (Exception ex)
            {
                MTLogger.WriteLog(ex.Message, ex, PRIRONOR.Framework.LogManager.LogLevel.Error);
            }

            Thread.Sleep(1);
        }

        #endregion

        #region IScaleAgent 成员

        private ScaleAgentSettings _settings;

        /// <summary>
        /// Stops the whole run at a client's request. isSuccess is cleared before the null check,
        /// so the result reads as failed even when nothing is running. The window is told the
        /// transfer is complete and every thread is disposed. _threadList is then replaced by an
        /// empty list, so later per-scale stops find nothing.
        /// </summary>
        public void Stop()
        {
            MTLogger.WriteLog("GarsaVik Stop ", PRIRONOR.Framework.LogManager.LogLevel.Info);
            isSuccess = false;
            if (_threadList == null)
            {
                return;
            }
            _waitHandle.WaitOne();
            _waitHandle.Reset();
            try
            {
                if (_frmProgress != null)
                {
                    _frmProgress.TransferComplete();
                }
                foreach (TransferThread thread in _threadList)
                {
                    if (thread != null)
                    {
                        thread.Dispose();
                    }
                }
                _threadList = new List<TransferThread>();
            }
            catch (Exception)
            { }
            _waitHandle.Set();
        }

        /// <summary>
        /// Takes a comma-separated list of numeric ScaleIDs and skips parts that fail int.TryParse.
        /// Example: "3,abc,7" gives [3, 7], and every thread whose ScaleInfo.ScaleID is 3 or 7 is
        /// disposed.
        /// </summary>
        public void Stop(string scaleID)
        {
            MTLogger.WriteLog("GarsaVik Stop " + scaleID, PRIRONOR.Framework.LogManager.LogLevel.Info);
            isSuccess = false;
            if (_threadList == null)
            {
                return;
            }
            _waitHandle.WaitOne();
            _waitHandle.Reset();
            try
            {
                List<int> scaleIDs = new List<int>();
                foreach (string id in scaleID.Split(','))
                {
                    int value = 0;
                    if (int.TryParse(id, out value))
                    {
                        scaleIDs.Add(value);
                    }
                }

                foreach (TransferThread thread in _threadList)
                {
                    if (thread != null)
                    {
                        if (scaleIDs.Contains(thread.ScaleInfo.ScaleID))
                        {
                            thread.Dispose();
                            Thread.Sleep(1);
                        }
                    }
                }
            }
            catch (Exception)
            { }
            _waitHandle.Set();
        }

        /// <summary>
        /// The parameterless and boolean overloads use Data\Input\ScaleList.xml and
        /// Data\Output\ScaleList.xml under the executing assembly's directory. Where not given,
        /// they pass no window and non-blocking.
        /// </summary>
        public void Run()
        {
            string input = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + @"\Data\Input\ScaleList.xml";
            string output = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + @"\Data\Output\ScaleList.xml";

            this.Run(input, output, false,false);
        }

        public void Run(bool showWindow)
        {
            string input = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + @"\Data\Input\ScaleList.xml";
            string output = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + @"\Data\Output\ScaleList.xml";

            this.Run(input, output, showWindow,false);
        }

        public void Run(string input, string output, bool showWindow)
        {
            Run(input, output, showWindow, false);      
        }

        public void Run(bool showWindow,bool blocking)
        {
            string input = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + @"\Data\Input\ScaleList.xml";
            string output = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + @"\Data\Output\ScaleList.xml";

            this.Run(input, output, showWindow, blocking);
        }

        /// <summary>
        /// Checks the paths, prepares the window, then starts DoWork on a new thread. A missing
        /// input directory raises TransferError with DirectoryError and starts nothing. A missing
        /// output directory is created.
        /// </summary>
        public void Run(string input, string output, bool showWindow, bool blocking)
        {
            _settings.Input = input;
            _settings.Output = output;
            MTLogger.WriteLog("GarsaVik Start", PRIRONOR.Framework.LogManager.LogLevel.Info);
            MTLogger.WriteLog("Input Directory = " + input, PRIRONOR.Framework.LogManager.LogLevel.Debug);
            MTLogger.WriteLog("Output Directory = " + output, PRIRONOR.Framework.LogManager.LogLevel.Debug);

            if (!System.IO.Directory.Exists(_settings.InputDirectory))
            {
                MTLogger.WriteLog("Input Directory is not exist", PRIRONOR.Framework.LogManager.LogLevel.Error);
                RaiseTransferError(ErrorCodeEnum.DirectoryError);
                return;
            }

            if (!System.IO.Directory.Exists(_settings.OutputDirectory))
            {
                System.IO.Directory.CreateDirectory(_settings.OutputDirectory);
            }

            // The window is only created here. DoWork shows it on the worker thread, and its stop
            // requests go to the handlers above.
            if (showWindow)
            {
                _frmProgress = new FrmProgress();
                _frmProgress.StopTransfer += new FrmProgress.OnStopTransfer(_frmProgress_StopTransfer);
                _frmProgress.StopScaleTransfer += new FrmProgress.OnStopScaleTransfer(_frmProgress_StopScaleTransfer);
            }
            else
            {
                _frmProgress = null;
            }

            // Reset before the worker starts, so GetResult reflects only this run.
            isSuccess = true;

            Thread t = new Thread(DoWork);
            t.Start();
            // When blocking, the call returns only after DoWork ends, that is, once the window
            // closes or all threads have reported, plus a 500 ms pause. Otherwise it returns at
            // once, and clients learn the outcome from the events or a later GetResult.
            if (blocking)
            {
                t.Join();
                Thread.Sleep(500);
            }
        }
        /// <summary>
        /// Final only after TransferComplete or after a blocking Run returns; before that it
        /// reflects just the events seen so far.
        /// </summary>
        public bool GetResult()
        {
            return isSuccess;
        }

        #endregion

        private void DoWork()
        {
            try
            {
                // Fresh lists and zeroed counters for each run, so a repeated Run does not merge
                // the previous run's results.
                _threadList = new List<TransferThread>();
                _scaleList = new List<MTStdScaleInfo>();
                totalthread = 0;
                completethread = 0;

                RaisePrepareData();
                MTLogger.WriteLog("Prepare Data", PRIRONOR.Framework.LogManager.LogLevel.Info);

                MT_SCALE_ALL scale_all = MTCommonDataInput.ScaleInfoInput(_settings.Input);
                MTLogger.WriteLog("Scale List = " + scale_all.Items.Length.ToString(), PRIRONOR.Framework.LogManager.LogLevel.Info);

                // The input list is copied to the output path with overwrite. This way the output
                // exists even if no device file is produced.
                File.Copy(_settings.Input, _settings.Output,true);

                List<string> deviceIDs = new List<string>();
                // totalthread is therefore final before any handler compares against it. A thread
                // that finishes early cannot trigger the final merge while other threads are still
                // being added.
                _waitHandle.WaitOne();      // 全部线程加入之前, 线程事件与停止都要等待
                foreach (MTStdScaleInfo scaleInfo in scale_all.Items)
                {
                    // Devices are de-duplicated by DeviceID. Example: items A, B, A start two
                    // threads, and totalthread ends at 2.
                    if (deviceIDs.Contains(scaleInfo.DeviceID))
                    {
                        continue;
                    }
                    TransferThread thread = new TransferThread(_settings, scaleInfo);
                    thread.PrepareData += new TransferThread.OnPrepareData(thread_PrepareData);
                    thread.TransferComplete += new TransferThread.OnTransferComplete(thread_TransferComplete);
                    thread.TransferError += new TransferThread.OnTransferError(thread_TransferError);
                    thread.ScalePrepareData += new TransferThread.OnScalePrepareData(thread_ScalePrepareData);
                    thread.ScaleTransferData += new TransferThread.OnScaleTransferData(thread_ScaleTransferData);
                    thread.ScaleTransferComplete += new TransferThread.OnScaleTransferComplete(thread_ScaleTransferComplete);
                    thread.ScaleTransferError += new TransferThread.OnScaleTransferError(thread_ScaleTransferError);
                    totalthread++;
                    _threadList.Add(thread);
                    deviceIDs.Add(scaleInfo.DeviceID);
                    thread.Execute();
                }
                _waitHandle.Set();

                //满足下列条件之一，割接完毕
                // 1、用户关闭进度窗口
                // 2、所有线程全部执行完毕
                if (_frmProgress != null)
                {
                    // ShowDialog runs the window's modal loop on this worker thread. DoWork
                    // therefore ends only when the window is closed, whether or not all threads
                    // have finished.
                    _frmProgress.ShowDialog();
                }
                else
                {
                    // Without a window, DoWork polls every 1 ms until every thread has reported.
                    // With an empty scale list, totalthread stays 0, the loop ends at once, and no
                    // TransferComplete is raised, since only the thread handlers raise it.
                    while (completethread < totalthread)
                    {
                        Thread.Sleep(1);
                    }
                }
            }
            catch (Exception ex)
            {
                // The gate is set first because an exception thrown between the WaitOne and Set
                // above leaves it held, and Stop waits on it. Stop then disposes any started
                // threads before the error is reported.
                _waitHandle.Set();
                Stop();
                MTLogger.WriteLog("Program Error", ex, PRIRONOR.Framework.LogManager.LogLevel.Fail);
                RaiseTransferError(ErrorCodeEnum.ProgramError);
            }
        }
    }
}
