/*
 * Covers the file name rules that read a heart rate from a recording's file name. The selector
 * offers the built-in rules and a saved custom one; the rule maker saves a rule only when its name
 * and splitter pass its checks; deleting is refused for built-in rules. A theory checks how the
 * EP501 rule reads the rate from a field.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Alvefen.MferViewer.Data;
using Alvefen.MferViewer.Forms;
using Xunit;

namespace Alvefen.MferViewer.Tests
{
    public class FileNameRuleTests : TestEnv
    {
        [Fact]
        public void RulesAreChosenAddedAndDeleted()
        {
            var dlg = new DlgFileNameRuleSelecter("/card/A_B_C_72.mwf", null);
            var combo = Get<ComboBox>(dlg, "_c_rule");
            var hr = Get<Label>(dlg, "_l_hr");
            // The first rule reads no rate and shows it as disabled; the second, EP501, reads 72
            // from the fourth field.
            Assert.Equal("無効", hr.Text);
            combo.SelectedIndex = 1;
            Assert.Equal(FileNameRule.NAME_EP501, dlg.SelectedRule.RuleName);
            Assert.Equal("72", hr.Text);

            var maker = new DlgFileRuleMaker("/card/x-y-81.5.mwf");
            Get<TextBox>(maker, "_t_name").Text = "ハイフン";
            Get<CheckBox>(maker, "_c_hr_enabled").Checked = true;
            Get<TextBox>(maker, "_t_splitter").Text = "-";
            Get<TextBox>(maker, "_t_hr_index").Text = "3";
            Call(maker, "Apply");
            // With '-' as splitter and field 3, x-y-81.5 gives 81.5, shown cut to 81.
            Assert.Equal("81", Get<Label>(maker, "_l_hr").Text);
            Call(maker, "Save");
            Assert.Equal(DialogResult.OK, maker.DialogResult);
            var saved = FileNameRule.GetList().Single(r => r.RuleName == "ハイフン");
            Assert.Equal('-', saved.Splitter);
            Assert.Equal(3, saved.HRIndex);

            // The selector opens with the saved rule chosen, so its rate shows at once.
            dlg = new DlgFileNameRuleSelecter("/card/x-y-81.5.mwf", saved);
            Assert.Equal("81", Get<Label>(dlg, "_l_hr").Text);
            Call(dlg, "DeleteRule");
            Assert.False(File.Exists(FileNameRule.GetFilenameWithPath("ハイフン")));
            // Only the two built-in rules remain, and one of them is selected, so a second delete
            // is refused.
            Assert.Equal(2, Get<ComboBox>(dlg, "_c_rule").Items.Count);
            var refused = Answering(() => Call(dlg, "DeleteRule"));
            Assert.Equal(new[] { "削除できません。" }, refused);
        }

        [Theory]
        [InlineData("a_b_c.mwf", 0, false)]      // fewer fields than the HR position
        [InlineData("a_b_c_HR.mwf", 0, false)]   // no number there
        [InlineData("a_b_c_72.9.mwf", 72, true)] // decimals are cut off
        public void HRIsReadFromTheFileName(string file, int hr, bool enabled)
        {
            int got;
            bool valid;
            // A missing or non-numeric field gives 0 and not valid; a decimal is cut to its whole
            // part.
            FileNameRule.GetEP501().GetHR(file, out got, out valid);
            Assert.Equal(hr, got);
            Assert.Equal(enabled, valid);
        }

        [Fact]
        public void RuleMakerRefusesReservedNamesAndLongSplitters()
        {
            var maker = new DlgFileRuleMaker("/card/a.mwf");
            var name = Get<TextBox>(maker, "_t_name");
            Get<CheckBox>(maker, "_c_hr_enabled").Checked = true;
            Get<TextBox>(maker, "_t_splitter").Text = "__";
            Get<TextBox>(maker, "_t_hr_index").Text = "2";
            // Each Save is refused with its own message, in this order: two reserved names, then
            // the two-character splitter once the name is allowed.
            var messages = Answering(() =>
            {
                name.Text = "ep501";
                Call(maker, "Save");
                name.Text = "デフォルト";
                Call(maker, "Save");
                name.Text = "mine";
                Call(maker, "Save");
            });
            Assert.Equal(new[] { "ep501は名前に使用できません。", "デフォルトは名前に使用できません。", "区切り文字は一文字ににしてください。" }, messages);
            // No refused save writes a rule file, and the dialog result stays Cancel.
            Assert.Empty(Directory.GetFiles(FileNameRule.Dir));
            Assert.Equal(DialogResult.Cancel, maker.DialogResult);
        }
    }
}
