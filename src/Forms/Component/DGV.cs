/*
 * Sets up a DataGridView base for the list views: full-row multi-select, no user-added or deleted
 * rows, no row headers, and columns that are only added by hand and bound by property name. Typed
 * helpers add text, check box and image columns. Invoke wrappers run code on the control's UI
 * thread. DGVRow wraps a source object for binding and can raise PropertyChanged.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace Alvefen.MferViewer.Forms.Component
{
    class DGV : DataGridView
    {
        /// <summary>
        /// Control.Invoke runs the delegate on the UI thread and waits for it, so the result can be
        /// cast back to T.
        /// </summary>
        protected T Invoke<T>(Func<T> func)
        {
            return (T)base.Invoke(func);
        }

        protected void Invoke(Action action)
        {
            // The cast picks the base Invoke(Delegate) overload rather than calling this method
            // again.
            Invoke((Delegate)action);
        }
        protected Color SelectionBackColor { get { return Color.LightBlue; } }
        protected Color SelectionForeColor { get { return Color.Black; } }

        internal DGV()
            : base()
        {
            DoubleBuffered = true;
            AllowUserToAddRows = false;
            AllowUserToDeleteRows = false;
            SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            MultiSelect = true;
            RowHeadersVisible = false;
            ScrollBars = ScrollBars.Both;
            AllowUserToOrderColumns = true;
            AllowUserToResizeRows = false;
            Dock = DockStyle.Fill;
            DefaultCellStyle.SelectionBackColor = this.SelectionBackColor;
            DefaultCellStyle.SelectionForeColor = this.SelectionForeColor;
            AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.None;
            // With auto-generation off, only the columns added through the Create helpers appear.
            AutoGenerateColumns = false;
        }


        void SetNameHeaderWidth(DataGridViewColumn c, string header, string name, int width)
        {
            // DataPropertyName binds the column to the row property of that name; the column Name
            // is set to the same string.
            c.DataPropertyName = name;
            c.Name = name;
            c.HeaderText = header;
            // A width of 0 keeps the grid's default column width.
            if (width != 0)
            {
                c.Width = width;
            }
        }
        internal DataGridViewTextBoxColumn CreateTextCol(string header, string name, int width = 0)
        {
            var c = new DataGridViewTextBoxColumn();
            SetNameHeaderWidth(c, header, name, width);
            Columns.Add(c);
            return c;
        }

        internal DataGridViewCheckBoxColumn CreateChk(string header, string name, int width)
        {
            var c = new DataGridViewCheckBoxColumn();
            SetNameHeaderWidth(c, header, name, width);
            Columns.Add(c);
            return c;
            
        }

        internal DataGridViewImageColumn CreateImgCol(string header, string name, int width)
        {
            var c = new DataGridViewImageColumn();
            SetNameHeaderWidth(c, header, name, width);
            c.ValuesAreIcons = false;
            c.ImageLayout = DataGridViewImageCellLayout.Zoom;
            c.Description = "watchlist";
            Columns.Add(c);
            return c;
        }
    }


    class DGVRow<T> : System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        internal void InvokePropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(name));
            }
        }
        /// <summary>
        /// The wrapped source object that the bound row's display properties were taken from.
        /// </summary>
        internal T SRC { get; set; }
        internal DGVRow(T data)
        {
            SRC = data;
        }
    }
}
