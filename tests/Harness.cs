/*
 * Sets up one end-to-end test. Sim launches ScaleSimulator.exe under mono on a free loopback port,
 * waits until it prints a line containing "listening", and keeps its output lines. AgentRun makes
 * a fresh temporary Input folder and writes the scale list, per-device command files and data
 * files into it. It then runs ScaleAgent against that folder and records each event the agent
 * raises as a string. A test registers scales with Scale, passing a Sim's Port, writes Commands
 * and Data, then calls Run. After that it checks Result and Events and reads files back from
 * Output with Read.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Xml;
using System.Xml.Serialization;
using GarsaVik;
using MTStdDataExchange.DataOutput;
using MTStdDataExchange.Entity;

namespace ScaleAgentTests
{
    /// <summary>The scale stand-in, started on a free 127.0.0.1 port for one test.</summary>
    public sealed class Sim : IDisposable
    {
        /// <summary>
        /// Owned by this object and killed in Dispose.
        /// </summary>
        readonly Process _process;
        /// <summary>
        /// Filled by the output callback on another thread, so every access takes its lock.
        /// </summary>
        readonly List<string> _lines = new List<string>();
        public int Port { get; private set; }

        public Sim(string model)
        {
            Port = FreePort();
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ScaleSimulator.exe");
            // The executable path is quoted so a base directory with spaces stays one argument;
            // the port and model follow it.
            _process = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" " + Port + " " + model)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            // Set by the first output line containing "listening", which releases the wait below.
            System.Threading.ManualResetEvent listening = new System.Threading.ManualResetEvent(false);
            _process.OutputDataReceived += (s, e) =>
            {
                // A null Data marks the end of the output stream.
                if (e.Data == null) return;
                lock (_lines) _lines.Add(e.Data);
                if (e.Data.Contains("listening")) listening.Set();
            };
            _process.BeginOutputReadLine();
            // Waits at most 10 seconds; on a timeout the process is killed before throwing, so it
            // does not outlive the test.
            if (!listening.WaitOne(10000))
            {
                Dispose();
                throw new Exception("stand-in did not start");
            }
        }

        public string[] Lines
        {
            // Sleeps 100 ms first, so lines printed just before the call have time to arrive, and
            // returns a copy.
            get { System.Threading.Thread.Sleep(100); lock (_lines) return _lines.ToArray(); }
        }

        public static int FreePort()
        {
            // Port 0 lets the system pick a free port; the listener is stopped at once so the
            // simulator can bind that port.
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public void Dispose()
        {
            // Kill throws if the process has already exited; that is ignored so the handle is
            // still released.
            try { _process.Kill(); } catch (Exception) { }
            _process.Dispose();
        }
    }

    /// <summary>One run of the agent over a temporary input and output folder, and what it reported.</summary>
    public sealed class AgentRun
    {
        public string Input { get; private set; }
        public string Output { get; private set; }
        public readonly List<string> Events = new List<string>();
        public readonly List<MTStdScaleInfo> Scales = new List<MTStdScaleInfo>();
        public bool Result { get; private set; }

        public AgentRun()
        {
            // A unique folder per run; Output is only a path here and is not created.
            string root = Path.Combine(Path.GetTempPath(), "garsavik-" + Guid.NewGuid().ToString("N"));
            Input = Path.Combine(root, "Input");
            Output = Path.Combine(root, "Output");
            Directory.CreateDirectory(Input);
        }

        public MTStdScaleInfo Scale(string deviceID, int port, ScaleTypeEnum type, string codName = "")
        {
            MTStdScaleInfo scale = new MTStdScaleInfo
            {
                DeviceID = deviceID, ScaleID = Scales.Count + 1, ScaleType = type, NetworkIPAddress = "127.0.0.1",
                NetworkPort = port, CODName = codName, ScaleCommType = "TCP"
            };
            Scales.Add(scale);
            return scale;
        }

        public void Commands(string deviceID, params MTStdCommand[] commands)
        {
            // One command file per device, named by its device ID.
            MTCommonDataOutput.CommandDataOutput(Path.Combine(Input, deviceID + ".xml"), new MT_CMD_ALL { Items = commands });
        }

        public void Data<T>(string guid, params T[] items) where T : MTStdData
        {
            // Named by the guid that Command places in MTDataGuid; a nonzero writer result throws.
            Assert0(MTStdDataOutput.DataOutput(Path.Combine(Input, guid + ".xml"), new MT_CMD_Data<T> { Items = items }));
        }

        public static MTStdCommand Command(string id, string text, ControlTypeEnum control, string guid)
        {
            // Every command gets DecimalDigits 2.
            return new MTStdCommand { CommandID = id, CommandText = text, Control = control, DecimalDigits = 2, MTDataGuid = guid };
        }

        public ScaleAgent Agent()
        {
            // The scale list is written when the agent is built, so scales must be registered
            // before Agent or Run.
            MTCommonDataOutput.ScaleInfoOutput(Path.Combine(Input, "ScaleList.xml"), new MT_SCALE_ALL { Items = Scales.ToArray() });
            ScaleAgent agent = new ScaleAgent();
            // Has compares whole strings, so tests depend on these exact formats, e.g. "Prepare "
            // plus the two handler arguments.
            agent.PrepareData += () => Add("PrepareData");
            agent.ScalePrepareData += (d, c) => Add("Prepare " + d + " " + c);
            agent.ScaleTransferData += (d, c, t, s, f) => Add("Data " + d + " " + c + " " + t + "/" + s + "/" + f);
            agent.ScaleTransferComplete += (d, c, t, s, f) => Add("Complete " + d + " " + c + " " + t + "/" + s + "/" + f);
            agent.ScaleTransferError += (d, c, e) => Add("Error " + d + " " + c + " " + e);
            agent.TransferComplete += () => Add("TransferComplete");
            agent.TransferError += e => Add("TransferError " + e);
            return agent;
        }

        /// <summary>Runs the agent blocking, without the window.</summary>
        public AgentRun Run()
        {
            ScaleAgent agent = Agent();
            agent.Run(Path.Combine(Input, "ScaleList.xml"), Path.Combine(Output, "ScaleList.xml"), false, true);
            // Read only after Run has returned.
            Result = agent.GetResult();
            return this;
        }

        void Add(string e)
        {
            // Locked like Has, so adding and reading never overlap.
            lock (Events) Events.Add(e);
        }

        public bool Has(string e)
        {
            lock (Events) return Events.Contains(e);
        }

        /// <summary>An output data file; a decoded text may hold control characters, which XML 1.0 readers refuse.</summary>
        public T[] Read<T>(string guid) where T : MTStdData
        {
            // The file is named by the guid under Output.
            using (XmlReader reader = XmlReader.Create(Path.Combine(Output, guid + ".xml"), new XmlReaderSettings { CheckCharacters = false }))
                return ((MT_CMD_Data<T>)new XmlSerializer(typeof(MT_CMD_Data<T>)).Deserialize(reader)).Items;
        }

        static void Assert0(int r)
        {
            // A nonzero return counts as failure.
            if (r != 0) throw new IOException("data file not written");
        }
    }
}
