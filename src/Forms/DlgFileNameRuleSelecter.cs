/*
 * Lets the user choose a FileNameRule for a sample file name while previewing the HR value that
 * rule reads from that name. The combo is filled from FileNameRule.GetList with the saved rule
 * preselected by name, and each selection change runs Apply to refresh the HR label. New rules
 * come from DlgFileRuleMaker and replace any entry with the same name. Deleting removes a rule's
 * file, except for the two built-in names, and reloads the list. The caller reads SelectedRule
 * after an OK result.
 */
using Alvefen.MferViewer.Data;
using System.Linq;
using System.IO;
using System.Drawing;
using System.Windows.Forms;

namespace Alvefen.MferViewer.Forms
{
    class DlgFileNameRuleSelecter : BaseForm
    {
        /// <summary>
        /// _rule is read only to preselect its name in the combo; _filename is the sample that
        /// Apply parses and the label shows.
        /// </summary>
        FileNameRule _rule;
        string _filename = "";

        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="filename">サンプルのファイル名</param>
        /// <param name="rule">保存されたルール</param>
        internal DlgFileNameRuleSelecter(string filename, FileNameRule rule)
        {
            _filename = filename;
            _rule = rule;
            Init();
        }
        /// <summary>
        /// 初期化処理
        /// </summary>
        private void Init()
        {
            this.SuspendLayout();
            CreateCenter();
            CreateBottom();
            Size            = new Size(380, 150);
            StartPosition   = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.SizableToolWindow;
            ShowInTaskbar   = false;
            DialogResult    = DialogResult.Cancel;
            this.ResumeLayout();
            // Apply runs after every control exists, because it reads the combo and writes the HR
            // label.
            Apply();
        }
        /// <summary>
        /// 下部の組み立て
        /// </summary>
        private void CreateBottom()
        {
            var p = new FlowLayoutPanel();
            p.Dock = DockStyle.Bottom;
            p.Pack();
            p.FlowDirection = FlowDirection.RightToLeft;
            this.Add(p);
            // Cancel simply closes, which keeps the Cancel result set above.
            p.Add(CreateButton("Cancel", Close));
            p.Add(CreateButton("OK", () => {
                DialogResult = DialogResult.OK;
                Close();
            } ));
        }

        private FlowLayoutPanel CreateRow()
        {
            var fl = new FlowLayoutPanel() { Dock = DockStyle.Fill };
            fl.Pack();
            return fl;
        }


        private void CreateCenter()
        {
            var pp = new FlowLayoutPanel();
            pp.FlowDirection = FlowDirection.TopDown;
            pp.Dock = DockStyle.Fill;
            pp.Pack();
            this.Add(pp);

            var p = CreateRow();
            pp.Add(p);
            // 1
            p.Add(CreateLabel("ファイル名形式を選択"));
            _c_rule = CreateCombo();
            p.Add(_c_rule);
            p.Add(CreateButton("追加", AddRule));
            p.Add(CreateButton("削除", DeleteRule));

            p = CreateRow();
            pp.Add(p);
            //2
            p.Add(CreateLabel("ファイル名:"));
            _l_filename = CreateLabel(Path.GetFileName(_filename));
            p.Add(_l_filename);

            p = CreateRow();
            pp.Add(p);
            //3
            p.Add(CreateLabel("HR:"));
            _l_hr = CreateLabel("");
            p.Add(_l_hr);
            
        }

        private ComboBox CreateCombo()
        {
            var combo = new ComboBox();
            // The field is assigned here as well as by the caller, so _c_rule already points at
            // this combo.
            _c_rule = combo;
            combo.DropDownStyle = ComboBoxStyle.DropDownList;
            var items = FileNameRule.GetList();

            // With no saved rule the name is null, nothing matches, and the first item stays
            // selected. For example, a saved rule third in the list gives index 2, and if names
            // repeat, the last match wins.
            var name = _rule == null ? null : _rule.RuleName;
            int index = 0;
            for (int i = 0; i < items.Count; i++)
            {
                var rule = items[i];
                combo.Items.Add(new ComboItem() { Rule = rule });
                if (rule.RuleName == name) { index = i; }
            }
            combo.SelectedIndex = index;
            // The handler is attached after SelectedIndex is set, so building the combo does not
            // run Apply before _l_hr has been created.
            combo.SelectedIndexChanged += (s, e) => Apply();
            return combo;
        }
        ComboBox _c_rule;
        Label _l_filename, _l_hr;
        /// <summary>
        /// 選択されたルール
        /// </summary>
        internal FileNameRule SelectedRule {
            // Unwraps the Rule from the selected ComboItem.
            get { return (_c_rule.SelectedItem as ComboItem).Rule; }
        }

        /// <summary>
        /// Combo表示用のクラス
        /// </summary>
        class ComboItem
        {
            public FileNameRule Rule { get; set; }
            /// <summary>
            /// The combo displays each item through ToString, so the list shows rule names.
            /// </summary>
            public override string ToString()
            {
                return Rule.RuleName;
            }
        }

        /// <summary>
        /// 適用(HR表示変更)
        /// </summary>
        private void Apply()
        {
            var rule = SelectedRule;
            var hrenabled = rule.HREnabled;
            var hr = 0;
            // HR is parsed only when the rule enables it, and GetHR can clear hrenabled through
            // its out parameter. A disabled rule or a failed read shows 無効; otherwise the parsed
            // number is shown.
            if (hrenabled)
            {
                rule.GetHR(_filename, out hr, out hrenabled);
            }
            _l_hr.Text = hrenabled ? hr.ToString() : "無効";
        }
        /// <summary>
        /// ルールの追加
        /// </summary>
        private void AddRule()
        {
            var dlg_makefilerule = new DlgFileRuleMaker(_filename);
            if (dlg_makefilerule.ShowDialog(this) != DialogResult.OK) return;
            var rule = dlg_makefilerule.Rule;
            var cb = _c_rule;
            // The same-named entry is found before the new rule is appended, so it matches the
            // earlier item and not the new one.
            var old = cb.Items.Cast<ComboItem>().FirstOrDefault(i => i.Rule.RuleName == rule.RuleName);
            cb.Items.Add(new ComboItem() { Rule = rule });
            // The new rule is selected first, which fires Apply for it.
            cb.SelectedIndex = cb.Items.Count - 1;
            // An overwritten rule replaces its old entry once it is no longer selected; Apply runs
            // again, since removing an entry above the selection can show the removed one's HR.
            if (old != null) { cb.Items.Remove(old); Apply(); }
        }
        /// <summary>
        /// ルールの削除
        /// </summary>
        private void DeleteRule()
        {
            var name = SelectedRule.RuleName;
            // The two built-in rule names cannot be deleted.
            if (name == FileNameRule.NAME_DEFAULT || name == FileNameRule.NAME_EP501)
            {
                MB.Error(this, "削除できません。");
                return;
            }
            // The selected rule's file is deleted, and the combo is rebuilt from a fresh GetList
            // instead of removing a single item.
            File.Delete(FileNameRule.GetFilenameWithPath(name));
            var cb = _c_rule;
            cb.Items.Clear();
            foreach (var item in FileNameRule.GetList())
            {
                cb.Items.Add(new ComboItem() { Rule = item });
            }
            // Selecting the first item raises SelectedIndexChanged, so Apply refreshes the HR
            // label for it.
            cb.SelectedIndex = 0;
        }
    }
}
