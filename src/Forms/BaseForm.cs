using System;
using System.Drawing;
using System.Windows.Forms;

namespace Alvefen.MferViewer.Forms
{
    class BaseForm : Form
    {
        /// <summary>
        /// 크로스 호출을 Form의 Invoke를 대신시킨다.
        /// </summary>
        protected T Invoke<T>(Func<T> func)
        {
            return (T)base.Invoke(func);
        }

        protected void Invoke(Action action)
        {
            base.Invoke(action);
        }

        internal BaseForm()
        {
            this.Icon = Properties.Resources.ico_main;
        }


        internal static Button CreateButton(string text, Action action)
        {
            Button btn = new Button() { Text = text, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink };
            // The click handler holds the action for as long as the button exists.
            btn.Click += delegate(object s, EventArgs e)
            {
                action();
            };

            return btn;
        }

        internal static Button CreateImgButton(Image img, int w, int h, Action action)
        {
            Button btn = new Button();
            btn.Click += delegate(object s, EventArgs e)
            {
                action();
            };
            // Zoom scales the image inside w by h and keeps its aspect ratio.
            btn.BackgroundImageLayout = ImageLayout.Zoom;
            btn.BackgroundImage = img;
            btn.Width = w;
            btn.Height = h;
            return btn;
        }

        internal static TextBox CreateTB(int width)
        {
            TextBox tb = new TextBox();
            tb.Width = width;
            return tb;
        }

        internal static Label CreateLabel(string text = "")
        {
            Label label = new Label();
            label.Text = text;
            // Fill docking with right alignment pushes the text against the adjacent cell in a
            // table.
            label.Dock = DockStyle.Fill;
            label.AutoSize = true;
            label.TextAlign = ContentAlignment.MiddleRight;
            return label;
        }

        internal static Label CreateFixedLabel(string text, int width, ContentAlignment align = ContentAlignment.MiddleRight)
        {
            Label label = new Label();
            label.Text = text;
            label.Dock = DockStyle.Fill;
            label.Width = width;
            label.TextAlign = align;
            return label;
        }

        internal static SplitContainer CreateSplit()
        {
            SplitContainer split = new SplitContainer();
            split.SplitterWidth = 5;
            split.BorderStyle = BorderStyle.FixedSingle;
            return split;
        }

        internal static CheckBox CreateChk(string text)
        {
            CheckBox chk = new CheckBox{ AutoSize = true, Text = text };
            return chk;
        }

        internal static TableLayoutPanel CreateT(int row, int col)
        {
            TableLayoutPanel table = new TableLayoutPanel();
            table.ColumnCount = col;
            table.RowCount = row;
            
            for (int i = 0; i < row; i++)
            {
                // Every row and column gets weight 1 percent, and equal weights share the space
                // evenly.
                RowStyle rs = new RowStyle(SizeType.Percent, 1 );
                table.RowStyles.Add(rs);
            }

            for (int i = 0; i < col; i++)
            {
                ColumnStyle cs = new ColumnStyle(SizeType.Percent, 1);
                table.ColumnStyles.Add(cs);
            }

            return table;
        }

        internal static TableLayoutPanel CreateAutoSizeTable(int row, int col)
        {
            TableLayoutPanel table = new TableLayoutPanel();
            table.SetAutoSizeRowCol(row, col);
            return table;
        }

        internal static TabPage CreateTabPage(string title)
        {
            TabPage p = new TabPage { Text = title, Padding = new Padding(10) };
            return p;
        }

        internal static RadioButton CreateRadioButton(string text)
        {
            return new RadioButton { Text = text, AutoSize = true };
        }
    }
}
