/*
 * Lists records in a grid and sends each one's MFER file to the server, showing a status for each
 * row. Send walks the bound list, skips rows already sent, sends the first .mwf file found in each
 * record's folder and writes the outcome into the row. Row colouring stays off until the first
 * Send. After that, the CellFormatting handler paints unsent rows red and sent rows black.
 */
using Alvefen.MferViewer.Common;
using Alvefen.MferViewer.Data;
using Alvefen.MferViewer.Forms.Component;
using Alvefen.MferViewer.ServerAPIs;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Alvefen.MferViewer.Forms
{
    class DlgSendData : BaseForm
    {
        DataGridViewColumn _c_load_date, _c_start_date;
        DataGridViewColumn _c_patient_name, _c_patient_id;
        DataGridViewColumn _c_description;
        DGV _view;

        /// <summary>
        /// The grid is bound directly to this list, so CellFormattingEvent can look rows up by the
        /// grid's row index.
        /// </summary>
        SortableBindingList<Row> _list;
        List<Inf> _datas;


        class Row : DGVRow<Inf>
        {
            /// <summary>
            /// Each constant equals its property's name and is passed to CreateTextCol for that
            /// column.
            /// </summary>
            internal const string NLoadDate = "LoadDate";
            internal const string NStartDate = "StartDate";
            internal const string NPatientName = "PatientName";
            internal const string NPatientID = "PatientID";
            internal const string NSendDescription = "SendDescription";

            public string LoadDate { get; set; }
            public string StartDate { get; set; }
            public string PatientName { get; set; }
            public string PatientID { get; set; }
            public string SendDescription { get; set; }

            /// <summary>
            /// Send result for this row within this dialog. It is separate from the record's own
            /// Sended flag, which is set only on success.
            /// </summary>
            internal bool Sended { get; set; }

            public Row(Inf inf) : base(inf)
            {
                Sended = false;
                SendDescription = "";
                // Both dates use year/month/day with 24-hour time to the minute.
                var format = "yyyy/MM/dd HH:mm";
                LoadDate = inf.LoadDate.ToString(format);
                StartDate = inf.StartDate.ToString(format);
                PatientName = inf.PatientName;
                PatientID = inf.PatientID;
            }
        }

        internal DlgSendData(List<Inf> datas)
        {
            _datas = datas;
            Init();
        }

        void Init()
        {
            SuspendLayout();
            CreateCenter();
            CreateBottom();

            // Runs after CreateCenter because it binds to and adds columns on _view.
            InitDataView();
            FormBorderStyle = FormBorderStyle.SizableToolWindow;
            StartPosition = FormStartPosition.CenterParent;
            Size = new Size(650, 300);
            ResumeLayout();
        }

        void CreateBottom()
        {
            var t = CreateT(1, 2);
            t.Dock = DockStyle.Bottom;
            t.Pack();
            this.Add(t);
            var p = new FlowLayoutPanel();
            p.FlowDirection = FlowDirection.RightToLeft;
            p.Pack();
            t.Add(p);
            p.Add(CreateButton("送信", Send));
            p = new FlowLayoutPanel();
            p.Dock = DockStyle.Bottom;
            p.FlowDirection = FlowDirection.RightToLeft;
            p.Pack();
            t.Add(p);
            p.Add(CreateButton("閉じる", Close));
        }

        void CreateCenter()
        {
            var view = new DGV();
            view.EditMode = DataGridViewEditMode.EditProgrammatically;
            view.DefaultCellStyle.SelectionBackColor = Color.White;
            view.DefaultCellStyle.SelectionForeColor = Color.Black;

            view.Dock = DockStyle.Fill;
            view.CellFormatting += this.CellFormattingEvent;
            this.Add(view);
            _view = view;
        }


        void CellFormattingEvent(object sender, DataGridViewCellFormattingEventArgs e)
        {
            // No row has a result until the first Send, so the default grid colours are kept.
            if (_unsended) return;

            // Rows that failed or were skipped turn red. For example, a row with no .mwf file
            // stays red with its message.
            var color = _list[e.RowIndex].Sended ? Color.Black : Color.Red;

            var r = _view.Rows[e.RowIndex];
            r.DefaultCellStyle.ForeColor = color;
            r.DefaultCellStyle.SelectionForeColor = color;
        }

        void CreateColumns()
        {
            var dgv = _view;

            _c_load_date = dgv.CreateTextCol("取込日時", Row.NLoadDate, 100);
            _c_start_date = dgv.CreateTextCol("測定日時", Row.NStartDate, 100);

            _c_patient_id = dgv.CreateTextCol("ID", Row.NPatientID, 100);
            _c_patient_name = dgv.CreateTextCol("患者名", Row.NPatientName, 100);

            _c_description = dgv.CreateTextCol("送信状態", Row.NSendDescription, 200);
        }

        void InitDataView()
        {
            var l = new SortableBindingList<Row>();
            foreach (var i in _datas) { l.Add(new Row(i)); }

            _list = l;
            var dgv = _view;
            // Clearing the binding and columns before rebinding means no earlier column survives
            // into the new binding.
            dgv.DataSource = null;
            dgv.Columns.Clear();
            dgv.DataSource = _list;

            CreateColumns();
        }

        bool _unsended = true;
        void Send()
        {
            this.Cursor = Cursors.WaitCursor;
            // Connection settings are loaded once and shared by every row in this pass.
            var conf = Conf2.Load(); //接続情報は共通
            foreach (var r in _list)
            {
                // Rows already sent are skipped, so pressing Send again retries only the rows that
                // failed.
                if (r.Sended) { continue; }
                var i = r.SRC;
                // Only the record's own folder is searched. When several .mwf files exist, the
                // first one returned is sent.
                var fs = System.IO.Directory.GetFiles(i.Dir, "*.mwf");
                //MFERファイルが無い場合
                if (fs.Length == 0)
                {
                    r.Sended = false;
                    r.SendDescription = "MFERファイルが無いため送信できません。";
                    continue;
                }

                var res = ServerAPI.SendData(conf, i, fs.First());

                if (res.IsError)
                {
                    r.Sended = false;
                    r.SendDescription = res.message;
                }
                else
                {
                    r.Sended = true;
                    r.SendDescription = "送信完了";
                    //送信データを保存する
                    i.Sended = true;
                    // On success the record itself is flagged and saved, so the sent state lasts
                    // beyond this dialog.
                    i.Save();
                }
            }
            // Turns on colouring, and Refresh repaints so the formatter runs with the new results.
            _unsended = false;
            _view.Refresh();
            this.Cursor = Cursors.Default;
        }

    }
}
