/*
 * Lists the .mwf files found on removable drives, one bound Row per file with filename, start time
 * and patient name and ID. A drive that has an EP501.ini anywhere in its tree is read as EP501
 * data, and empty patient names are filled with "EP501". RefreshData scans every removable drive,
 * reports progress and per-drive errors through UpdateMsg, then rebinds the grid on the UI thread.
 * Selection is a per-row Selected flag toggled by left clicks and shown through row colours;
 * SelectionList returns the checked rows.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using Alvefen.MferViewer.Common;
using Alvefen.MferViewer.Mfer;

namespace Alvefen.MferViewer.Forms.Component
{
    class DataLoadView : DGV
    {
        DataGridViewColumn _c_selected;
        DataGridViewColumn _c_filename;
        DataGridViewColumn _c_startdate;
        DataGridViewColumn _c_patient_name;
        DataGridViewColumn _c_patient_id;
        /// <summary>
        /// Set while RefreshData runs, so a call that overlaps a running refresh returns at once.
        /// </summary>
        bool _refreshing;
        internal List<Row> SelectionList
        {
            get { return _list.Where(a => a.Selected).ToList(); }
        }
        SortableBindingList<Row> _list = new SortableBindingList<Row>(); 
        internal DataLoadView()
        {
            MultiSelect = false;
            // Cells cannot be edited by the user; the check box shows the Selected flag, which
            // changes through clicks.
            EditMode = DataGridViewEditMode.EditProgrammatically;
            CellMouseClick += CellClicked;
            CellFormatting += CellFormattingEvent;
            DefaultCellStyle.SelectionBackColor = Color.White;
            DefaultCellStyle.SelectionForeColor = Color.Black;
        }

        void CreateColumns()
        {
            _c_selected = CreateChk("", Row.NSelected, 30);
            _c_filename = CreateTextCol("ファイル名", Row.NFilename, 100);
            _c_startdate = CreateTextCol("測定日時", Row.NStartDate, 100);
            _c_patient_name = CreateTextCol("患者名", Row.NPatientName, 100);
            _c_patient_id = CreateTextCol("患者ID", Row.NPatientID, 100);
        }

        void CellClicked(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left) { return; }

            var row = e.RowIndex;
            if (row < 0) { return; }
            var item = _list[row];
            item.Selected = !item.Selected;
            Rows[row].Selected = item.Selected;
        }

        void CellFormattingEvent(object sender, DataGridViewCellFormattingEventArgs e)
        {
            if (e.RowIndex < 0) { return; }
            var color = _list[e.RowIndex].Selected ? SelectionBackColor: Color.White;
            var r = Rows[e.RowIndex];
            r.DefaultCellStyle.BackColor = color;
            r.DefaultCellStyle.SelectionBackColor = color;
        }

        internal event Action<string> UpdateMsg;
        internal void RefreshData()
        {
            if (_refreshing) { return; }
            _refreshing = true;
            if (UpdateMsg != null)
            {
                UpdateMsg("読み込み中");
            }
            // 一覧作成
            var list = new SortableBindingList<Row>();
            var sb = new StringBuilder();
            // Each removable drive is scanned on its own; an exception on one drive is recorded
            // with the drive name and the scan goes on to the next drive.
            foreach (var di in DriveInfo.GetDrives())
            {
                if (di.DriveType == DriveType.Removable)
                {
                    try
                    {
                        // LoadEp501 returns false when no EP501.ini is found, and the drive is
                        // then read as plain MFER files.
                        if (!LoadEp501(di.Name, list))
                        {
                            LoadData(di.Name, list);
                        }
                    }
                    catch (Exception ex)
                    {
                        sb.Append(di.Name + " " + ex.Message + "\n");
                    }
                }
            }
            // Collected errors replace the completion message; the grid is still rebound with
            // whatever rows were loaded.
            if (sb.Length != 0)
            {
                if (UpdateMsg != null) { UpdateMsg(sb.ToString()); }
            }
            else
            {
                if (UpdateMsg != null) { UpdateMsg("読み込み完了"); }
            }
            // UIは同期スレッドから
            Action action = new Action(() =>
            {
                this.DataSource = null;
                Columns.Clear();
                this.DataSource = list;
                CreateColumns();
                _list = list;
            });
            // Invoke waits for the rebinding to finish, so the flag is cleared only after the new
            // list is shown.
            Invoke(action);
            _refreshing = false;
        }

        bool LoadEp501(string dir, SortableBindingList<Row> dst)
        {
            // EP501ファイル名固定
            if (Directory.GetFiles(dir, "EP501.ini", SearchOption.AllDirectories).Length == 0) { return false; }
            foreach(var f in Directory.GetFiles(dir, "*.mwf", SearchOption.AllDirectories))
            {
                var mwf= new MferInfo();
                mwf.Load(f);
                if (string.IsNullOrEmpty(mwf.PatientName))
                {
                    // EP501 files without a patient name get a fixed name so the row is not blank.
                    mwf.PatientName = "EP501";
                }
                var row = new Row(mwf, true);
                dst.Add(row);
            }

            return true;
        }

        void LoadData(string dir, SortableBindingList<Row> dst)
        {
            foreach (var f in Directory.GetFiles(dir, "*.mwf", SearchOption.AllDirectories))
            {
                var mwf = new MferInfo();
                mwf.Load(f);
                var row = new Row(mwf, false);
                dst.Add(row);
            }
        }
        internal class Row : DGVRow<MferInfo>
        {
            internal const string NSelected = "Selected";
            internal const string NFilename = "Filename";
            internal const string NStartDate = "StartDate";
            internal const string NPatientName = "PatientName";
            internal const string NPatientID = "PatientID";
            public bool Selected { get; set; }
            public string Filename { get; set; }
            public string StartDate { get; set; }
            public string PatientName { get; set; }
            public string PatientID { get; set; }
            internal bool EP501 { get; set; }
            /// <summary>
            /// Display fields are copied from the MferInfo when the row is created; the ep501 flag
            /// records which loader produced it.
            /// </summary>
            public Row(MferInfo m, bool ep501) 
                : base(m) 
            {
                Selected = false;
                StartDate = m.Date.ToString("yyyy/MM/dd HH:mm");
                PatientName = m.PatientName;
                PatientID = m.PatientID;
                Filename = m.Filename;
                EP501 = ep501;
            }
        }
    }
}
