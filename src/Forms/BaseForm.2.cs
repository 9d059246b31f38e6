using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using Alvefen.MferViewer.Common;
using Alvefen.MferViewer.Forms.Component;

namespace Alvefen.MferViewer.Forms
{
  /// <summary>
  /// Shared base for the app's forms: static factory helpers that build preconfigured Windows Forms
  /// controls so each dialog lays itself out in code.
  /// </summary>
  internal class BaseForm : Form
  {
    /// <summary>
    /// Returns an auto-sizing table with row by col AutoSize styles already added, so cells take
    /// the size of their contents.
    /// </summary>
    protected static TableLayoutPanel CreateTable(int row, int col)
    {
      TableLayoutPanel t = new TableLayoutPanel();
      t.SetAutoSizeRowCol(row, col);
      return t;
    }

    /// <summary>
    /// Fixed-width label with AutoSize off so TextAlign has room to act; an h of 0 keeps the
    /// default height.
    /// </summary>
    protected static Label CreateFixedLabel(string txt, int w,ContentAlignment align, int h = 0)
    {
      Label l = new Label
      {
        Text = txt,
        TextAlign = align,
        AutoSize = false,
        Width = w,
      };
      if (h != 0)
      {
        l.Height = h;
      }
      return l;
    }

    protected static Label CreateLabel(string txt) {
      return new Label
      {
        Text = txt,
        AutoSize = true
      };
    }

    protected static GroupBox CreateGrp(string capiton)
    {
      GroupBox g = new GroupBox();
      g.Text = capiton;
      return g;
    }

    /// <summary>
    /// w and h are accepted but ignored; the button always sizes to its text.
    /// </summary>
    protected static RadioButton CreateRadioButton(string txt, int w = 0, int h = 0)
    {
      RadioButton r = new RadioButton();
      r.Text = txt;
      r.AutoSize = true;
      return r;
    }

    /// <summary>
    /// As with radio buttons, w and h are ignored and the box auto-sizes.
    /// </summary>
    protected static CheckBox CreateChk(string txt, int w = 0, int h = 0)
    {
      CheckBox c = new CheckBox();
      c.Text = txt;
      c.AutoSize = true;
      return c;
    }

    protected static TextBox CreateTB(int w)
    {
      TextBox tb = new TextBox();
      tb.Width = w;
      return tb;
    }

    /// <summary>
    /// Wraps the Action in a Click handler so callers need not take sender and event args.
    /// </summary>
    protected static Button CreateButton(string txt, Action clicked)
    {
      Button ret = new Button();
      ret.Font = new Font("Yu Gothic UI", 12.0f, FontStyle.Regular);
      ret.AutoSize = true;
      ret.Padding = new Padding(4, 2, 4, 2);
      ret.Text = txt;
      ret.Click += (s, i) =>
      {
        clicked.Invoke();
      };
      return ret;
    }

    protected static ImageButton CreateImgButton(Image img, int w, int h, Action clicked)
    {
      ImageButton ret = new ImageButton();
      ret.BaselineImage = img;
      ret.Width = w;
      ret.Height = h;
      ret.Click += (s, i) =>
      {
        clicked.Invoke();
      };
      return ret;
    }

    protected static SplitContainer CreateSplit()
    {
      SplitContainer ret = new SplitContainer();
      // Panel1 keeps its size when the container resizes and the user cannot drag the splitter.
      ret.FixedPanel = FixedPanel.Panel1;
      ret.IsSplitterFixed = true;
      return ret;
    }

    protected static TabPage CreateTabPage(string txt)
    {
      TabPage ret = new TabPage();
      ret.Text = txt;
      ret.UseVisualStyleBackColor = true;
      return ret;
    }
  }
}
