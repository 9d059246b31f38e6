/*
 * Lists the stored recordings returned by Inf.LoadAll, one bound Row per recording, showing load
 * and start times, patient fields, send status and, when configured, export status. Selection is
 * held in each Row's Selected flag, toggled by left clicks and shown through row colours;
 * SelectionList and Selected read that flag, not the grid's own selection. A double click passes
 * the recording to CellDoubleClicked. Edits to the ID and name columns are written back to the
 * Inf, saved, and reported through DataChanged. InitDatas loads on the calling thread, then
 * rebinds and rebuilds the columns on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using Alvefen.MferViewer.Common;
using Alvefen.MferViewer.Data;

namespace Alvefen.MferViewer.Forms.Component
{
    class DataListView : DGV
    {
        internal event Action<Inf> CellDoubleClicked;
        internal event Action DataChanged;

        DataGridViewColumn _c_selected;
        DataGridViewColumn _c_load_date;
        DataGridViewColumn _c_start_date;
        DataGridViewColumn _c_patient_name;
        DataGridViewColumn _c_patient_id;
        DataGridViewColumn _c_send_status;
        DataGridViewColumn _c_exported;
        SortableBindingList<Row> _list = new SortableBindingList<Row>();

        /// <summary>
        /// When false, no check box column is made and clicks do not toggle selection.
        /// </summary>
        bool _selectable = true;

        internal DataListView():base()
        {
            CellMouseClick += CellClicked;
            CellFormatting += CellFormattingEvent;
            CellMouseDoubleClick += CellDoubleClickEvent;
            CellBeginEdit += CellBeginEditEvent;
            CellEndEdit += CellEndEditEvent;
            DefaultCellStyle.SelectionBackColor = Color.White;
            DefaultCellStyle.SelectionForeColor = Color.Black;
        }

        /// <summary>
        /// Columns are built in InitDatas, so this must be set before that call for the check box
        /// column to follow it.
        /// </summary>
        internal bool Selectable
        {
            get { return _selectable; }
            set { _selectable = value; }
        }

        void CreateColumns()
        {
            if (_selectable)
            {
                // The check box column is added only when rows are selectable; the export column
                // depends on the External.Rsbase setting.
                _c_selected = CreateChk("", Row.NSelected, 30);
            }
            _c_load_date = CreateTextCol("取込日時", Row.NLoadDate, 100);
            _c_start_date = CreateTextCol("測定日時", Row.NStartDate, 100);
            _c_patient_id = CreateTextCol("ID", Row.NPatientID, 100);
            _c_patient_name = CreateTextCol("患者名", Row.NPatientName, 200);
            _c_send_status = CreateTextCol("送信状態", Row.NSendStatus, 100);
            var c2 = Conf2.Load();
            if (c2.External.Rsbase)
            {
                _c_exported = CreateTextCol("出力状態", Row.NExported, 100);
            }
        }


        internal Inf Selected
        {
            get
            {
                // Returns the first checked row in list order, or null when none is checked.
                return SelectionList.FirstOrDefault();
            }
        }

        internal List<Inf> SelectionList
        {
            get
            {
                return _list.Where(a => a.Selected).Select(a => a.SRC).ToList();
            }
        }

        void CellClicked(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (!_selectable) { return; }
            if (e.Button != MouseButtons.Left) { return; }

            var row = e.RowIndex;
            if (row < 0) { return; }
            var item = _list[row];
            // The Row's flag is the real selection state; the grid's own row selection is then set
            // to match it.
            item.Selected = !item.Selected;
            Rows[row].Selected = item.Selected;
        }

        void CellDoubleClickEvent(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left) { return; }

            var row = e.RowIndex;
            if (row < 0) { return; }
            var item = _list[row];
            if (CellDoubleClicked != null)
            {
                CellDoubleClicked(item.SRC);
            }
        }

        void CellFormattingEvent(object sender, DataGridViewCellFormattingEventArgs e)
        {
            if (e.RowIndex < 0) { return; }
            // Colours come from the flag, and SelectionBackColor is set to the same value, so a
            // grid-selected row does not look checked unless its flag is set.
            var color = _list[e.RowIndex].Selected ? SelectionBackColor : Color.White;
            var r = Rows[e.RowIndex];
            r.DefaultCellStyle.BackColor = color;
            r.DefaultCellStyle.SelectionBackColor = color;
        }
    
        void CellBeginEditEvent(object sender, DataGridViewCellCancelEventArgs e)
        {
            // Until the columns exist, every edit is cancelled; afterwards only the ID and name
            // cells can be edited.
            if (_c_patient_id == null) { e.Cancel = true; return; }
            var c = e.ColumnIndex;
            e.Cancel = c != _c_patient_id.Index && c != _c_patient_name.Index;
        }

        void CellEndEditEvent(object sender, DataGridViewCellEventArgs e)
        {
            // Binding has already written the edited text into the Row, so both fields are copied
            // to the Inf and saved.
            var r = _list[e.RowIndex];
            var inf = r.SRC;
            inf.PatientID = r.PatientID;
            inf.PatientName = r.PatientName;
            inf.Save();
            if (DataChanged != null) { DataChanged(); }
        }
        internal void InitDatas()
        {
            var list = new SortableBindingList<Row>();
            foreach(var inf in Inf.LoadAll())
            {
                list.Add(new Row(inf));
            }
            // Runs on the UI thread: the old source and columns are cleared before rebinding, and
            // _list is swapped last so the click and format handlers index the list the grid now
            // shows.
            Action action = new Action(() =>
            {
                this.DataSource = null;
                Columns.Clear();
                this.DataSource = list;
                CreateColumns();
                _list = list;
            });
            Invoke(action);
        }

        internal void SetSelectedAll(bool selected)
        {
            if (_list == null) { return; }
            foreach(var r in _list)
            {
                // Rows do not raise change events, so the Refresh below is what makes
                // CellFormatting repaint the new colours.
                r.Selected = selected;
            }
            this.Refresh();
        }
        private class Row : DGVRow<Inf> 
        {
            public const string NSelected = "Selected";
            internal const string NLoadDate = "LoadDate";
            internal const string NStartDate = "StartDate";
            internal const string NPatientName = "PatientName";
            internal const string NPatientID = "PatientID";
            internal const string NSendStatus = "SendStatus";
            internal const string NExported = "Exported";
            public bool Selected { get; set; }
        
            public string LoadDate { get; set; }
            public string StartDate { get; set; }
            public string PatientName { get; set; }
            public string PatientID { get; set; }
            public string SendStatus { get; set; }
            public string Exported { get; set; }
            public bool ExportedState { get; set; }

            public Row(Inf inf) : base(inf)
            {
                Selected = false;
                var date_format = "yyyy/MM/dd HH:mm";
                LoadDate = inf.LoadDate.ToString(date_format);
                StartDate = inf.StartDate.ToString(date_format);
                PatientName = inf.PatientName;
                PatientID = inf.PatientID;
                SendStatus = inf.Sended ? "送信済み" : "未送信";
                // Export status reflects whether the PDF exists when the row is built; it is not
                // rechecked later.
                ExportedState = File.Exists(inf.ExprotedPDFPath);
                Exported = ExportedState ? "出力済み" : "未出力";
            }
        }
    }
}
