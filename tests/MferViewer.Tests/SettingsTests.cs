/*
 * Fills DlgSettings through its private controls and calls its OK method, then checks what Conf2
 * saves. The tests cover three cases: a password hash shown back in the box must not be hashed
 * again, and an export folder that does not exist is refused with one message and nothing saved. A
 * legacy Conf file is also moved into Conf2 and then deleted.
 */
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;
using Alvefen.MferViewer.Common;
using Alvefen.MferViewer.Forms;
using Xunit;

namespace Alvefen.MferViewer.Tests
{
    public class SettingsTests : TestEnv
    {
        /// <summary>
        /// The hash DlgSettings saves for the password "secret". SendTests uses the same value to
        /// log into its stub.
        /// </summary>
        internal const string SecretHash = "2BB55716C50F5EA36B72593E691495A358154FF7F9628F40D2967FAF59F99F55";

        [Fact]
        public void OKWritesTheSettingsWithThePasswordHashedOnce()
        {
            var dlg = new DlgSettings();
            Get<RadioButton>(dlg, "_rb_delete").Checked = true;
            Get<TextBox>(dlg, "_tb_url").Text = "http://127.0.0.1:8080/upload";
            Get<TextBox>(dlg, "_tb_id").Text = "user";
            Get<TextBox>(dlg, "_tb_pass").Text = "secret";
            Get<CheckBox>(dlg, "_cb_rsbase").Checked = true;
            Get<TextBox>(dlg, "_tb_outdir").Text = Card;
            Call(dlg, "OK");

            var conf = Conf2.Load();
            Assert.Equal(ImportSetting.Delete, conf.General.ImportSetting);
            Assert.Equal("http://127.0.0.1:8080/upload", conf.Server.URL);
            Assert.Equal("user", conf.Server.LoginID);
            Assert.Equal(SecretHash, conf.Server.LoginP);
            Assert.True(conf.External.Rsbase);
            Assert.Equal(Card, conf.External.OutputDir);

            // A reopened dialog shows the stored hash in the password box. Pressing OK again must
            // leave it unchanged rather than hash the hash.
            dlg = new DlgSettings();
            Assert.Equal(SecretHash, Get<TextBox>(dlg, "_tb_pass").Text);
            Call(dlg, "OK");
            Assert.Equal(SecretHash, Conf2.Load().Server.LoginP);
        }

        [Fact]
        public void ExportWithoutAnExistingFolderIsRefused()
        {
            var dlg = new DlgSettings();
            Get<TextBox>(dlg, "_tb_url").Text = "http://127.0.0.1:8080/upload";
            Get<CheckBox>(dlg, "_cb_rsbase").Checked = true;
            Get<TextBox>(dlg, "_tb_outdir").Text = Path.Combine(Card, "none");
            // Answering closes the message box that OK opens. Without it, the modal box would
            // block the test.
            var messages = Answering(() => Call(dlg, "OK"));

            Assert.Single(messages);
            Assert.Contains("有効な出力先が設定されていません", messages[0]);
            var conf = Conf2.Load();
            // Nothing typed into the form was saved: both the export flag and the URL keep their
            // defaults.
            Assert.False(conf.External.Rsbase);
            Assert.Null(conf.Server.URL);
        }

#pragma warning disable 618
        [Fact]
        public void OldConfXmlIsMovedIntoConfigXml()
        {
            // With no config.xml present, Load falls back to the old conf.xml.
            File.Delete(Path.Combine(Conf2.AppDir, "config.xml"));
            var old = new Conf { AppTitle = "旧", DataDir = DataDir, URL = "http://127.0.0.1/", LoginID = "id", LoginP = SecretHash, PdfDir = Card };
            using (var w = new StreamWriter(Conf.Filename))
            {
                new XmlSerializer(typeof(Conf)).Serialize(w, old);
            }

            // The first load migrates and deletes conf.xml. The second reads only config.xml, so
            // values that survive both loads prove the move, with PdfDir ending up as
            // External.OutputDir.
            Conf2.Load();
            Assert.False(File.Exists(Conf.Filename));
            var conf = Conf2.Load();
            Assert.Equal("旧", conf.AppTitle);
            Assert.Equal(DataDir, conf.DataDir);
            Assert.Equal("http://127.0.0.1/", conf.Server.URL);
            Assert.Equal("id", conf.Server.LoginID);
            Assert.Equal(SecretHash, conf.Server.LoginP);
            Assert.Equal(Card, conf.External.OutputDir);
        }
#pragma warning restore 618
    }
}
