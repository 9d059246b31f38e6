/*
 * Serves as the base for the viewer's windows. Each instance gets the application icon, and
 * subclasses get typed wrappers around Control.Invoke for running work on the UI thread. A set of
 * static factories builds controls with common settings already applied. The factories only create
 * and configure controls; callers add the result to a parent and handle layout. Several factories
 * exist as both internal and protected overloads with the same name, and C# chooses between them
 * by how many arguments are given.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Alvefen.MferViewer.Forms.Component;

namespace Alvefen.MferViewer.Forms
{
    class BaseForm : Form
    {
        /// <summary>
        /// 크로스 호출을 Form의 Invoke를 대신시킨다.
        /// </summary>
        protected T Invoke<T>(Func<T> func)
        {
            // Runs func synchronously on the thread that owns the form's handle and casts the
            // boxed result back to T; an exception thrown inside func propagates to the caller.
            return (T)base.Invoke(func);
        }

        /// <summary>
        /// Action overload of the same wrapper, which blocks until the action has run on the UI
        /// thread.
        /// </summary>
        protected void Invoke(Action action)
        {
            base.Invoke(action);
        }

        internal BaseForm()
        {
            // Every form deriving from this class gets the icon from the resources when it is
            // constructed.
            this.Icon = Properties.Resources.ico_main;
        }


        /// <summary>
        /// The button grows and shrinks to fit its text; the click handler ignores sender and args
        /// and just calls action.
        /// </summary>
        internal static Button CreateButton(string text, Action action)
        {
            Button btn = new Button() { Text = text, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink };
            btn.Click += delegate(object s, EventArgs e)
            {
                action();
            };

            return btn;
        }

        /// <summary>
        /// Width and height are set explicitly, and any click on the image button runs the
        /// callback.
        /// </summary>
        internal static ImageButton CreateImgButton(Image img, int w, int h, Action clicked)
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

        internal static TextBox CreateTB(int width)
        {
            TextBox tb = new TextBox();
            tb.Width = width;
            return tb;
        }

        /// <summary>
        /// Right-aligned, auto-sized label that fills its container; the text defaults to empty.
        /// </summary>
        internal static Label CreateLabel(string text = "")
        {
            Label label = new Label();
            label.Text = text;
            label.Dock = DockStyle.Fill;
            label.AutoSize = true;
            label.TextAlign = ContentAlignment.MiddleRight;
            return label;
        }

        /// <summary>
        /// With three arguments this overload wins over the protected one below, because that one
        /// would need its default height; passing a fourth argument reaches the protected version.
        /// </summary>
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

        /// <summary>
        /// Every row and column gets a 1 percent style, and percent styles share space in
        /// proportion, so 3 rows of 1 each become a third of the height.
        /// </summary>
        internal static TableLayoutPanel CreateT(int row, int col)
        {
            TableLayoutPanel table = new TableLayoutPanel();
            table.ColumnCount = col;
            table.RowCount = row;
            
            for (int i = 0; i < row; i++)
            {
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

        protected static TableLayoutPanel CreateTable(int row, int col)
        {
            TableLayoutPanel t = new TableLayoutPanel();
            t.SetAutoSizeRowCol(row, col);
            return t;
        }

        /// <summary>
        /// Fixed-width label with AutoSize off; a height of 0 keeps the default height, and any
        /// other value replaces it.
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

        protected static GroupBox CreateGrp(string caption)
        {
            GroupBox g = new GroupBox();
            g.Text = caption;
            return g;
        }

        /// <summary>
        /// CreateRadioButton("x") binds to the internal overload above, since this one needs
        /// default arguments; this version is reached only when w or h is given.
        /// </summary>
        protected static RadioButton CreateRadioButton(string txt, int w = 0, int h = 0)
        {
            RadioButton r = new RadioButton();
            r.Text = txt;
            r.AutoSize = true;
            return r;
        }

        /// <summary>
        /// Same overload rule as CreateRadioButton: a single text argument selects the internal
        /// CreateChk.
        /// </summary>
        protected static CheckBox CreateChk(string txt, int w = 0, int h = 0)
        {
            CheckBox c = new CheckBox();
            c.Text = txt;
            c.AutoSize = true;
            return c;
        }
    }
}
