/*
 * Draws a framed group box whose caption is a checkbox, and that checkbox enables or disables the
 * controls inside a wrapped contents control. Init docks nothing, adds the contents and the
 * checkbox, and hooks CheckedChanged to SetEnabled, calling it once so the starting state is
 * applied. OnLayout pins the checkbox at (10,0) and fits the contents below it, while OnPaint
 * draws the frame so its top edge runs through the middle of the checkbox.
 */
using System.Windows.Forms;
using System.Drawing;

namespace Alvefen.MferViewer.Forms.Component {
  public class CheckGroupBox : Panel {

    public string LabelText {
      get { return _chk.Text; }
      set { _chk.Text = value; }
    }

    public bool Checked {
      get { return _chk.Checked; }
      set { _chk.Checked = value; }
    }

    Pen _pen_border = new Pen(SystemColors.ControlLight);
    Pen _pen_shadow = new Pen(SystemColors.ControlLightLight);
    Control _contents;
    CheckBox _chk;

    public CheckGroupBox(Control contents) {
      _contents = contents;
      Init();
    }

    ~CheckGroupBox() {
      _pen_border.Dispose();
      _pen_shadow.Dispose();
    }

    void Init() {
      SuspendLayout();
      _pen_border.LineJoin = System.Drawing.Drawing2D.LineJoin.Bevel;
      _pen_shadow.LineJoin = System.Drawing.Drawing2D.LineJoin.Bevel;

      _contents.Dock = DockStyle.None;
      this.Add(_contents);
      _chk = new CheckBox();
      this.Add(_chk);
      _chk.AutoSize = true;
      _chk.CheckedChanged += (s, e) => SetEnabled();
      SetEnabled();

      ResumeLayout();
    }

    protected override void OnLayout(LayoutEventArgs levent) {
      base.OnLayout(levent);

      // With pad = 10 + 5 = 15 and a checkbox 17 high, top = 22; a 200x100 panel gives contents at
      // (15,22) sized 170x73.
      _chk.Location = new Point(10, 0);

      int pad = _chk.Location.X + 5;
      int top = (_chk.Height + 5);

      int w = this.Width - (pad*2);
      int h = this.Height - top - 5;

      _contents.Location = new Point(pad,top);
      _contents.Size = new Size(w, h);
    }

    protected override void OnPaint(PaintEventArgs e) {
      base.OnPaint(e);
      Graphics g = e.Graphics;

      // The shadow rectangle is drawn first, then the border is drawn again shifted by (1,1),
      // which gives an etched line; the width and height lose 2 so the shifted copy still fits
      // inside the panel.
      int x = 0;
      int y = _chk.Height/2;
      int w = Width - 2;
      int h = Height - y - 2;
      Rectangle r = new Rectangle(x, y, w, h);
      g.DrawRectangle(_pen_shadow, r);
      g.TranslateTransform(1, 1);
      g.DrawRectangle(_pen_border, r);
    }

    void SetEnabled() {
      bool enabled = _chk.Checked;
      // Only the direct children of the contents control are toggled; the contents control itself
      // and any deeper controls keep their own Enabled value.
      foreach (Control c in _contents.Controls) {
        if(c != _chk)
          c.Enabled = enabled;
      }
    }

  }
}
