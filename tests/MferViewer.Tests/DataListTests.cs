/*
 * Drives the recording list dialog through its private handlers, called by name through the
 * TestEnv helpers, on recordings imported into the test data folder. Answering runs an action and
 * returns the texts of the message boxes it raised, answered with the given result. The tests
 * check that OK takes exactly one selected recording, that grid edits and the Edit form save to
 * the recordings on disk, and that Delete is refused while the open recording is selected.
 */
using System.Collections;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Alvefen.MferViewer.Data;
using Alvefen.MferViewer.Forms;
using Alvefen.MferViewer.Forms.Component;
using Xunit;

namespace Alvefen.MferViewer.Tests
{
    public class DataListTests : TestEnv
    {
        /// <summary>
        /// Opens the list as FrmMain.ShowDataList does: the dialog is shown and loads its rows on a
        /// background task, which this waits for.
        /// </summary>
        internal static DlgDataList OpenList(out DataListView view)
        {
            var dlg = new DlgDataList();
            view = Get<DataListView>(dlg, "_view");
            dlg.Show();
            // Waits up to about 5 seconds, 500 rounds of 10 ms, pumping messages so the background
            // load can bind its rows; if the load is slower, DataSource is still null and the
            // caller's row count checks fail.
            for (int i = 0; i < 500 && view.DataSource == null; i++)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            return dlg;
        }

        [Fact]
        public void ListOpensOneRecordingAndSavesGridEdits()
        {
            var a = Import("a.mwf", 60, 1, "甲", "A1");
            Import("b.mwf", 60, 1, "乙", "B1");
            DataListView view;
            var dlg = OpenList(out view);
            Assert.Equal(2, view.Rows.Count);

            // Both a multi-row selection and an empty selection are refused with a message before
            // a single row is tried.
            view.SetSelectedAll(true);
            Assert.Equal(2, view.SelectionList.Count);
            Assert.Equal(new[] { "複数のデータを開けません。" }, Answering(() => Call(dlg, "OK")));
            view.SetSelectedAll(false);
            Assert.Equal(new[] { "1つも選択されていません。" }, Answering(() => Call(dlg, "OK")));

            // A row is marked selected through the private list, as ticking it in the grid would.
            var rows = Get<IList>(view, "_list");
            rows[0].GetType().GetProperty("Selected").SetValue(rows[0], true);
            Call(dlg, "OK");
            Assert.Equal(DialogResult.OK, dlg.DialogResult);
            Assert.Equal(a.Dir, dlg.Selected.Dir);

            bool changed = false;
            view.DataChanged += () => changed = true;
            rows[0].GetType().GetProperty("PatientName").SetValue(rows[0], "丙");
            // The end-edit handler is called for column 4 of row 0 directly; the test expects it
            // to save that record and raise DataChanged.
            Call(view, "CellEndEditEvent", view, new DataGridViewCellEventArgs(4, 0));
            Assert.True(changed);
            // ReLoad reads the record back from its folder, showing the edit reached disk.
            Assert.Equal("丙", a.ReLoad().PatientName);
        }

        [Fact]
        public void EditGivesEverySelectedRecordOneNameAndID()
        {
            Import("a.mwf", 60, 1, "甲", "A1");
            Import("b.mwf", 60, 1, "乙", "B1");
            DataListView view;
            var dlg = OpenList(out view);
            bool changed = false;
            dlg.PatientInfChanged += () => changed = true;
            view.SetSelectedAll(true);

            // The confirmation lists the selected names; answering OK opens the edit form, where
            // the callback fills both fields and presses its OK.
            var messages = Answering(() => Call(dlg, "Edit"), DialogResult.OK, f =>
            {
                Get<TextBox>(f, "_tb_name").Text = "丁";
                Get<TextBox>(f, "_tb_id").Text = "D1";
                Call(f, "OK");
            });

            Assert.Equal(new[] { "以下のデータを編集します。よろしいですか？\n\n甲\n乙" }, messages);
            Assert.True(changed);
            Assert.All(Inf.LoadAll(), i => { Assert.Equal("丁", i.PatientName); Assert.Equal("D1", i.PatientID); });
        }

        [Fact]
        public void DeleteRemovesTheFoldersUnlessTheOpenRecordingIsAmongThem()
        {
            var a = Import("a.mwf", 60, 1);
            var b = Import("b.mwf", 60, 1);
            DataListView view;
            var dlg = OpenList(out view);
            // Marking a as open must block the whole delete, b included.
            dlg.Opened = a;
            view.SetSelectedAll(true);

            Assert.Equal(new[] { "オープン中のデータが選択されているため、削除できません。" }, Answering(() => Call(dlg, "Delete")));
            Assert.True(Directory.Exists(a.Dir) && Directory.Exists(b.Dir));

            dlg.Opened = null;
            // Cancelling the confirmation deletes nothing.
            Assert.Equal(new[] { "2件のデータを削除します。\nよろしいですか？" }, Answering(() => Call(dlg, "Delete"), DialogResult.Cancel));
            Assert.Equal(2, Inf.LoadAll().Count);
            Answering(() => Call(dlg, "Delete"));
            Assert.False(Directory.Exists(a.Dir) || Directory.Exists(b.Dir));
            Assert.Equal(0, view.Rows.Count);
        }
    }
}
