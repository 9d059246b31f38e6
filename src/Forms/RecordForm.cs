/*
 * Base dialog for editing one record of a DataTable, picked by id. The constructor stores the
 * table and id, then calls the virtual Build inside suspended layout, so subclasses create their
 * controls there; Build runs before any derived constructor body.
 */
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using Alvefen.MferViewer.Common;

namespace Alvefen.MferViewer.Forms
{
  /// <summary>
  /// ダイアログレコードの基本形
  /// 項目分確保されたTableLayoutに
  /// CreateIしたものを置いていく
  /// </summary>
  class RecordForm : BaseForm
  {
    protected DataTable _tbl;
    protected int _id;

    //変更検知用
    protected Dictionary<string, string> _val_on_created = new Dictionary<string, string>();

    public RecordForm(DataTable tbl, int id) {
      _tbl = tbl;
      _id = id;


      SuspendLayout();
      MaximizeBox = false;
      FormBorderStyle = FormBorderStyle.FixedSingle;
      Build();
      ResumeLayout();
    }

    protected virtual void Build() { }
    protected virtual void Reload() { }
    /// <summary>
    /// Setting DialogResult on a modal form closes it and returns OK to the caller.
    /// </summary>
    protected virtual void SetChanged() {
      DialogResult = DialogResult.OK;
    }
    
    protected virtual void CheckChange() { }

  }
}
