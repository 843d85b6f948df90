/*
 * Shows a window that tracks a transfer with one list row per scale and command, updated by calls
 * from a transfer thread. Each public update method wraps its work in a delegate and hands it to
 * Post. Post holds the delegate in _pending until the form has been shown, and otherwise queues it
 * on the UI thread with BeginInvoke; OnShown then flushes the held delegates in order. Rows are
 * found by device ID and command ID text, so a pair's progress, completion and error updates only
 * show after AddScale has added its row, except on the "ALL" error path. The two buttons raise
 * StopTransfer and StopScaleTransfer for a subscriber to act on, and TransferComplete closes the
 * form.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using MTStdDataExchange.Entity;

namespace GarsaVik
{
    /// <summary>
    /// 传输进度窗口: 每台秤每个指令一行
    /// </summary>
    public class FrmProgress : Form
    {
        /// <summary>
        /// Raised by the Stop button with no arguments; the subscriber decides how to end the whole
        /// transfer.
        /// </summary>
        public delegate void OnStopTransfer();
        public event OnStopTransfer StopTransfer;
        /// <summary>
        /// Raised by Stop Scale with the ScaleID that AddScale stored in the selected row's Tag.
        /// </summary>
        public delegate void OnStopScaleTransfer(int scaleID);
        public event OnStopScaleTransfer StopScaleTransfer;

        private CustomListView lvScale;
        private Label lblStatus;
        private Button btnStop;
        private Button btnStopScale;

        /// <summary>
        /// 窗口显示之前收到的调用
        /// </summary>
        private List<MethodInvoker> _pending = new List<MethodInvoker>();
        /// <summary>
        /// Set in OnShown under the _pending lock, and Post reads it under the same lock. A
        /// delegate is therefore either held in _pending before the flush or sent after it, so the
        /// flush misses none.
        /// </summary>
        private bool _shown = false;

        public FrmProgress()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.lvScale = new CustomListView();
            this.lblStatus = new Label();
            this.btnStop = new Button();
            this.btnStopScale = new Button();

            this.lvScale.View = View.Details;
            this.lvScale.FullRowSelect = true;
            this.lvScale.MultiSelect = false;
            this.lvScale.Location = new Point(8, 8);
            this.lvScale.Size = new Size(584, 260);
            this.lvScale.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.lvScale.Columns.Add("Scale", 90);
            this.lvScale.Columns.Add("Command", 130);
            this.lvScale.Columns.Add("Total", 60);
            this.lvScale.Columns.Add("Succeeded", 80);
            this.lvScale.Columns.Add("Failed", 60);
            this.lvScale.Columns.Add("Status", 160);

            this.lblStatus.Location = new Point(8, 278);
            this.lblStatus.Size = new Size(380, 23);
            this.lblStatus.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.lblStatus.Text = Resource.Resource.PrepareData;

            this.btnStopScale.Location = new Point(396, 274);
            this.btnStopScale.Size = new Size(110, 27);
            this.btnStopScale.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnStopScale.Text = "Stop Scale";
            this.btnStopScale.Click += new EventHandler(btnStopScale_Click);

            this.btnStop.Location = new Point(512, 274);
            this.btnStop.Size = new Size(80, 27);
            this.btnStop.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnStop.Text = "Stop";
            this.btnStop.Click += new EventHandler(btnStop_Click);

            this.ClientSize = new Size(600, 310);
            this.Controls.Add(this.lvScale);
            this.Controls.Add(this.lblStatus);
            this.Controls.Add(this.btnStopScale);
            this.Controls.Add(this.btnStop);
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "GarsaVik";
        }

        #region 界面事件

        private void btnStop_Click(object sender, EventArgs e)
        {
            if (StopTransfer != null)
                StopTransfer();
        }

        private void btnStopScale_Click(object sender, EventArgs e)
        {
            // 秤出错时加入的行没有秤号
            if (lvScale.SelectedItems.Count == 0 || StopScaleTransfer == null || lvScale.SelectedItems[0].Tag == null)
                return;
            // Tag holds the boxed int set in AddScale, so this unboxing cast matches it.
            StopScaleTransfer((int)lvScale.SelectedItems[0].Tag);
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            lock (_pending)
            {
                _shown = true;
                foreach (MethodInvoker action in _pending)
                {
                    // BeginInvoke makes the actions run after OnShown returns, in the order they
                    // were posted. Because this happens inside the lock, any Post from another
                    // thread queues its delegate behind them.
                    BeginInvoke(action);
                }
                _pending.Clear();
            }
        }

        #endregion

        #region 传输线程调用

        /// <summary>
        /// Reads the scale and command fields on the calling thread, so the delegate, which may run
        /// later on the UI thread, uses the values as they were at the call.
        /// </summary>
        public void AddScale(MTStdScaleInfo scaleInfo, MTStdCommand command)
        {
            int scaleID = scaleInfo.ScaleID;
            string deviceID = scaleInfo.DeviceID;
            string commandID = command.CommandID;
            Post(delegate
            {
                // A repeated AddScale for the same device and command adds no second row.
                if (FindRow(deviceID, commandID) != null)
                    return;
                ListViewItem item = new ListViewItem(new string[] { deviceID, commandID, "0", "0", "0", "" });
                item.Tag = scaleID;
                lvScale.Items.Add(item);
            });
        }

        public void ScalePrepare(string deviceID, string commandID)
        {
            // Null counts keeps the Total, Succeeded and Failed cells; only Status changes.
            Post(delegate { SetRow(deviceID, commandID, null, Resource.Resource.PrepareData); });
        }

        public void ScaleProgress(string deviceID, string commandID, int total, int successed, int failed)
        {
            // Null status keeps the Status cell. For example, total 10, successed 7 and failed 2
            // write "10", "7" and "2" into columns 2 to 4.
            Post(delegate { SetRow(deviceID, commandID, new int[] { total, successed, failed }, null); });
        }

        public void ScaleTransferComplete(string deviceID, string commandID, int total, int successed, int failed)
        {
            // Sets the counts as ScaleProgress does, and sets "OK" as the status.
            Post(delegate { SetRow(deviceID, commandID, new int[] { total, successed, failed }, "OK"); });
        }

        public void ScaleTransferError(string deviceID, string commandID, ErrorCodeEnum errorcode)
        {
            Post(delegate
            {
                // The resource named after the error code is used as a format string, with {0} as
                // the device ID and {1} as the command ID.
                string text = string.Format(Resource.Resource.ResourceManager.GetString(errorcode.ToString()), deviceID, commandID);
                // An ordinary command updates only its own row, and through SetRow does nothing if
                // that row is missing.
                if (commandID != "ALL")
                {
                    SetRow(deviceID, commandID, null, text);
                    return;
                }
                // For "ALL", every row of the device gets the error text, whatever its command.
                bool found = false;
                foreach (ListViewItem item in lvScale.Items)
                {
                    if (item.SubItems[0].Text == deviceID)
                    {
                        item.SubItems[5].Text = text;
                        found = true;
                    }
                }
                if (!found)
                {
                    // With no row for the device, a new row shows the error; it has no Tag, so
                    // Stop Scale ignores it.
                    lvScale.Items.Add(new ListViewItem(new string[] { deviceID, commandID, "", "", "", text }));
                }
            });
        }

        public void TransferComplete()
        {
            Post(delegate
            {
                lblStatus.Text = Resource.Resource.CompleteTransfer;
                // Runs on the UI thread like every other update, so the form closes only after the
                // updates posted before this one.
                Close();
            });
        }

        #endregion

        /// <summary>
        /// 在窗口线程上执行; 窗口显示之前先保存
        /// </summary>
        private void Post(MethodInvoker action)
        {
            lock (_pending)
            {
                if (!_shown)
                {
                    _pending.Add(action);
                    return;
                }
            }
            // BeginInvoke needs the form's window handle, and a disposed form has none, so the
            // action is dropped.
            if (!IsDisposed)
            {
                BeginInvoke(action);
            }
        }

        /// <summary>
        /// Linear search on the first two cell texts; it returns the first match, or null when no
        /// row has that device and command.
        /// </summary>
        private ListViewItem FindRow(string deviceID, string commandID)
        {
            foreach (ListViewItem item in lvScale.Items)
            {
                if (item.SubItems[0].Text == deviceID && item.SubItems[1].Text == commandID)
                    return item;
            }
            return null;
        }

        /// <summary>
        /// When given, counts fill cells from column 2 onward in order, and status fills column 5.
        /// A null for either leaves its cells unchanged, and a missing row makes the call do
        /// nothing.
        /// </summary>
        private void SetRow(string deviceID, string commandID, int[] counts, string status)
        {
            ListViewItem item = FindRow(deviceID, commandID);
            if (item == null)
                return;
            if (counts != null)
            {
                for (int i = 0; i < counts.Length; i++)
                    item.SubItems[i + 2].Text = counts[i].ToString();
            }
            if (status != null)
                item.SubItems[5].Text = status;
        }
    }
}
