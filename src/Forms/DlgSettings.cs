/*
 * A settings dialog with three tabs: what to do with device files after import, the server URL, ID
 * and password, and the RS_Base export directory. Each tab builder fills its controls from the
 * configuration when the dialog is built. OK copies every control back into the configuration held
 * in _conf, checks the export directory, then saves and closes; Cancel closes without saving.
 */
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using Alvefen.MferViewer.Common;
using System.IO;

namespace Alvefen.MferViewer.Forms
{
  class DlgSettings : BaseForm
  {
    /// <summary>
    /// Loaded as a field initializer, so it is ready before the constructor runs Init and the tab
    /// builders read it.
    /// </summary>
    Conf2 _conf = Conf2.Load();

    internal DlgSettings()
    {
      Init();
    }

    void Init()
    {
      SuspendLayout();
      CreateCenter();
      CreateBottom();
      StartPosition = FormStartPosition.CenterParent;
      FormBorderStyle = FormBorderStyle.SizableToolWindow;
      Text = "設定";
      Width = 600;
      ResumeLayout();
    }

    void CreateCenter() {
      TabControl tab = new TabControl();
      tab.Dock = DockStyle.Fill;
      this.Add(tab);
      tab.TabPages.Add(GeneralTab());
      tab.TabPages.Add(ServerTab());
      tab.TabPages.Add(ExportTab());
    }

    TabPage GeneralTab() {
      TabPage p = CreateTabPage("一般");
      GroupBox g_run = new GroupBox();
      g_run.Text = "データ取込後のファイル削除";
      g_run.Dock = DockStyle.Fill;
      p.Add(g_run);

      FlowLayoutPanel flow = new FlowLayoutPanel();
      flow.Dock = DockStyle.Fill;
      g_run.Add(flow);
      flow.FlowDirection = FlowDirection.TopDown;

      _rb_confirm = CreateRadioButton("データ取込後、確認ダイアログを表示する");
      _rb_delete = CreateRadioButton("データ取込後、デバイスからファイルを削除する");
      _rb_nothing = CreateRadioButton("データ取込後、デバイスにファイルを残す");
      flow.Add(_rb_confirm);
      flow.Add(_rb_delete);
      flow.Add(_rb_nothing);
      // A value outside the three cases leaves no radio checked; OK then falls through to Nothing.
      switch (_conf.General.ImportSetting) {
        case ImportSetting.Confirm:
          _rb_confirm.Checked = true;
          break;
        case ImportSetting.Delete:
          _rb_delete.Checked = true;
          break;
        case ImportSetting.Nothing:
          _rb_nothing.Checked = true;
          break;
        default:
          break;
      }
      return p;
    }

    TabPage ServerTab() {
      TabPage p = CreateTabPage("サーバ");

      GroupBox g_run = new GroupBox();
      g_run.Text = "データ送信先（サーバ）の設定";
      g_run.Dock = DockStyle.Fill;
      p.Add(g_run);


      FlowLayoutPanel flow = new FlowLayoutPanel();
      flow.Dock = DockStyle.Fill;
      g_run.Add(flow);
      FlowLayoutPanel flow2 = new FlowLayoutPanel();
      flow2.Pack();
      flow.Add(flow2);

      flow2.Add(CreateFixedLabel("URL:", 50, ContentAlignment.MiddleRight));
      _tb_url = CreateTB(400);
      flow2.Add(_tb_url);

      flow2 = new FlowLayoutPanel();
      flow2.Pack();
      flow.Add(flow2);
      flow2.Add(CreateFixedLabel("ID:", 50, ContentAlignment.MiddleRight));
      _tb_id = CreateTB(400);
      _tb_id.MaxLength = 60;
      _tb_id.ImeMode = ImeMode.Disable;
      flow2.Add(_tb_id);

      flow2 = new FlowLayoutPanel();
      flow2.Pack();
      flow.Add(flow2);
      flow2.Add(CreateFixedLabel("PASS:", 50, ContentAlignment.MiddleRight));
      _tb_pass = CreateTB(400);
      _tb_pass.ImeMode = ImeMode.Disable;
      // The box is filled with the stored LoginP value, which OK compares against to tell whether
      // the password was edited.
      _tb_pass.PasswordChar = '*';
      flow2.Add(_tb_pass);

      // The server fields are read from a separately loaded configuration, while OK writes them
      // into _conf.
      Conf2 c = Conf2.Load();
      _tb_url.Text = c.Server.URL;
      _tb_id.Text = c.Server.LoginID;
      _tb_pass.Text = c.Server.LoginP;

      return p;
    }

