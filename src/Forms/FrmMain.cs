/*
 * The main window: a horizontal split whose top holds the patient information, the tool buttons
 * and a compressed waveform, with an expanded waveform below. Every view is kept in _dataviews,
 * and OpenData stores the current data and pushes it to each of them. SetEvents links the two
 * waveforms: a left click on the compressed one recenters the expanded one, and a change of the
 * expanded start time updates the range shown on the compressed one. The tool buttons open the
 * load, list, print and settings dialogs.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Diagnostics;
using System.Reflection;
using System.IO;
using Alvefen.MferViewer.Common;
using Alvefen.MferViewer.Forms.Component;
using Alvefen.MferViewer.Data;
using Alvefen.MferViewer.Mfer;

namespace Alvefen.MferViewer.Forms
{
  class FrmMain : BaseForm
  {
    #region コントロール
    Inf _inf;
    InfoView _inf_view;
    CompWavePanel _comp_panel;
    ExpWavePanel _exp_panel;
    List<IDataView> _dataviews = new List<IDataView>();
    #endregion

    #region 初期化系
    internal FrmMain() {
      Init();
    }

    internal void Init() {
      this.SuspendLayout();
      CreateCenter();
      CreateBottom();

      var conf = Conf2.Load();
      FileVersionInfo ver = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
      // The title is the configured application title followed by the product version of the
      // running assembly.
      this.Text = conf.AppTitle + " " + ver.ProductVersion;

      // Size is set before maximizing so it becomes the restored window size.
      Size = new Size(1280,800);
      WindowState = FormWindowState.Maximized;

      SetEvents();
      this.ResumeLayout();
    }

    // イベント設定
    void SetEvents()
    {
      // Needs both panels to exist, which is why Init calls it after CreateCenter.
      _comp_panel.LeftClicked += _exp_panel.SetCenterSampletime;
      _exp_panel.StartSampletimeChanged += _comp_panel.SetExpRange;
    }


    void CreateCenter() {
      SplitContainer s = CreateSplit();
      s.Dock = DockStyle.Fill;
      this.Add(s);
      s.Orientation = Orientation.Horizontal;
      s.Panel1.Add(CreateTop());
      s.Panel2.Add(CreateExpandWave());
    }

    Control CreateTop() {
      Panel p = new Panel(){Dock = DockStyle.Fill};
      // The Fill control is added before the docked side panel so the side panel takes its space
      // first and the waveform fills the rest; CreateTopLeft relies on the same order.
      p.Add(CreateCompWave());
      p.Add(CreateTopLeft());
      return p;
    }

    Control CreateTopLeft() {
      Panel p = new Panel(){Dock = DockStyle.Left,Width = 200};
      p.Add(CreateInfo());
      p.Add(CreateFunction());
      return p;
    }

    Control CreateFunction() {
      FlowLayoutPanel f = new FlowLayoutPanel() {Dock = DockStyle.Top };
      f.Pack();
      f.Add(CreateImgButton(Properties.Resources.ico_dataload,30,30,()=>ShowDataLoad()));
      f.Add(CreateImgButton(Properties.Resources.ico_list, 30, 30, () => ShowDataList()));
      f.Add(CreateImgButton(Properties.Resources.ico_print, 30, 30, () => ShowPrint()));
      f.Add(CreateImgButton(Properties.Resources.ico_settings, 30, 30, () => ShowSettings()));
      return f;
    }

    Control CreateInfo() {
      _inf_view = new InfoView() {Dock = DockStyle.Fill };
      _dataviews.Add(_inf_view);
      return _inf_view;
    }

    Control CreateCompWave() {
      Panel p = new Panel(){Dock = DockStyle.Fill };
      _comp_panel = new CompWavePanel(0){Dock = DockStyle.Fill};
      p.Add(_comp_panel);
      _dataviews.Add(_comp_panel);
      return p;
    }

    Control CreateExpandWave() {
      Panel p = new Panel(){Dock = DockStyle.Fill};
      _exp_panel = new ExpWavePanel(0) { Dock = DockStyle.Fill };
      p.Add(_exp_panel);
      _dataviews.Add(_exp_panel);
      return p;
    }

    void CreateBottom() {

    }
    #endregion

    #region event
    void ShowDataLoad() {
      DlgDataLoad d = new DlgDataLoad();
      if (d.ShowDialog(this) != System.Windows.Forms.DialogResult.OK)
        return;

      Inf inf = null;
      var rows = d.SelectionList;
      var filenames = new List<string>();
      foreach (var v in rows) {
        // EP501 rows use a fixed file name rule; other rows ask the user for a rule, and
        // cancelling that dialog skips the row.
        FileNameRule loader_rule = v.EP501 ? FileNameRule.GetEP501() : null;
        var finf = v.SRC;
        if (loader_rule == null) {
          var ruledlg = new DlgFileNameRuleSelecter(finf.Filename, loader_rule);
          if (ruledlg.ShowDialog(this) != DialogResult.OK) continue;
          loader_rule = ruledlg.SelectedRule;
        }

        try
        {
          // 読み込み処理
          var filename = finf.Filename;
          // inf is overwritten on each successful load, so only the last file that loads is
          // opened; a failed load keeps the earlier value.
          inf = MferConverter.Load(loader_rule, finf.Filename, finf.PatientName);
          filenames.Add(filename);
          Console.WriteLine(filename);
        }
        catch (Exception e)
        {
          Console.WriteLine(e);
        }
      }
      // ファイル削除の判定
      var importSetting = Conf2.Load().General.ImportSetting;
      bool deleteFile = false;
      switch (importSetting) {
        case ImportSetting.Confirm:
          deleteFile = MB.ConfirmYesNo(this, "デバイスからファイルを削除しますか？") == DialogResult.Yes;
          break;
        case ImportSetting.Delete:
          deleteFile = true;
          break;
        default:
          break;
      }
      // ファイル削除
      if (deleteFile) {
        // Delete errors are swallowed, so one locked file does not stop the rest.
        foreach (var v in filenames)
        {
          try
          {
            File.Delete(v);
          }
          catch
          {
          }
        }
      }

      // When nothing loaded, the views keep showing the previous data.
      if (inf == null) return;
      OpenData(inf);
    }

    void ShowDataList() {
      DlgDataList d = new DlgDataList();
      // The dialog is told the current data, and edits to patient information in it reload that
      // data through ReloadInf.
      d.Opened = _inf;
      d.PatientInfChanged += ReloadInf;
      if (d.ShowDialog(this) != System.Windows.Forms.DialogResult.OK)
        return;

      OpenData(d.Selected);
    }

    void ShowPrint()
    {
      if (_inf == null) return;
      DlgPrint d = new DlgPrint(_inf);
      d.ShowDialog(this);
    }

    void OpenData(Inf inf) {
      _inf = inf;
      // Every registered view gets the same object, and Refresh repaints the window afterwards.
      _dataviews.ForEach(v => v.SetData(inf));
      this.Refresh();
    }

    void ReloadInf()
    {
      if (_inf == null) return;
      OpenData(_inf.ReLoad());
    }

    void ShowSettings() {
      DlgSettings d = new DlgSettings();
      d.ShowDialog();
    }
    #endregion
  }
}
