/*
 * Lists saved recordings in a DataListView and lets the user open one, or delete, send, print,
 * edit, or export the checked entries, or change the data folder. Each action reads the view's
 * SelectionList, works on those Inf objects and then reloads the list with InitDatas. Printing and
 * export share one rendering path. Jpg sizes a page at 300 dots per inch, and CreateJpg4Print
 * draws one WaveDrawer page into an image file. Printing then queues these files in _printCache
 * for PrintPageAll, while export combines them into a PDF. Selected returns the chosen Inf when
 * the dialog closes with OK.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Drawing;
using System.Drawing.Printing;
using System.Threading.Tasks;
using System.Windows.Forms;
using Alvefen.MferViewer.Common;
using Alvefen.MferViewer.Data;
using System.IO;

using Alvefen.MferViewer.Drawing;
using Alvefen.MferViewer.Forms.Component;


namespace Alvefen.MferViewer.Forms
{
    /// <summary>
    /// データリスト表示ダイアログ
    /// </summary>
    class DlgDataList : BaseForm
    {
        /// <summary>
        /// Checked-row list that every header and footer action reads through SelectionList; it is
        /// created in CreateCenter before any button can be clicked.
        /// </summary>
        private DataListView _view;
        /// <summary>
        /// 選択されたデータ
        /// </summary>
        public Inf Selected { get; set; }
        /// <summary>
        /// 開いているデータのディレクトリ
        /// </summary>
        public Inf Opened { get; set; }

        #region コンストラクタ
        /// <summary>
        /// コンストラクタ
        /// </summary>
        internal DlgDataList()
        {
            Init();
            // Init must run first so _view exists. The list loads on a background task once the
            // dialog is shown, so the window exists for InitDatas' Invoke and appears first.
            Shown += (s, e) => Task.Factory.StartNew(() => _view.InitDatas());
        }
        /// <summary>
        /// 初期化処理
        /// </summary>
        private void Init()
        {
            this.SuspendLayout();
            // Cancel is the default result, so any close that does not go through Commit reports
            // Cancel to the caller.
            DialogResult = DialogResult.Cancel;

            CreateCenter();
            CreateTop();
            CreateBottom();
            Size = new Size(900, 300);
            StartPosition = FormStartPosition.CenterParent;
            this.ResumeLayout();
        }

        /// <summary>
        /// 上部の作成
        /// </summary>
        private void CreateTop()
        {
            var pnl = CreateT(1, 2);
            pnl.Dock = DockStyle.Top;
            pnl.Pack();
            this.Add(pnl);

            FlowLayoutPanel fltop = new FlowLayoutPanel();
            fltop.Dock = DockStyle.Fill;
            fltop.Pack();
            pnl.Add(fltop);
            // 全選択 and 全解除 check or uncheck every row of the view through SetSelectedAll.
            fltop.Add(CreateButton("全選択", () => _view.SetSelectedAll(true)));
            fltop.Add(CreateButton("全解除", () => _view.SetSelectedAll(false)));

            FlowLayoutPanel flBot = new FlowLayoutPanel();
            flBot.Dock = DockStyle.Fill;
            // RightToLeft places the first added button at the right edge, so the row reads エクスポート
            // (when present), 編集, 印刷, 送信, 削除 from left to right.
            flBot.FlowDirection = FlowDirection.RightToLeft;
            flBot.Pack();
            pnl.Add(flBot);
            flBot.Add(CreateButton("削除", Delete));
            flBot.Add(CreateButton("送信", Send));
            flBot.Add(CreateButton("印刷", Print));
            flBot.Add(CreateButton("編集", Edit));
            // The PDF export button is added only when the loaded configuration's External.Rsbase
            // flag is set, and the flag is checked once, when the dialog is built.
            if (Conf2.Load().External.Rsbase)
            {
                flBot.Add(CreateButton("エクスポート", ExportPDF)); 
            }
        }
        /// <summary>
        /// 下部の組み立て
        /// </summary>
        private void CreateBottom()
        {
            var pnl = CreateT(1, 2);
            pnl.Dock = DockStyle.Bottom;
            pnl.Pack();
            this.Add(pnl);

            var flL = new FlowLayoutPanel();
            pnl.Add(flL);
            flL.Pack();
            flL.Add(CreateButton("保存先", ChangeDir));

            var flR = new FlowLayoutPanel();
            flR.Dock = DockStyle.Bottom;
            // RightToLeft puts Cancel at the far right with OK just to its left.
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
            _view = new DataListView();
            _view.Dock = DockStyle.Fill;
            // Double-clicking a row commits that row's Inf directly and skips the selection-count
            // checks that OK makes.
            _view.CellDoubleClicked += Commit;
            // Changes reported by the view are passed on to this dialog's own PatientInfChanged
            // subscribers.
            _view.DataChanged += () => PatientInfChanged?.Invoke();
            this.Add(_view);
        }
        /// <summary>
        /// Viewで開いているデータかどうか
        /// </summary>
        /// <param name="inf"></param>
        /// <returns></returns>
        private bool IsOpenedData(Inf inf)
        {
            // Entries are matched on Dir only, so two Inf objects for the same folder count as the
            // same data; with nothing open the answer is false for every entry.
            if (Opened == null) { return false; }
            return Opened.Dir == inf.Dir;
        }
        #endregion

        #region フッター処理
        /// <summary>
        /// Cancel
        /// </summary>
        private void Cancel()
        {
            Close();
        }
        /// <summary>
        /// Ok
        /// </summary>
        private void OK()
        {
            var slist = _view.SelectionList;
            int cnt = slist.Count;
            // Exactly one checked row is required: with zero rows the first message is shown and
            // with two or more the second, e.g. three checked rows give cnt 3, and in either case
            // the dialog stays open.
            if (cnt == 0) 
            {
                MB.Error(this, "1つも選択されていません。");
                return;
            }
            if (cnt != 1)
            {
                MB.Error(this, "複数のデータを開けません。");
                return;
            }
            Commit(slist.First());
        }
        /// <summary>
        /// 確定処理
        /// </summary>
        /// <param name="inf"></param>
        private void Commit(Inf inf)
        {
            // DialogResult and Selected are both filled before Close, so the modal caller sees OK
            // together with the chosen Inf.
            DialogResult = DialogResult.OK;
            Selected     = inf;
            Close();
        }
        #endregion

        #region ヘッダ処理
        /// <summary>
        /// 削除
        /// </summary>
        private void Delete()
        {
            var list = _view.SelectionList;
            if (list.Count == 0)
            {
                MB.Error(this, "1つも選択されていません。");
                return;
            }
            var opened = Opened;
            if (opened != null)
            { 
                var opendir = opened.Dir;
                // If the selection contains the folder currently open, the whole request is
                // refused, and none of the other selected rows are deleted either.
                if (list.Exists(i => i.Dir == opendir))
                {
                    MB.Error(this, "オープン中のデータが選択されているため、削除できません。");
                    return;
                }
            }
            // The prompt shows the number of selected rows, e.g. 3件; any answer other than OK
            // cancels the deletion.
            if (MB.Confirm(this, $"{list.Count}件のデータを削除します。\nよろしいですか？") != DialogResult.OK)
                return;

            foreach (var inf in list)
            {
                // Each entry's folder is removed recursively with its files; an exception here
                // ends the loop, and the reload below does not run.
                Directory.Delete(inf.Dir, true);
            }
            _view.InitDatas();
        }

        /// <summary>
        /// 選択されているデータを送信する
        /// </summary>
        private void Send()
        {
            var list = _view.SelectionList;
            if (list.Count == 0)
            {
                MB.Error(this, "1つも選択されていません。");
                return;
            }

            // The send dialog gets the selected Inf list, and the list is reloaded afterwards
            // whatever that dialog returns.
            var dlg = new DlgSendData(list);
            dlg.ShowDialog(this);

            _view.InitDatas();
        }

        /// <summary>
        /// 保存先Directoryの変更
        /// </summary>
        private void ChangeDir()
        {
            var conf = Conf2.Load();
            FolderBrowserDialog dlg = new FolderBrowserDialog();
            var cdir = conf.DataDir;
            // The folder browser starts at the current data folder, and cancelling it leaves the
            // configuration untouched.
            dlg.SelectedPath = cdir;
            dlg.ShowNewFolderButton = true;
            if (dlg.ShowDialog(this) != DialogResult.OK) return;

            // The new folder is saved before reloading. If InitDatas throws, the previous folder
            // cdir is written back and saved and the exception message is shown, so an unusable
            // choice does not remain in the configuration.
            conf.DataDir = dlg.SelectedPath;
            conf.Save();
            try
            {
                _view.InitDatas();
            }
            catch (Exception e)
            {
                conf.DataDir = cdir;
                conf.Save();
                MB.Error(this, e.Message);
            }
        }

        internal event Action PatientInfChanged;
        /// <summary>
        /// 編集処理
        ///   すでにViewで開かれているデータは変更できない
        /// </summary>
        private void Edit()
        {
            var list = _view.SelectionList;
            if (list.Count == 0)
            {
                MB.Error(this, "１つも選択されていません。");
                return;
            }

            if (list.Count != 1)
            {   // もし、患者名が一つだけなら複数変更できる
                // Collects the distinct patient names in first-seen order; several rows for one
                // patient give a single name and no prompt.
                var names = new List<string>();
                foreach (var inf in list)
                {
                    var name = inf.PatientName;
                    if(!names.Contains(name))
                        names.Add(name);
                }
                if (names.Count > 1)
                {   // 患者名が複数あったら確認する
                    // Builds a list that starts with a newline and drops the trailing one: names A
                    // and B give "\nA\nB", so each name sits on its own line below the prompt
                    // text.
                    var qn = new StringBuilder("\n");
                    foreach (var name in names)
                    { qn.Append(name); qn.Append("\n");}
                    qn.Remove(qn.Length - 1, 1);
                    if (MB.Confirm(this, $"以下のデータを編集します。よろしいですか？\n{qn}") != DialogResult.OK)
                        return;
                }
            }
            var dlg = new DlgPatientInf();
            // Cancelling the patient dialog leaves every selected Inf unchanged.
            if (dlg.ShowDialog(this) != DialogResult.OK) return;
            // 結果の適用
            string patientName = dlg.PatientName;
            string ID   = dlg.PatientID;
            // The same name and ID overwrite every selected Inf and each one is saved. The list
            // then reloads and PatientInfChanged is raised.
            foreach (var inf in list)
            {
                inf.PatientName = patientName;
                inf.PatientID   = ID;
                inf.Save();
            }
            _view.InitDatas();
            PatientInfChanged?.Invoke();
        }
        /// <summary>
        /// エクスポート PDF出力
        /// <para>RSSBaseのオプション有効時のみ使える機能</para>
        /// </summary>
        private void ExportPDF()
        {
            var list = _view.SelectionList;
            if (list.Count == 0)
            {
                MB.Error(this, "１つも選択されていません。");
                return;
            }

            var conf = Conf2.Load();

            // 患者IDチェック、絵
            var hasNoPID = false;
            var dir = conf.External.OutputDir;

            // A WaveDrawer is created for each selected Inf during the same pass that looks for
            // missing patient IDs, before validation decides whether to export.
            var drawers = new List<WaveDrawer>();
            foreach (var inf in list)
            {
                if (String.IsNullOrEmpty(inf.PatientID))
                { hasNoPID = true; }
                drawers.Add(new WaveDrawer(inf));
            }

            // All problems are gathered into one message: an unset or nonexistent output folder,
            // and any entry without a patient ID, separated by a blank line. For example, an empty
            // OutputDir plus one entry lacking an ID shows both lines. Export proceeds only if sb
            // stays empty.
            var sb = new StringBuilder();
            if (String.IsNullOrEmpty(dir))
            {
                sb.AppendLine("出力先が設定されていません。");
            }
            else if (!Directory.Exists(dir))
            {
                sb.AppendLine("出力先が存在しません。"+"\n"+$"\"{dir}\"");
            }
            if (hasNoPID)
            {
                if (sb.Length > 0) { sb.AppendLine(); }
                sb.Append("患者IDが設定されていません。");
            }
            if (sb.Length > 0)
            {
                MB.Error(this, sb.ToString());
                return;
            }



            // The wait cursor covers rendering, the result message and the reload, and is reset
            // only at the end.
            this.Cursor = Cursors.WaitCursor;

            // 印刷
            var temp = Util.CreateTempDir();// JPG置き場
            bool isError = false;
            try
            {
                // For each drawer the source is built, each page is rendered to JPEG, the pages
                // are combined into one PDF, and the JPEGs are deleted before the next drawer. Any
                // exception ends the loop, so earlier drawers keep their PDFs, later ones are
                // skipped, and a single failure message is shown.
                foreach (var drawer in drawers)
                {
                    drawer.BuildSrc();
                    var fname = CreatePDFFilename(dir, drawer.INF ,"心電図(NEX)");

                    var jpgs = new List<string>();
                    for (int p = 0; p < drawer.PageCnt; p++)
                    {
                        jpgs.AddRange(Jpg(drawer, temp, System.Drawing.Imaging.ImageFormat.Jpeg, "jpg", p));
                    }
                    var pdf = new PDF();
                    pdf.JPGtoPDF(jpgs, fname);

                    foreach (var jpg in jpgs)
                    { File.Delete(jpg); }

                    // ファイル名保存します。
                    var inf = drawer.INF;
                    // The PDF path is stored on the Inf and persisted through Save.
                    inf.ExprotedPDFPath = fname;
                    // ファイル名をしまう
                    inf.Save();
                }
            }
            catch
            {
                isError = true;
            }
            finally
            { Directory.Delete(temp, true); }
            if (isError)
            {
                MB.Error(this, "エクスポート失敗しました。");
            }
            else
            {
                MB.Info(this, "エクスポートしました。");
            }
            
            // データリスト更新
            _view.InitDatas();
            
            this.Cursor = Cursors.Default;
            
        }
        /// <summary>
        /// PDF作成時のファイル名作成
        /// <para>RSSBase向けの決まったフォーマットの命名規則です。</para>
        /// <para>うちはいらないです。</para>
        /// </summary>
        /// <param name="out_dir"></param>
        /// <param name="inf"></param>
        /// <param name="inspection_name"></param>
        /// <returns></returns>
        private string CreatePDFFilename(string out_dir, Inf inf, string inspection_name)
        {
            // The print ID is the first 8 hex digits of a new GUID. A new one is drawn until no
            // file of that name exists in out_dir. The date part is StartDate as yyyy_MM_dd, so
            // patient ID P1 gives P1~<8 hex>~<date>~心電図(NEX)~RSB.pdf.
            var fname = "";
            var patient_id = inf.PatientID;
            var syaon = inf.StartDate.ToString("yyyy_MM_dd");

            do
            {
                var guid = Guid.NewGuid().ToString().Replace("-","").Substring(0, 8);
                //患者ID~印刷ID(固有8桁)~シャオン時点~検査項目~RSB.pdf
                fname = patient_id + "~" + guid + "~" + syaon + "~" + inspection_name + "~RSB.pdf";
                fname = Path.Combine(out_dir, fname);
            } while (File.Exists(fname));

            return fname;
        }
        /// <summary>
        /// 選択されているデータを印刷する
        /// </summary>
        private void Print()
        {
            var infs = _view.SelectionList;
            if (infs.Count == 0)
            {
                MB.Error(this, "１つも選択されていません。");
                return;
            }

            var drawers = new List<WaveDrawer>();
            infs.ForEach(inf => { drawers.Add(new WaveDrawer(inf)); });

            // The page total is the sum of PageCnt over all drawers, e.g. two recordings of 2 and
            // 3 pages ask to print 5 pages.
            int page_cnt = drawers.Sum(d => d.PageCnt);
            if (MB.Confirm(this, $"{page_cnt}ページ印刷します。よろしいですか？") !=DialogResult.OK)
            {
                return;
            }

            using (var doc = new PrintDocument())
            using (var dlgDoc = new PrintDialog())
            {
                doc.PrintPage += PrintPageAll;
                // Landscape is set before the print dialog opens, because that dialog edits this
                // same PrintDocument's settings.
                doc.DefaultPageSettings.Landscape = true;
                doc.DocumentName = "printwaveall";
                dlgDoc.Document = doc;
                // Cancelling the print dialog returns before any image is rendered.
                if (dlgDoc.ShowDialog() != DialogResult.OK) { return; }

                _printQ     = new Queue<PrintAllInfo>();
                // _printCache must hold every page path before doc.Print, since PrintPageAll takes
                // one entry per page.
                _printCache = new List<string>();
                // 印刷するJPGを全部作る
                var tmpdir  = Path.GetTempPath();
                tmpdir      = Path.Combine(tmpdir, Path.GetRandomFileName());
                Directory.CreateDirectory(tmpdir);
                foreach (var drawer in drawers)
                {

                    drawer.BuildSrc();
                    for (int p = 0; p < drawer.PageCnt; p++)
                    {
                        _printCache.AddRange(Jpg(drawer, tmpdir, System.Drawing.Imaging.ImageFormat.Bmp, "bmp", p));
                    }
                }

                // When printing ends, this dialog is activated again so it regains focus.
                doc.EndPrint += (s, e) => { Activate(); };
                // Print returns only after the PrintPage loop has drawn the last page, so the
                // folder and the cache are released only after every page is done.
                doc.Print();

                Directory.Delete(tmpdir, true);
                _printCache = null;
            }
        }

        /// <summary>
        /// 全部印刷用Q
        /// </summary>
        class PrintAllInfo
        {
            public int Ch { get; set; }
            public int Start { get; set; }
        }
        Queue<PrintAllInfo> _printQ;
        List<string> _printCache;
        /// <summary>
        /// 印刷イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PrintPageAll(object sender, System.Drawing.Printing.PrintPageEventArgs e)
        {
            // Takes the oldest path from the front of _printCache, stretches it over the full page
            // bounds, and asks for another page while paths remain; with 5 cached paths the event
            // runs 5 times. The bitmap is disposed at once, so its file is not held open when the
            // temp folder is deleted.
            var srcpath = _printCache.First();
            _printCache.RemoveAt(0);
            var g = e.Graphics;

            using (Bitmap bm = new Bitmap(srcpath))
            {
                g.DrawImage(bm, e.PageBounds);
            }
            e.HasMorePages = _printCache.Count != 0;
        }

        /// <summary>
        /// JPG出力
        /// </summary>
        /// <param name="drawer"></param>
        /// <param name="dir"></param>
        /// <param name="imgFormat"></param>
        /// <param name="fileExtension"></param>
        /// <param name="page"></param>
        /// <param name="rotate"></param>
        /// <returns></returns>
        private List<string> Jpg(WaveDrawer drawer, string dir, System.Drawing.Imaging.ImageFormat imgFormat, string fileExtension, int page, bool rotate = false)
        {
            var filenames = new List<string>();
            // The pixel size is the paper size at 300 dots per inch, with sw as dots per paper
            // unit. If PaperSize is in millimetres and InchMM is 25.4, a 297 by 210 page gives sw
            // of about 11.81 and an image of 3507 by 2480 pixels.
            var size     = GConf.PaperSize;
            int srcDpw     = 300;
            float sw = (srcDpw / GUtil.InchMM);    // ペーパーサイズ 25.4で割ると何ドットになるかが計算できる
            int w = (int)(size.Width *sw);
            int h = (int)(size.Height * sw);
            // rotate swaps width and height; both callers here leave it false.
            if (rotate)
            {
                int _w = w; w = h; h = _w;
            }


            // An empty dir is replaced by a new folder from Util.CreateTempDir.
            if (String.IsNullOrEmpty(dir))
            {
                dir = Util.CreateTempDir();
            }

            // The list always holds exactly one image, the one for the requested page.
            filenames.Add(CreateJpg4Print(drawer, page, w, h, srcDpw, rotate, dir, fileExtension, imgFormat));
            
            return filenames;
        }

        /// <summary>
        /// 印刷用イメージ生成
        /// </summary>
        /// <param name="drawer">心電図データ</param>
        /// <param name="page">表示ページ</param>
        /// <param name="w"></param>
        /// <param name="h"></param>
        /// <param name="dpi"></param>
        /// <param name="rotate"></param>
        /// <param name="dir"></param>
        /// <param name="fileExtension"></param>
        /// <param name="imgFormat"></param>
        /// <returns></returns>
        private string CreateJpg4Print(
            WaveDrawer drawer,
            int page,
            int w,
            int h,
            float dpi,
            bool rotate,
            string dir,
            string fileExtension,
            System.Drawing.Imaging.ImageFormat imgFormat)
        {
            // A fresh GUID prefix keeps names unique within the folder, e.g. <guid>_ecgwave_.jpg.
            string fname =
                $"{Guid.NewGuid()}_ecgwave_"+ "." + fileExtension;
            fname = Path.Combine(dir, fname);
            var size = GConf.PaperSize;
            using (var src = new Bitmap(w, h))
            using (var g = Graphics.FromImage(src))
            {
                
                var default_mat = g.Transform;
                // The white fill is drawn before the scaled transform is set, so it covers the
                // whole bitmap in pixels.
                g.FillRectangle(Brushes.White, 0, 0, w, h);
                var mat = default_mat;
                // Scales drawing by 300 divided by the bitmap's reported resolution, so what the
                // drawer produces at that resolution is enlarged to fill the 300-dpi pixel grid.
                mat.Scale(dpi / g.DpiX, dpi / g.DpiY);
                if (rotate)
                {
                    // With rotate, each point is first turned 90 degrees and then shifted by the
                    // paper height, both prepended ahead of the scale, so the turned page lands at
                    // positive coordinates.
                    mat.Translate(size.Height, 0, System.Drawing.Drawing2D.MatrixOrder.Prepend);
                    mat.Rotate(90);
                }
                g.Transform = mat;
                drawer.Draw(g, page, true);
                // The image is saved in the requested format while the bitmap is still alive, and
                // the file name is returned for the caller to collect.
                src.Save(fname, imgFormat);
            }
            return fname;
        }
        #endregion
    }
}
