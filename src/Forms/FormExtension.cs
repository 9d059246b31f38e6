/*
 * Extension helpers for building forms in code: Add appends a child control, Pack makes a panel
 * grow and shrink to its contents, SetAutoSizeRowCol packs a table and gives it auto-sized rows
 * and columns, for example (2,3) adds three column styles and two row styles, and SetFlowBreak
 * marks the last added control so the next one starts a new line, doing nothing on an empty panel.
 */
using System.Windows.Forms;

namespace Alvefen.MferViewer.Forms
{
  static class FormExtension
  {
    internal static void Add(this Control p, Control c) {
      p.Controls.Add(c);
    }

    internal static void Pack(this Panel c)
    {
      c.AutoSize = true;
      c.AutoSizeMode = AutoSizeMode.GrowAndShrink;
    }

    internal static void SetAutoSizeRowCol(this TableLayoutPanel t, int row, int col)
    {
      t.Pack();
      t.RowCount = row;
      t.ColumnCount = col;
      for (int i = 0; i < col; i++)
      {
        t.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize, 1f));
      }
      for (int i = 0; i < row; i++)
      {
        t.RowStyles.Add(new RowStyle(SizeType.AutoSize, 1f));
      }
    }

    internal static void SetFlowBreak(this FlowLayoutPanel f)
    {
      if (f.Controls.Count == 0)
      {
        return;
      }
      f.SetFlowBreak(f.Controls[f.Controls.Count - 1], true);
    }
  }
}
