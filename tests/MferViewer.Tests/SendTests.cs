/*
 * Starts a Python upload stub for each test on a port the system picks, points the saved server
 * settings at it, and runs the send dialog through reflection to check what arrives and which
 * recordings get marked as sent. The base TestEnv constructor runs first and resets the settings
 * and the data folder. Only after that does this constructor read the port from the stub's first
 * output line and save the URL, ID and password hash. Dispose stops the stub and removes the
 * received folder before the base cleanup runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Alvefen.MferViewer.Common;
using Alvefen.MferViewer.Data;
using Alvefen.MferViewer.Forms;
using Xunit;

namespace Alvefen.MferViewer.Tests
{
    /// <summary>
    /// Sends through DlgSendData to the upload server of stubs/, started on a free loopback port.
    /// </summary>
    public class SendTests : TestEnv
    {
        readonly Process _server;
        /// <summary>
        /// Folder the stub writes uploads into, given to it as its last argument.
        /// </summary>
        readonly string _received = Util.CreateTempDir();

        public SendTests()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // Walks up from the test binaries until a parent folder holds stubs/upload_server.py.
            while (!File.Exists(Path.Combine(dir.FullName, "stubs", "upload_server.py"))) { dir = dir.Parent; }
            var script = Path.Combine(dir.FullName, "stubs", "upload_server.py");
            // Port 0 lets the stub bind any free port. The user name and password passed here are
            // the ones the saved settings must match for login to succeed.
            _server = Process.Start(new ProcessStartInfo("python3", $"\"{script}\" 0 user secret \"{_received}\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
            // Blocks until the stub prints its address line, then takes the text after the last
            // colon as the port.
            var port = _server.StandardOutput.ReadLine().Split(':').Last();
            var conf = Conf2.Load();
            conf.Server.URL = $"http://127.0.0.1:{port}/";
            conf.Server.LoginID = "user";
            // Stores the hash that DlgSettings saves for the stub's password, so the stub accepts
            // the login.
            conf.Server.LoginP = SettingsTests.SecretHash;
            conf.Save();
        }

        public override void Dispose()
        {
            _server.Kill();
            Directory.Delete(_received, true);
            base.Dispose();
        }

        /// <summary>
        /// Invokes the dialog's non-public Send, then reads the SendDescription property of each
        /// row in its _list field by reflection, giving one status string per row.
        /// </summary>
        static List<string> Send(List<Inf> infs)
        {
            var dlg = new DlgSendData(infs);
            Call(dlg, "Send");
            return Get<IList>(dlg, "_list").Cast<object>()
                .Select(r => (string)r.GetType().GetProperty("SendDescription").GetValue(r)).ToList();
        }

        [Fact]
        public void UnsentRecordingsAreUploaded()
        {
            // Two 60-second single-channel recordings with different patient names and IDs, so
            // their uploads can be told apart.
            var infs = new List<Inf> { Import("a.mwf", 60, 1, "甲", "A1"), Import("b.mwf", 60, 1, "乙", "B1") };
            Assert.Equal(new[] { "送信完了", "送信完了" }, Send(infs));

            // The stub saves files with a counter prefix in the order they arrive, so a is 001 and
            // b is 002. The bytes must match the card files exactly.
            Assert.Equal(File.ReadAllBytes(Path.Combine(Card, "a.mwf")), File.ReadAllBytes(Path.Combine(_received, "001_a.mwf")));
            Assert.Equal(File.ReadAllBytes(Path.Combine(Card, "b.mwf")), File.ReadAllBytes(Path.Combine(_received, "002_b.mwf")));
            // The JSON sent beside each file must carry the patient ID, the patient name and the
            // recording time that TestEnv.Mwf writes.
            var data = File.ReadAllText(Path.Combine(_received, "002_b.mwf.json"));
            Assert.Contains("\"B1\"", data);
            Assert.Contains("\"乙\"", data);
            Assert.Contains("2026-12-01T09:30:00", data);
            Assert.All(Inf.LoadAll(), i => Assert.True(i.Sended));
        }

        [Fact]
        public void RefusedOrMissingFilesStayUnsent()
        {
            // The first recording loses its MFER file after import. The second is intact but meets
            // a wrong password.
            var noFile = Import("a.mwf", 60, 1);
            File.Delete(Path.Combine(noFile.Dir, "a.mwf"));
            var infs = new List<Inf> { noFile, Import("b.mwf", 60, 1) };
            var conf = Conf2.Load();
            conf.Server.LoginP = "wrong".SHA256();
            conf.Save();

            // The missing file is reported without any upload. The login is refused, nothing
            // reaches the stub, and neither recording is marked as sent.
            Assert.Equal(new[] { "MFERファイルが無いため送信できません。", "IDまたはパスワードが違います。" }, Send(infs));
            Assert.Empty(Directory.GetFiles(_received));
            Assert.All(Inf.LoadAll(), i => Assert.False(i.Sended));

            // Nothing listens on port 1, so the intact second row reports that it cannot connect.
            conf.Server.URL = "http://127.0.0.1:1/";
            conf.Save();
            Assert.StartsWith("サーバに接続できません", Send(infs)[1]);
        }
    }
}
