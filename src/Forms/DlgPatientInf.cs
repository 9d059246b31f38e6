/*
 * Shows a dialog that collects a patient name and ID in two text boxes, each capped at 60
 * characters. The dialog result starts as Cancel. Only the OK button copies both texts into fields
 * read through PatientName and PatientID, sets the result to OK, and closes, so callers should
 * read those properties only after an OK result.
 */
using System.Windows.Forms;

namespace Alvefen.MferViewer.Forms {
    /// <summary>
    /// 患者信息设置界面
    /// </summary>
    internal class DlgPatientInf : BaseForm {
        TextBox _tb_name;
        TextBox _tb_id;

        /// <summary>
        /// Stays null until OK runs, so Cancel or closing the window leaves both values unset.
        /// </summary>
        string _patient_name;
        string _patient_id;

        internal string PatientName {
            get { return _patient_name; }
        }
        internal string PatientID {
            get { return _patient_id; }
        }

        internal DlgPatientInf() {
            Init();
        }

        private void Init() {
            SuspendLayout();

            // Preset so that any way of closing other than OK reports Cancel.
            DialogResult = DialogResult.Cancel;

            CreateCenter();
            CreateBottom();
            Size = new System.Drawing.Size(230, 180);
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.SizableToolWindow;
            ResumeLayout();
        }

        private void CreateBottom() {
            FlowLayoutPanel panelL = new FlowLayoutPanel();
            panelL.Pack();
            panelL.Dock = DockStyle.Bottom;
            // Right-to-left flow places the first-added Cancel button at the far right, with OK to
            // its left.
            panelL.FlowDirection = FlowDirection.RightToLeft;
            this.Add(panelL);

            panelL.Add(CreateButton("Cancel", Close));
            panelL.Add(CreateButton("OK", OK));
        }

        private void CreateCenter() {
            FlowLayoutPanel panelL = new FlowLayoutPanel();
            panelL.Pack();
            panelL.Dock = DockStyle.Fill;
            this.Add(panelL);

            FlowLayoutPanel panel = new FlowLayoutPanel();
            panel.Pack();
            panel.Add(CreateLabel("患者名："));
            _tb_name = CreateTB(120);
            _tb_name.MaxLength = 60;
            panel.Add(_tb_name);
            panelL.Add(panel);
            // The flow break puts the ID row on its own line below the name row.
            panelL.SetFlowBreak(panel, true);

            panel = new FlowLayoutPanel();
            panel.Add(CreateLabel("患者ID："));
            _tb_id = CreateTB(120);
            _tb_id.MaxLength = 60;
            panel.Add(_tb_id);
            panelL.Add(panel);
            panelL.SetFlowBreak(panel, true);
        }

        private void OK() {
            _patient_id = _tb_id.Text;
            _patient_name = _tb_name.Text;
            // Set before Close so the caller sees OK when the dialog returns.
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
