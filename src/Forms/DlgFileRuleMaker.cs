/*
 * Lets the user define a named rule for reading an HR value out of a file name, try it on one
 * given file, and save it. Only CheckRule copies the text boxes and check box into _rule. Apply
 * and Save both run it first, so neither acts on input that failed validation. Apply shows the HR
 * it gets from the sample file, and Save writes the rule to the path FileNameRule builds from the
 * rule name and closes with OK.
 */
using Alvefen.MferViewer.Common;
using Alvefen.MferViewer.Data;
using System;
using System.Linq;
using System.Windows.Forms;

namespace Alvefen.MferViewer.Forms
{
    class DlgFileRuleMaker : BaseForm
    {
        /// <summary>
        /// Starts from the default rule. Each successful CheckRule overwrites HREnabled, HRIndex
        /// and RuleName, but overwrites Splitter only when HR is enabled.
        /// </summary>
        FileNameRule _rule = FileNameRule.GetDefault();
        /// <summary>
        /// After the dialog closes with OK, this holds the values that were serialized.
        /// </summary>
        internal FileNameRule Rule { get { return _rule; } }

        /// <summary>
        /// Full path of the sample file. Only its file name part is shown, while Apply passes the
        /// whole path to GetHR.
        /// </summary>
        string _filename;
        TextBox _t_name;
        CheckBox _c_hr_enabled;
        TextBox _t_splitter;
        TextBox _t_hr_index;
        Label _l_hr;

        internal DlgFileRuleMaker(string filename)
        {
            _filename = filename;
            Init();
        }

        void Init()
        {
            // The fill-docked center panel is added first because WinForms docks controls from the
            // last added to the first. The top and bottom panels then claim their edges before the
            // center takes the remaining space.
            SuspendLayout();
            CreateCenter();
            CreateTop();
            CreateBottom();
            // Cancel is the default result, so closing through the Cancel button or the window
            // frame reports Cancel. Only Save switches it to OK.
            DialogResult = DialogResult.Cancel;
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.SizableToolWindow;
            ShowInTaskbar = false;
            ResumeLayout();
        }

        FlowLayoutPanel CreateP()
        {
            var p = new FlowLayoutPanel();
            p.Pack();
            return p;
        }

        void CreateTop()
        {
            var t = CreateT(2, 1);
            t.Dock = DockStyle.Top;
            t.Pack();
            this.Add(t);
            var p = CreateP();
            t.Add(p);
            p.Add(CreateLabel("ファイル名:" + System.IO.Path.GetFileName(_filename)));
            p = CreateP();
            t.Add(p);
            p.Add(CreateLabel("HR:"));
            _l_hr = CreateLabel("");
            p.Add(_l_hr);
        }

        void CreateBottom()
        {
            var p = new FlowLayoutPanel();
            p.Dock = DockStyle.Bottom;
            p.Pack();
            p.FlowDirection = FlowDirection.RightToLeft;
            this.Add(p);
            p.Add(CreateButton("Cancel", Close));
            p.Add(CreateButton("OK", Save));
        }

        void CreateCenter()
        {
            var t = CreateT(5, 1);
            t.Dock = DockStyle.Fill;
            t.Pack();
            this.Add(t);
            var p = CreateP();
            t.Add(p);
            p.Add(CreateLabel("名前:"));
            _t_name = CreateTB(100);
            p.Add(_t_name);
            p = CreateP();
            t.Add(p);
            _c_hr_enabled = CreateChk("ファイル名からHRを取得する");
            p.Add(_c_hr_enabled);
            p = CreateP();
            t.Add(p);
            p.Add(CreateLabel("区切り文字:"));
            _t_splitter = CreateTB(50);
            p.Add(_t_splitter);
            p = CreateP();
            t.Add(p);
            p.Add(CreateLabel("HR位置:"));
            _t_hr_index = CreateTB(50);
            p.Add(_t_hr_index);
            p = CreateP();
            p.Dock = DockStyle.Fill;
            t.Add(p);
            p.FlowDirection = FlowDirection.RightToLeft;
            p.Add(CreateButton("適用", Apply));
        }

        /// <summary>
        /// Validates the inputs and copies them into _rule in the same pass. Fields assigned before
        /// a failing check keep their new values, and the method returns false after showing an
        /// error.
        /// </summary>
        bool CheckRule()
        {
            string t;
            t =_t_name.Text.Trim();
            if (string.IsNullOrEmpty(t))
            {
                MB.Error(this, "名前を入力してください。", "Error");
                return false;
            }
            // The default name must match exactly, while the EP501 name is compared after
            // upper-casing, so any casing of it is refused.
            if (t == FileNameRule.NAME_DEFAULT || t.ToUpper() == FileNameRule.NAME_EP501)
            {
                MB.Error(this, t + "は名前に使用できません。", "Error");
                return false;
            }
            if (InvalidCharExists(t))
            {
                MB.Error(this, "使用できない文字が名前に含まれています。", "Error");
                return false;
            }
            var name = t;
            var enabled = _c_hr_enabled.Checked;
            _rule.HREnabled = enabled;
            if (enabled)
            {
                t = _t_splitter.Text.Trim();
                // The splitter must be exactly one character after trimming, so a space can't be
                // used. For example "_" is taken, while "__" or an empty box is refused.
                if (t.Length != 1)
                {
                    MB.Error(this, "区切り文字は一文字ににしてください。", "Error");
                    return false;
                }
                _rule.Splitter = t.First();
                t = _t_hr_index.Text.Trim();
                int i = 0;
                // Any integer is accepted, including zero or negative. For example "2" sets
                // HRIndex to 2.
                if(!int.TryParse(t, out i))
                {
                    MB.Error(this, "HR位置が不正です。", "Error");
                    return false;
                }
                _rule.HRIndex = i;
            }
            else
            {
                // With HR disabled only the index is reset, and the splitter keeps its previous
                // value.
                _rule.HRIndex = 0;
            }
            _rule.RuleName = name;
            return true;
        }

        /// <summary>
        /// Checks the bare name against invalid file-name characters, then the full path built from
        /// it against invalid path characters. The name must pass both to be usable.
        /// </summary>
        bool InvalidCharExists(string name)
        {
            var chars = System.IO.Path.GetInvalidFileNameChars();

            if (name.IndexOfAny(chars) > -1)
                return true;

            name = FileNameRule.GetFilenameWithPath(name);
            chars = System.IO.Path.GetInvalidPathChars();

            return name.IndexOfAny(chars) > -1;
        }

        void Apply()
        {
            if (!CheckRule())
                return;
            int hr;
            bool valid;
            _rule.GetHR(_filename, out hr, out valid);
            // When GetHR reports the result invalid, a fixed marker text is shown instead of the
            // number.
            _l_hr.Text = valid ? hr.ToString() : "無効";
        }

        void Save()
        {
            if (!CheckRule())
                return;
            var path = FileNameRule.GetFilenameWithPath(_t_name.Text.Trim());
            // An existing file with this name is overwritten only when the confirmation returns
            // OK. Otherwise the dialog stays open and nothing is written.
            if(System.IO.File.Exists(path) && MB.Confirm(this,"同じ名前が存在します。\n上書きしますか？", "Confirm") != DialogResult.OK)
            {
                return;
            }
            _rule.Serialize(path);
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
