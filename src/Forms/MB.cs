/*
 * Thin wrappers over MessageBox.Show that fix the buttons and icon for each purpose: Error and
 * Info show only OK, Confirm offers OK and Cancel, ConfirmYesNo offers Yes and No and returns the
 * button clicked, and each caption defaults to a short English word.
 */
using System.Windows.Forms;

namespace Alvefen.MferViewer.Forms
{
  static class MB
  {
    internal static void Error(IWin32Window owner, string msg, string caption = "Error")
    {
      MessageBox.Show(owner, msg, caption, MessageBoxButtons.OK, MessageBoxIcon.Hand);
    }

    internal static DialogResult Confirm(IWin32Window owner, string msg, string caption = "Confirm")
    {
      return MessageBox.Show(owner, msg, caption, MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
    }

    internal static DialogResult ConfirmYesNo(IWin32Window owner, string msg, string caption = "Confirm")
    {
      return MessageBox.Show(owner, msg, caption, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
    }

    internal static void Info(IWin32Window owner, string msg, string caption = "Infomation")
    {
      MessageBox.Show(owner, msg, caption, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
    }
  }
}
