/*
 * Runs the Windows Forms message loop on the main form, on a single-threaded apartment thread.
 */
using System;
using System.Windows.Forms;
using Alvefen.MferViewer.Forms;

namespace Alvefen.MferViewer
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new FrmMain());
        }
    }
}
