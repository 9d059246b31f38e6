/*
 * Shows the entries a DataLoadView offers for loading and returns the rows the user picked. The
 * view is refreshed on a background task once the dialog is shown, by the 再読込み button, and
 * whenever the device-change message reports a device arriving or being removed. The view's
 * progress text reaches the top label through UpdateMsg. OK and a double-click both copy the
 * view's selection into SelectionList and close with OK.
 */
using Alvefen.MferViewer.Forms.Component;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Drawing;
using static Alvefen.MferViewer.Forms.Component.DataLoadView;

namespace Alvefen.MferViewer.Forms
{
    class DlgDataLoad : BaseForm
    {
        /// <summary>
        /// Status line whose text comes only from the view through UpdateMsg.
        /// </summary>
        Label _lbl_msg;
        DataLoadView _view;
        // ------
        // CTOR
        // ------
        internal DlgDataLoad()
        {
            Init();
            Shown += ShownEvent;
        }

        /// <summary>
        /// The first load runs on a worker after the dialog is shown, so the window is visible and
        /// ready for Invoke before the refresh begins.
        /// </summary>
        private void ShownEvent(object sender, EventArgs e)
        {
            Task.Factory.StartNew(() => RefreshView());
        }

        private void Init()
        {
            this.SuspendLayout();
            CreateCenter();
            CreateTop();
            CreateBottom();
            StartPosition = FormStartPosition.CenterParent;
            Size = new Size(600, 300);
            Text = "データロード";
            DialogResult = DialogResult.Cancel;
            this.ResumeLayout();
        }
        /// <summary>
        /// 上部の作成
        /// </summary>
        private void CreateTop()
        {
            var p = new FlowLayoutPanel();
            p.Padding = new Padding(10);
            p.Dock = DockStyle.Top;
            p.Pack();
            this.Add(p);

            _lbl_msg = CreateLabel("");
            p.Add(_lbl_msg);
        }

        /// <summary>
        /// 下部の作成
        /// </summary>
        private void CreateBottom()
        {
            var pnl = CreateT(1, 2);
            pnl.Pack();
            pnl.Dock = DockStyle.Bottom;
            this.Add(pnl);

            FlowLayoutPanel flL = new FlowLayoutPanel();
            flL.Pack();
            flL.Dock = DockStyle.Fill;
            pnl.Add(flL);
            flL.Add(CreateButton("再読込み", RefreshView));

            FlowLayoutPanel flR = new FlowLayoutPanel();
            flR.Dock = DockStyle.Fill;
            flR.FlowDirection = FlowDirection.RightToLeft;
            flR.Pack();
            pnl.Add(flR);
            flR.Add(CreateButton("Cancel", Cancel));
            flR.Add(CreateButton("OK", OK));
        }

        /// <summary>
        /// 中央部の作成
        /// </summary>
        private void CreateCenter()
        {
            _view = new DataLoadView();
            _view.Dock = DockStyle.Fill;
            _view.CellDoubleClick += ViewDoubleClicked;
            _view.UpdateMsg += UpdateMsg;
            this.Add(_view);
        }

        /// <summary>
        /// UpdateMsg can fire during the background refresh, so the label is changed through Invoke
        /// on the UI thread.
        /// </summary>
        private void UpdateMsg(string msg)
        {
            this.Invoke(() => _lbl_msg.Text = msg);
        }

        /// <summary>
        /// A double-click goes through OK, so it applies the same rule that at least one row must
        /// be selected.
        /// </summary>
        private void ViewDoubleClicked(object sender, DataGridViewCellEventArgs e)
        {
            OK();
        }

        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            // The list is reread when a device arrives or is removed.
            if (m.Msg == (int)WM.DEVICECHANGE)
            {  // DEVICECHANGE
                // WParam carries the device event type; arrival and removal-complete start a
                // reread on the UI thread, and all other event types are ignored.
                DBT wparam = (DBT)m.WParam.ToInt32();
                switch (wparam)
                {
                    case DBT.DBT_DEVICEARRIVAL:
                    case DBT.DBT_DEVICEREMOVECOMPLETE:
                        RefreshView(); break;
                }
            }
        }

        /// <summary>
        /// The Shown task, the 再読込み button and device messages all come here, so RefreshData may
        /// run on either a worker or the UI thread.
        /// </summary>
        private void RefreshView()
        {
            _view.RefreshData();
        }

        

        /// <summary>
        /// Cancel
        /// </summary>
        private void Cancel()
        {
            Close();
        }
        /// <summary>
        /// 取り込み対象リスト
        /// <para>OK()により確定</para>
        /// </summary>
        internal List<Row> SelectionList { get; set; }
        /// <summary>
        /// OK(決定)
        /// </summary>
        private void OK()
        {
            List<Row> list = _view.SelectionList;
            // An empty selection keeps the dialog open; SelectionList is filled only here, so it
            // stays unset after Cancel.
            if (list.Count == 0)
            {
                MB.Error(this, "ロードするファイルを選択してください。");
                return;
            }

            SelectionList = list;
            DialogResult = DialogResult.OK;
            Close();
        }


    }
}
