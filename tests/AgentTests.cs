/*
 * Runs the GarsaVik ScaleAgent end to end. Each test builds a scale list, command files and data
 * files through AgentRun. The scales point at Sim ports or at local listeners that misbehave on
 * purpose. The test then runs the agent and checks three things: the events it reports, the files
 * it writes to the output folder, and the lines the simulated scales log. Dropping gives a port
 * whose connections close at once, so transfers sit in their retries. Flaky passes one request
 * frame and one answer frame per connection, so each transfer fails once and its retry passes.
 * WaitFor, Try and Ended poll shared state without racing the agent's threads.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using MTStdDataExchange.Entity;
using GarsaVik;
using Xunit;

namespace ScaleAgentTests
{
    /// <summary>The agent as a host runs it: ScaleList, command files, data files, stand-ins over TCP.</summary>
    public class AgentTests
    {
        /// <summary>
        /// Builds a PLU with two names and two prices taken from the same argument. The tests read
        /// back Price[0] and PLUName[0], so Plu(2, "Pear", 8.9m) gives item number "202", best date
        /// 2 and a unit price of 8.9.
        /// </summary>
        static MT_CMD_A001 Plu(int no, string name, decimal price)
        {
            return new MT_CMD_A001
            {
                PLUNo = no, ItemNo = "20" + no, BestDate = no,
                PLUName = new[] { new PLUDesc { TypeID = PLUDescTypeEnum.CN, TypeValue = name }, new PLUDesc { TypeID = PLUDescTypeEnum.Commodity, TypeValue = name } },
                Price = new[] { new PLUPrice { TypeID = PLUPriceTypeEnum.Unit1, TypeValue = price }, new PLUPrice { TypeID = PLUPriceTypeEnum.UnitPrice, TypeValue = price } }
            };
        }

        /// <summary>
        /// Every command these tests build with it carries MT_CMD_A001 data; A005, A006 and A050
        /// commands go through AgentRun.Command directly.
        /// </summary>
        static MTStdCommand Cmd(string id, ControlTypeEnum control, string guid)
        {
            return AgentRun.Command(id, "MT_CMD_A001", control, guid);
        }

        /// <summary>
        /// A scale that takes each connection and drops it at once: every transfer fails and the agent spends its
        /// retries waiting between tries, where Stop finds it.
        /// </summary>
        static TcpListener Dropping()
        {
            // Port 0 lets the system choose a free port, which Port reads back after Start.
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            // AcceptTcpClient throws SocketException once the test stops the listener, which ends
            // this loop and its thread.
            Thread accept = new Thread(() =>
            {
                try
                {
                    while (true) l.AcceptTcpClient().Close();
                }
                catch (SocketException)
                {
                }
            });
            // A background thread cannot keep the test process alive if a test ends without
            // stopping the listener.
            accept.IsBackground = true;
            accept.Start();
            return l;
        }

        /// <summary>
        /// A link to a stand-in that carries one request and its answer per connection, then drops the connection:
        /// every transfer fails once, and its retry gets through.
        /// </summary>
        static TcpListener Flaky(int port)
        {
            // Listens on a free port of its own and forwards to the given port, opening a fresh
            // connection to it for every client.
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            Thread accept = new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        // Both connections are disposed after one exchange. The agent's next frame
                        // on this connection therefore fails, and its retry reconnects and carries
                        // one more frame through.
                        using (TcpClient client = l.AcceptTcpClient())
                        using (TcpClient scale = new TcpClient("127.0.0.1", port))
                        {
                            try
                            {
                                // Requests start with 0x02, so nothing is skipped. The answer
                                // carries one leading byte, the 0x66 that ScaleSimulator's Reply
                                // puts before its 0x02.
                                Relay(client.GetStream(), scale.GetStream(), 0);
                                Relay(scale.GetStream(), client.GetStream(), 1);
                            }
                            catch (IOException)
                            {
                            }
                        }
                    }
                }
                catch (SocketException)
                {
                }
            });
            accept.IsBackground = true;
            accept.Start();
            return l;
        }

        /// <summary>Copies one frame, after the given count of leading bytes (a scale's answer starts with 0x66).</summary>
        static void Relay(NetworkStream from, NetworkStream to, int skip)
        {
            // The head holds the skipped bytes, the 0x02 and the little-endian TotalLength at
            // offset skip + 1. The body is TotalLength + 6 more bytes, the same count
            // ScaleSimulator's ReadFrame reads. For example, an answer with 68 data bytes has
            // TotalLength 76, a 4-byte head and an 82-byte rest, 86 bytes in all.
            byte[] head = Frames.Exactly(from, skip + 3);
            byte[] rest = Frames.Exactly(from, BitConverter.ToUInt16(head, skip + 1) + 6);
            to.Write(head, 0, head.Length);
            to.Write(rest, 0, rest.Length);
        }

        /// <summary>
        /// After Start on port 0, the listener's LocalEndpoint carries the port that was actually
        /// bound.
        /// </summary>
        static int Port(TcpListener l)
        {
            return ((IPEndPoint)l.LocalEndpoint).Port;
        }

        /// <summary>
        /// Polls every 50 ms until done holds, failing the test after the given seconds. When a run
        /// is passed, its events are added to the failure message.
        /// </summary>
        static void WaitFor(Func<bool> done, int seconds = 30, AgentRun run = null)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            // Try turns an InvalidOperationException from done into a false, so that poll is
            // simply repeated.
            while (!Try(done))
            {
                // the events are read only on a time-out, and under their lock: the agent's threads add to them
                if (DateTime.Now >= end)
                {
                    // Events stays empty when no run is given, so the failure message is just
                    // "timed out".
                    string events = "";
                    if (run != null) lock (run.Events) events = ": " + string.Join("\n", run.Events);
                    Assert.Fail("timed out" + events);
                }
                Thread.Sleep(50);
            }
        }

        /// <summary>Application.OpenForms changes under a reader on another thread: such a look is taken again.</summary>
        static bool Try(Func<bool> done)
        {
            // Any other exception from done is not caught and fails the test.
            try
            {
                return done();
            }
            catch (InvalidOperationException)
            {
                return false;
            }
        }

        [Fact]
        public void RunDownloadsAndUploadsOnTwoModelsAndChecksAScaleWithoutCommands()
        {
            // Two Sims report bPro. S1 and S3 share one of them, and S4 reaches the other (far)
            // only through the flaky link.
            using (Sim bpro = new Sim("bPro"))
            using (Sim torva = new Sim("torvaTor"))
            using (Sim far = new Sim("bPro"))
            {
                TcpListener flaky = Flaky(far.Port);
                AgentRun run = new AgentRun();
                run.Scale("S1", bpro.Port, ScaleTypeEnum.bPro);
                run.Scale("S2", torva.Port, ScaleTypeEnum.torvaTor);
                // S3 gets no command file, so the agent only checks it; the A050 check event below
                // asserts this.
                run.Scale("S3", bpro.Port, ScaleTypeEnum.bPro);
                run.Scale("S4", Port(flaky), ScaleTypeEnum.bPro);
                run.Data("PLU", Plu(1, "Apple", 12.5m), Plu(2, "Pear", 8.9m));
                foreach (string s in new[] { "S1", "S2" })
                {
                    // An empty A001 data file gives each upload command the name under which its
                    // records are written back.
                    run.Data("ASK" + s, new MT_CMD_A001());
                    run.Commands(s, Cmd("DOWN", ControlTypeEnum.Update, "PLU"), Cmd("UP", ControlTypeEnum.All, "ASK" + s));
                }
                // twelve PLUs go in six frames, each of which fails once on a link that drops every connection
                run.Data("PLU12", Enumerable.Range(1, 12).Select(i => Plu(i, "Item" + i, i)).ToArray());
                run.Commands("S4", Cmd("DOWN", ControlTypeEnum.Update, "PLU12"));
                run.Run();
                // Stopping the relay listener ends its accept thread, which otherwise keeps
                // running until the process exits.
                flaky.Stop();

                Assert.True(run.Result, string.Join("\n", run.Events));
                // One run over four scales reports its end exactly once.
                Assert.Equal(1, run.Events.Count(e => e == "TransferComplete"));
                foreach (string s in new[] { "S1", "S2" })
                {
                    Assert.Contains("Complete " + s + " DOWN 2/2/0", run.Events);
                    // The two PLUs that DOWN writes are what UP reads back, so the middle count of
                    // the upload is 2.
                    Assert.Contains("Complete " + s + " UP 0/2/0", run.Events);
                }
                // S3 holds no commands, and its check over the same Sim as S1 succeeds.
                Assert.Contains("Complete S3 MT_CMD_A050_Check 1/1/0", run.Events);
                // All twelve PLUs arrive, although each frame's first try dies on the flaky link.
                Assert.Contains("Complete S4 DOWN 12/12/0", run.Events);
                foreach (string s in new[] { "S1", "S2" })
                {
                    // The records come back in the order the Sim holds them, which is the order
                    // DOWN wrote them.
                    MT_CMD_A001[] up = run.Read<MT_CMD_A001>("ASK" + s);
                    Assert.Equal(new[] { 1, 2 }, up.Select(p => p.PLUNo));
                    Assert.Equal(new[] { 12.5m, 8.9m }, up.Select(p => p.Price[0].TypeValue));
                    Assert.Equal(new[] { "Apple", "Pear" }, up.Select(p => p.PLUName[0].TypeValue));
                }
                // The returned ScaleList names every listed scale, including S3 and S4, which had
                // no uploads.
                Assert.Equal(new[] { "S1", "S2", "S3", "S4" }, MTStdDataExchange.DataInput.MTCommonDataInput
                    .ScaleInfoInput(Path.Combine(run.Output, "ScaleList.xml")).Items.Select(s => s.DeviceID).OrderBy(s => s));
                // the answer lists the commands that have an output file: the upload
                Assert.Equal(new[] { "UP" }, MTStdDataExchange.DataInput.MTCommonDataInput
                    .CommandInput(Path.Combine(run.Output, "S1.xml")).Items.Select(c => c.CommandID));
            }
        }

        [Fact]
        public void ProgressWindowShowsTheRunAndClosesByItself()
        {
            // A single torvaTor scale with one download is enough to open and close the progress
            // window.
            using (Sim sim = new Sim("torvaTor"))
            {
                AgentRun run = new AgentRun();
                run.Scale("S1", sim.Port, ScaleTypeEnum.torvaTor);
                run.Data("PLU", Plu(1, "Apple", 12.5m));
                run.Commands("S1", Cmd("DOWN", ControlTypeEnum.Update, "PLU"));
                ScaleAgent agent = run.Agent();
                // Run gets its own thread so the Join can bound it to 30 s. Join returning means
                // Run came back only after the window closed.
                Thread host = new Thread(() => agent.Run(Path.Combine(run.Input, "ScaleList.xml"), Path.Combine(run.Output, "ScaleList.xml"), true, true));
                host.Start();
                Assert.True(host.Join(30000), "the window did not close by itself");
                Assert.True(agent.GetResult());
                Assert.Contains("Complete S1 DOWN 1/1/0", run.Events);
                // Application.OpenForms is read after the host thread has ended, so no form is
                // opening or closing during the read.
                Assert.DoesNotContain(Application.OpenForms.Cast<Form>(), f => f is FrmProgress);
            }
        }

        [Fact]
        public void StopButtonsInTheWindowStopTheSelectedScaleThenAll()
        {
            // All three scales share this one dropping port. None of their transfers can finish
            // until they are stopped.
            TcpListener silent = Dropping();
            try
            {
                AgentRun run = new AgentRun();
                run.Scale("S1", Port(silent), ScaleTypeEnum.bPro);
                run.Data("PLU", Plu(1, "Apple", 12.5m));
                run.Scale("S2", Port(silent), ScaleTypeEnum.bPro);
                run.Commands("S1", Cmd("DOWN", ControlTypeEnum.Update, "PLU"));
                run.Commands("S2", Cmd("CLEAR", ControlTypeEnum.DeleteAll, ""));
                // a scale whose command file can't be read gets a row of its own when its error comes
                run.Scale("BAD", Port(silent), ScaleTypeEnum.bPro);
                // Text that is not a command list makes BAD's command file unreadable.
                File.WriteAllText(Path.Combine(run.Input, "BAD.xml"), "no commands");
                ScaleAgent agent = run.Agent();
                // With these flags Run returns while the transfer goes on, so the test can work
                // the window.
                agent.Run(Path.Combine(run.Input, "ScaleList.xml"), Path.Combine(run.Output, "ScaleList.xml"), true, false);

                Form form = null;
                // The form is created on the agent's side, so its appearance is polled rather than
                // awaited.
                WaitFor(() => (form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f is FrmProgress)) != null);
                string[] rows = null;
                WaitFor(() =>
                {
                    // Controls belong to the form's UI thread, so the rows are read through
                    // Invoke. The rows show the device in column 0 and the command in column 1;
                    // for BAD, column 1 reads "ALL".
                    rows = (string[])form.Invoke((Func<string[]>)(() => form.Controls.OfType<CustomListView>().Single().Items
                        .Cast<ListViewItem>().Select(i => i.SubItems[0].Text + " " + i.SubItems[1].Text).ToArray()));
                    // Polls until all three rows exist; BAD's row only appears when its error is
                    // reported.
                    return rows.Length == 3;
                });
                Assert.Equal(new[] { "BAD ALL", "S1 DOWN", "S2 CLEAR" }, rows.OrderBy(r => r));
                // Gives the transfers time to fail their first tries and wait in their retries
                // before any stop.
                Thread.Sleep(1000);

                // that row names no scale to stop
                form.Invoke((Action)(() =>
                {
                    // Selecting BAD's row and pressing Stop Scale must end neither S1 nor S2, as
                    // the assertion below checks.
                    form.Controls.OfType<CustomListView>().Single().Items.Cast<ListViewItem>().Single(i => i.SubItems[0].Text == "BAD").Selected = true;
                    form.Controls.OfType<Button>().Single(b => b.Text == "Stop Scale").PerformClick();
                }));
                Thread.Sleep(500);
                // Checked after half a second, since a stop that did act ends its scale within
                // that window in the steps below.
                Assert.False(Ended(run, "S1") || Ended(run, "S2"));

                // the selected row's scale first, then all
                form.Invoke((Action)(() =>
                {
                    form.Controls.OfType<CustomListView>().Single().Items.Cast<ListViewItem>().Single(i => i.SubItems[0].Text == "S1").Selected = true;
                    form.Controls.OfType<Button>().Single(b => b.Text == "Stop Scale").PerformClick();
                }));
                // A stop reaches S1 in its retry wait, so it ends within 5 s.
                WaitFor(() => Ended(run, "S1"), 5, run);
                // S2 must still be retrying, which shows that Stop Scale acted on the selected row
                // only.
                Assert.False(Ended(run, "S2"));
                // The "Stop" button ends every remaining transfer, and with it the whole run.
                form.Invoke((Action)(() => form.Controls.OfType<Button>().Single(b => b.Text == "Stop").PerformClick()));
                WaitFor(() => run.Has("TransferComplete"), 5, run);
                // A run cut short by stops reports failure.
                Assert.False(agent.GetResult());
                // The window closes on its own once the run is over.
                WaitFor(() => form.IsDisposed || !form.Visible, 10);
            }
            finally
            {
                // Stopping the listener here, in the finally block, also ends its accept thread
                // when an assertion throws.
                silent.Stop();
            }
        }

        static bool Ended(AgentRun run, string device)
        {
            // The trailing space keeps "S1" from matching events of a device such as "S10". The
            // lock keeps the agent's threads from adding to the list during the scan.
            lock (run.Events) return run.Events.Any(e => e.StartsWith("Error " + device + " ") || e.StartsWith("Complete " + device + " "));
        }

        [Fact]
        public void StopOfOneScaleThenOfAllEndsFailingTransfers()
        {
            // Each scale gets its own dropping port, so their transfers fail independently.
            TcpListener one = Dropping(), two = Dropping();
            try
            {
                AgentRun run = new AgentRun();
                run.Scale("S1", Port(one), ScaleTypeEnum.bPro);
                run.Scale("S2", Port(two), ScaleTypeEnum.bPro);
                run.Data("PLU", Plu(1, "Apple", 12.5m));
                run.Commands("S1", Cmd("DOWN", ControlTypeEnum.Update, "PLU"));
                run.Commands("S2", Cmd("DOWN", ControlTypeEnum.Update, "PLU"));
                ScaleAgent agent = run.Agent();
                // Without the window and without waiting, Run returns at once, and the test
                // follows the run through its events.
                agent.Run(Path.Combine(run.Input, "ScaleList.xml"), Path.Combine(run.Output, "ScaleList.xml"), false, false);
                // Both downloads must have started before any stop is sent.
                WaitFor(() => run.Has("Prepare S1 DOWN") && run.Has("Prepare S2 DOWN"));
                Thread.Sleep(1000);

                // a stopped scale ends at once (its thread is aborted), long before its retries (5 x 3 s) would run out
                agent.Stop("1");
                WaitFor(() => Ended(run, "S1"), 5, run);
                Assert.False(Ended(run, "S2"));
                // S2 still runs, so the run has not reported its end.
                Assert.False(run.Has("TransferComplete"));

                // Stop without an argument ends the scales that remain, and then the run.
                agent.Stop();
                WaitFor(() => run.Has("TransferComplete"), 5, run);
                Assert.True(Ended(run, "S2"));
                Assert.False(agent.GetResult());
                // the data of an interrupted download goes back to the host
                Assert.True(File.Exists(Path.Combine(run.Output, "PLU.xml")));
            }
            finally
            {
                one.Stop();
                two.Stop();
            }
        }

        [Fact]
        public void DefaultPathRunsUseTheDataFolderBesideTheAssembly()
        {
            // The parameterless Run overloads read Data/Input/ScaleList.xml beside the ScaleAgent
            // assembly and write to Data/Output. This test creates that folder and deletes it in
            // the finally block.
            string data = Path.Combine(Path.GetDirectoryName(typeof(ScaleAgent).Assembly.Location), "Data");
            Directory.CreateDirectory(Path.Combine(data, "Input"));
            try
            {
                using (Sim sim = new Sim("I15"))
                {
                    AgentRun run = new AgentRun();
                    run.Scale("S1", sim.Port, ScaleTypeEnum.I15);
                    // Only the scale list is written. S1 has no commands, so the run is a single
                    // check.
                    MTStdDataExchange.DataOutput.MTCommonDataOutput.ScaleInfoOutput(Path.Combine(data, "Input", "ScaleList.xml"), new MT_SCALE_ALL { Items = run.Scales.ToArray() });

                    ScaleAgent blocking = run.Agent();
                    // This run waits for its end: the result and S1.xml are checked directly after
                    // it.
                    blocking.Run(false, true);
                    Assert.True(blocking.GetResult());
                    Assert.True(File.Exists(Path.Combine(data, "Output", "S1.xml")));
                    // the agent that has finished stops, and runs again
                    blocking.Stop();

                    // Deleting S1.xml makes its reappearance a proof that the second run wrote it.
                    File.Delete(Path.Combine(data, "Output", "S1.xml"));
                    blocking.Run();
                    // The same AgentRun collects both runs' events, so the second run's end is the
                    // second TransferComplete.
                    WaitFor(() => run.Events.Count(e => e == "TransferComplete") == 2);
                    Assert.True(blocking.GetResult());
                    Assert.True(File.Exists(Path.Combine(data, "Output", "S1.xml")));
                }
            }
            finally
            {
                // Removes the Data folder even when a step fails, so later runs start without it.
                Directory.Delete(data, true);
            }
        }

        [Fact]
        public void ScalesWithoutCommandsAreCheckedByTcpOrPing()
        {
            using (Sim sim = new Sim("RL00"))
            {
                AgentRun run = new AgentRun();
                run.Scale("UP", sim.Port, ScaleTypeEnum.RL00);
                // FreePort gives a port with no listener, so the TCP check of DOWN fails.
                run.Scale("DOWN", Sim.FreePort(), ScaleTypeEnum.RL00);
                // NetDevice with port 0 is checked by ping rather than TCP, as the test's name
                // says; its check succeeds.
                run.Scale("NET", 0, ScaleTypeEnum.NetDevice);
                run.Run();

                Assert.Contains("Complete UP MT_CMD_A050_Check 1/1/0", run.Events);
                Assert.Contains("Complete DOWN MT_CMD_A050_Check 1/0/1", run.Events);
                Assert.Contains("Complete NET MT_CMD_A050_Check 1/1/0", run.Events);
                // DOWN's failed check makes the whole run report failure.
                Assert.False(run.Result);
                foreach (string device in new[] { "UP", "DOWN", "NET" })
                {
                    // Each checked scale's answer file lists exactly one command, and its data
                    // guid names the file holding the A050 result.
                    MTStdCommand check = MTStdDataExchange.DataInput.MTCommonDataInput.CommandInput(Path.Combine(run.Output, device + ".xml")).Items.Single();
                    MT_CMD_A050 result = run.Read<MT_CMD_A050>(check.MTDataGuid).Single();
                    Assert.Equal(device == "DOWN" ? "TimedOut" : "Success", result.OtherInfo);
                    // The check result carries the ScaleID from the scale list.
                    Assert.Equal(run.Scales.Single(s => s.DeviceID == device).ScaleID, result.ScaleNo);
                }
            }
        }

        [Fact]
        public void MissingInputFolderIsADirectoryError()
        {
            AgentRun run = new AgentRun();
            ScaleAgent agent = run.Agent();
            // The input path's folder does not exist, so the run ends at once.
            agent.Run(Path.Combine(run.Input, "missing", "ScaleList.xml"), Path.Combine(run.Output, "ScaleList.xml"), false, true);
            // No scale is started: the only event is the directory error.
            Assert.Equal(new[] { "TransferError DirectoryError" }, run.Events);
            Assert.False(agent.GetResult());
        }

        [Fact]
        public void ScaleErrorsEndTheirScaleAndHandTheDataBack()
        {
            using (Sim net = new Sim("NetDevice"))
            using (Sim bpro = new Sim("bPro"))
            {
                AgentRun run = new AgentRun();
                // No one listens on CLOSED's port. GONE's data file MISSING does not exist, so
                // CLOSED's answer lists DOWN and DOWN2 but skips GONE.
                run.Scale("CLOSED", Sim.FreePort(), ScaleTypeEnum.bPro);
                // A Sim started as NetDevice is listed as NetDevice yet receives scale commands,
                // which gives ScaleTypeError.
                run.Scale("UNLISTED", net.Port, ScaleTypeEnum.NetDevice);
                run.Scale("NOFILE", bpro.Port, ScaleTypeEnum.bPro);
                run.Data("PLU", Plu(1, "Apple", 12.5m));
                run.Data("PLU2", Plu(2, "Pear", 8.9m));
                run.Commands("CLOSED", Cmd("DOWN", ControlTypeEnum.Update, "PLU"), Cmd("GONE", ControlTypeEnum.Update, "MISSING"),
                    Cmd("DOWN2", ControlTypeEnum.Update, "PLU2"));
                run.Commands("UNLISTED", Cmd("DOWN", ControlTypeEnum.ClearAndUpdate, "PLU"));
                // bPro has no A005 converter
                run.Commands("NOFILE", Cmd("DOWN", ControlTypeEnum.Update, "MISSING"), AgentRun.Command("NOCONV", "MT_CMD_A005", ControlTypeEnum.All, ""));
                // Retries of 5 x 3 s would take over 10 s, so the bound below shows these errors
                // end their scale without retrying.
                DateTime start = DateTime.Now;
                run.Run();

                // The elapsed time covers all three failing scales together.
                Assert.True(DateTime.Now - start < TimeSpan.FromSeconds(10));
                Assert.Contains("Error CLOSED ALL ConnectError", run.Events);
                Assert.Contains("Error UNLISTED ALL ScaleTypeError", run.Events);
                Assert.Contains("Error NOFILE DOWN FileError", run.Events);
                Assert.Contains("Error NOFILE NOCONV ProgramError", run.Events);
                Assert.False(run.Result);
                // Handing the data back leaves PLU readable with its one record, PLU 1.
                Assert.Equal(1, run.Read<MT_CMD_A001>("PLU").Single().PLUNo);
                // the answer lists the downloads whose data goes back, past one that has no data file
                Assert.Equal(new[] { "DOWN", "DOWN2" }, MTStdDataExchange.DataInput.MTCommonDataInput
                    .CommandInput(Path.Combine(run.Output, "CLOSED.xml")).Items.Select(c => c.CommandID));
                // The NetDevice Sim never received an A001 frame, so the ScaleTypeError came
                // before any download.
                Assert.DoesNotContain(net.Lines, l => l.Contains("A001"));
            }
        }

        [Fact]
        public void DeleteDeleteAllAndClearAndUpdateChangeWhatTheScaleHolds()
        {
            // LOST's DeleteAll goes to a port that drops every connection, so its retries run out.
            TcpListener lost = Dropping();
            using (Sim sim = new Sim("bPro"))
            {
                AgentRun run = new AgentRun();
                run.Scale("S1", sim.Port, ScaleTypeEnum.bPro);
                run.Scale("LOST", Port(lost), ScaleTypeEnum.bPro);
                run.Commands("LOST", Cmd("DALL", ControlTypeEnum.DeleteAll, ""));
                run.Data("PLU", Plu(1, "Apple", 1m), Plu(2, "Pear", 2m), Plu(3, "Plum", 3m));
                run.Data("PEAR", Plu(2, "Pear", 2m));
                run.Data("NEW", Plu(7, "Kiwi", 7m));
                run.Data("ASK1", new MT_CMD_A001());
                run.Data("ASK2", new MT_CMD_A001());
                run.Data("ASK3", new MT_CMD_A001());
                // IsClearData is set on the ClearAndUpdate command.
                MTStdCommand clear = Cmd("CLEAR", ControlTypeEnum.ClearAndUpdate, "NEW");
                clear.IsClearData = true;
                // The order matters. After DOWN the Sim holds PLUs 1, 2 and 3; DEL removes 2, so
                // UP1 reads 1 and 3. CLEAR then leaves only 7, which UP2 reads, and after DALL the
                // UP3 upload reads nothing.
                run.Commands("S1", Cmd("DOWN", ControlTypeEnum.Update, "PLU"), Cmd("DEL", ControlTypeEnum.Delete, "PEAR"),
                    Cmd("UP1", ControlTypeEnum.All, "ASK1"), clear, Cmd("UP2", ControlTypeEnum.All, "ASK2"),
                    Cmd("DALL", ControlTypeEnum.DeleteAll, ""), Cmd("UP3", ControlTypeEnum.All, "ASK3"));
                run.Run();

                Assert.Contains("Complete S1 DEL 1/1/0", run.Events);
                Assert.Contains("Complete S1 DALL 1/1/0", run.Events);
                Assert.Equal(new[] { 1, 3 }, run.Read<MT_CMD_A001>("ASK1").Select(p => p.PLUNo));
                Assert.Equal(new[] { 7 }, run.Read<MT_CMD_A001>("ASK2").Select(p => p.PLUNo));
                // An upload that reads no records writes no data file.
                Assert.False(File.Exists(Path.Combine(run.Output, "ASK3.xml")));
                Assert.Contains("Complete S1 UP3 0/0/0", run.Events);
                // a delete-all whose retries run out is one failure, not also a success
                Assert.Contains("Complete LOST DALL 1/0/1", run.Events);
            }
            // This is reached only when every assertion passes.
            lost.Stop();
        }

        [Fact]
        public void TheScalesOwnModelAndAnUnknownCodNameChooseTheConverter()
        {
            using (Sim bpro = new Sim("bPro"))
            using (Sim rl00 = new Sim("RL00"))
            {
                AgentRun run = new AgentRun();
                // The scale listed as RL00 actually reports bPro in the high bits of its answers'
                // Control field, since ScaleSimulator puts the model there.
                run.Scale("LISTED_AS_RL00", bpro.Port, ScaleTypeEnum.RL00);
                // The fourth argument gives the scale the COD name "NOSUCHCOD".
                run.Scale("UNKNOWN_COD", rl00.Port, ScaleTypeEnum.RL00, "NOSUCHCOD");
                run.Data("ADV", new MT_CMD_A006 { AdvNo = 1, AdvText = "Sale" });
                run.Data("PLU", Plu(1, "Apple", 12.5m));
                run.Commands("LISTED_AS_RL00", AgentRun.Command("DOWN", "MT_CMD_A006", ControlTypeEnum.Update, "ADV"));
                run.Commands("UNKNOWN_COD", Cmd("DOWN", ControlTypeEnum.Update, "PLU"));
                run.Run();

                Assert.True(run.Result);
                // the model the scale reports wins over the list: the bPro converter's 124-byte record, not RL00's 62
                Assert.Contains(bpro.Lines, l => l.StartsWith("cmd A006 ctrl 1 write 1 x 124 bytes"));
                // a COD name without a converter of its own falls back to the model's plain converter
                Assert.Contains(rl00.Lines, l => l.StartsWith("cmd A001 ctrl 1 write 1 x 68 bytes"));
            }
        }
    }
}
