/*
 * Fills the label with the patient name, patient ID, start and end time, and the heart rate only
 * when the recording has it enabled; each call replaces the whole text.
 */
using System.Text;
using System.Windows.Forms;
using Alvefen.MferViewer.Data;

namespace Alvefen.MferViewer.Forms.Component
{
    /// <summary>
    /// Patient and recording data of the open recording.
    /// </summary>
    class InfoView : Label, IDataView
    {
        public void SetData(Inf inf)
        {
            var format = "yyyy/MM/dd HH:mm:ss";
            var sb = new StringBuilder();
            sb.AppendLine("患者名: " + inf.PatientName);
            sb.AppendLine("患者ID: " + inf.PatientID);
            sb.AppendLine("測定日時: " + inf.StartDate.ToString(format));
            sb.AppendLine("　　　～ " + inf.EndDate.ToString(format));
            if (inf.HREnabled)
            {
                sb.AppendLine("HR: " + inf.HR);
            }
            Text = sb.ToString();
        }
    }
}