    TabPage ExportTab() {
      TabPage p = CreateTabPage("エクスポート");
      // rs_base 連携設定
      GroupBox g_export = new GroupBox();
      g_export.Dock = DockStyle.Fill;
      g_export.Text = "RS_Base連携";
      p.Add(g_export);

      FlowLayoutPanel f_export = new FlowLayoutPanel();
      f_export.Dock = DockStyle.Fill;
      f_export.FlowDirection = FlowDirection.TopDown;
      g_export.Add(f_export);

      _cb_rsbase = CreateChk("有効にする");
      f_export.Add(_cb_rsbase);
      FlowLayoutPanel setting = new FlowLayoutPanel();
      setting.Pack();
      setting.FlowDirection = FlowDirection.TopDown;
      f_export.Add(setting);

      FlowLayoutPanel f = new FlowLayoutPanel();
      f.Pack();
      setting.Add(f);
      f.Add(CreateLabel("出力先："));
      _tb_outdir = CreateTB(400);
      // The path box is read-only to the user; it only changes through the browse button.
      _tb_outdir.Enabled = false;
      f.Add(_tb_outdir);
      f.Add(CreateButton("参照",SelectOutDir));

      // event
      _cb_rsbase.CheckedChanged += (s, e) => setting.Enabled = _cb_rsbase.Checked;

      //  set value
      _cb_rsbase.Checked = _conf.External.Rsbase;
      // Set directly because assigning Checked the value it already has raises no CheckedChanged,
      // so the handler alone would leave the panel enabled when the setting is off.
      setting.Enabled = _conf.External.Rsbase;

      _tb_outdir.Text = _conf.External.OutputDir;
      return p;
    }

    void CreateBottom()
    {

      FlowLayoutPanel flow = new FlowLayoutPanel();
      flow.Dock = DockStyle.Bottom;
      // Right-to-left flow puts the first added button, Cancel, at the far right with OK to its
      // left.
      flow.FlowDirection = FlowDirection.RightToLeft;
      flow.Pack();
      this.Add(flow);

      Button cancel = CreateButton("キャンセル", Cancel);
      flow.Add(cancel);


      Button ok = CreateButton("OK", OK);
      flow.Add(ok);
    }

    // rs_base 連携出力先
    void SelectOutDir()
    {
      FolderBrowserDialog dlg = new FolderBrowserDialog();
      string dir = _tb_outdir.Text;
      // Only an existing folder is preselected in the browser; otherwise it opens at its default.
      if (Directory.Exists(dir)) {
        dlg.SelectedPath = dir;
      }
      if (dlg.ShowDialog(this) != System.Windows.Forms.DialogResult.OK) return;
      _tb_outdir.Text = dlg.SelectedPath;
    }

    void OK()
    {
      // The first checked radio wins, and having none checked is saved as Nothing.
      if (_rb_confirm.Checked)
      {
        _conf.General.ImportSetting = ImportSetting.Confirm;
      }
      else if (_rb_delete.Checked)
      {
        _conf.General.ImportSetting = ImportSetting.Delete;
      }
      else {
        _conf.General.ImportSetting = ImportSetting.Nothing;
      }

      _conf.Server.URL = _tb_url.Text;
      _conf.Server.LoginID = _tb_id.Text;
      // An unchanged box still holds the stored value and is left alone; any edited text is passed
      // through Extensions.SHA256 before storing.
      if (_conf.Server.LoginP != _tb_pass.Text) {
        _conf.Server.LoginP = Extensions.SHA256(_tb_pass.Text);
      }

      _conf.External.Rsbase = _cb_rsbase.Checked;
      _conf.External.OutputDir = _tb_outdir.Text;

      StringBuilder sb = new StringBuilder();
      // Validation runs after the values are copied into _conf; on failure the error is shown and
      // the dialog stays open without saving, so the file on disk is unchanged.
      if (_conf.External.Rsbase && !Directory.Exists(_conf.External.OutputDir)) {
        sb.AppendLine("RS_Base連携が有効ですが、有効な出力先が設定されていません。");
      }
      if (sb.Length > 0) {
        MB.Error(this, sb.ToString());
        return;
      }

      _conf.Save();
      Close();
    }

    void Cancel()
    {
      Close();
    }

    #region UI
    RadioButton _rb_confirm;
    RadioButton _rb_delete;
    RadioButton _rb_nothing;

    TextBox _tb_url;
    TextBox _tb_id;
    TextBox _tb_pass;

    CheckBox _cb_rsbase;
    TextBox _tb_outdir;
    #endregion
  }
}
