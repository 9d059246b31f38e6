/*
 * Base fixture for every test. Each instance creates temporary data and card folders, deletes both
 * settings files beside the program and the FileNameRule folder, then saves a fresh Conf2 pointing
 * at the data folder. Tests build MFER files on the card with Mwf and Wave, import them with
 * Import, and reach private members of forms through Call and Get. Answering uses a timer to close
 * message boxes while a modal call runs. Parallel runs are switched off for the assembly because
 * all tests share those settings files and that folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Alvefen.MferViewer.Common;
using Alvefen.MferViewer.Data;
using Alvefen.MferViewer.Mfer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Alvefen.MferViewer.Tests
{
    /// <summary>
    /// Each test starts with no settings beside the program, an empty data folder and an empty
    /// folder that stands for the recorder's card.
    /// </summary>
    public class TestEnv : IDisposable
    {
        internal readonly string DataDir = Util.CreateTempDir();
        internal readonly string Card = Util.CreateTempDir();

        public TestEnv()
        {
            File.Delete(Path.Combine(Conf2.AppDir, "config.xml"));
            File.Delete(Path.Combine(Conf2.AppDir, "conf.xml"));
            Directory.Delete(FileNameRule.Dir, true);
            // Loading after both files are deleted gives defaults, and only DataDir is changed.
            var conf = Conf2.Load();
            conf.DataDir = DataDir;
            conf.Save();
        }

        public virtual void Dispose()
        {
            // Only the temporary folders are removed here. The settings files are left for the
            // next constructor to delete.
            Directory.Delete(DataDir, true);
            Directory.Delete(Card, true);
        }

        /// <summary>
        /// Writes a .mwf on the card: 250 Hz (or the given IVL), 0.005 mV a unit, 250 samples a block,
        /// samples[ch][i].
        /// </summary>
        internal string Mwf(string name, short[][] samples, string patient = "山田太郎", string id = "P001",
            bool little = false, int? wavBytes = null, byte[] ivl = null)
        {
            // SEQ is written as len / blk, so each channel should hold a whole number of
            // 250-sample blocks. Wave(60) gives 15000 samples, which makes 60 blocks.
            int ch = samples.Length, len = samples[0].Length, blk = 250;
            // Writes the low n bytes of v, least significant first when le is set and most
            // significant first otherwise. For example, v = 250 with n = 2 in big-endian order
            // gives 0x00 then 0xFA.
            Func<int, int, bool, byte[]> bytes = (v, n, le) =>
            {
                var b = new byte[n];
                for (int i = 0; i < n; i++) { b[le ? i : n - 1 - i] = (byte)(v >> (8 * i)); }
                return b;
            };
            // Values follow the byte order chosen for the file, but record lengths in rec are
            // always written big-endian.
            Func<int, int, byte[]> num = (v, n) => bytes(v, n, little);
            var m = new MemoryStream();
            // Writes the tag byte, then the length: one byte when below 0x80, otherwise 0x84 and
            // four length bytes, then the value. For example, 60 s on one channel is 15000 × 2 =
            // 30000 WAV bytes, which takes the four-byte form.
            Action<MferTag, byte[]> rec = (tag, v) =>
            {
                m.WriteByte((byte)tag);
                if (v.Length < 0x80) { m.WriteByte((byte)v.Length); }
                else { m.WriteByte(0x84); m.Write(bytes(v.Length, 4, false), 0, 4); }
                m.Write(v, 0, v.Length);
            };
            var wav = new List<byte>();
            // Samples are interleaved: for each time point, one 2-byte value per channel.
            for (int i = 0; i < len; i++)
            {
                for (int c = 0; c < ch; c++) { wav.AddRange(num(samples[c][i], 2)); }
            }
            // The recording time is the year in two bytes in the file's byte order, then five
            // single bytes. SendTests looks for this time in the upload JSON.
            var time = new List<byte>(num(2026, 2)) { 12, 1, 9, 30, 0 };
            // BLE is 1 for little-endian and 0 otherwise, matching the order num uses.
            rec(MferTag.BLE, new byte[] { (byte)(little ? 1 : 0) });
            rec(MferTag.TIM, time.ToArray());
            rec(MferTag.PNM, Encoding.UTF8.GetBytes(patient));
            rec(MferTag.PID, Encoding.UTF8.GetBytes(id));
            rec(MferTag.IVL, ivl ?? new byte[] { 1, 0xFD, 4 });
            rec(MferTag.SEN, new byte[] { 0, 0xFA, 5 });
            rec(MferTag.CHN, new byte[] { (byte)ch });
            rec(MferTag.BLK, num(blk, 2));
            rec(MferTag.SEQ, num(len / blk, 2));
            rec(MferTag.DTP, new byte[] { 0 });
            // wavBytes can cut the WAV data short to build a truncated file. By default all bytes
            // are kept.
            rec(MferTag.WAV, wav.GetRange(0, wavBytes ?? wav.Count).ToArray());
            var path = Path.Combine(Card, name);
            File.WriteAllBytes(path, m.ToArray());
            return path;
        }

        /// <summary>
        /// A wave of the given seconds: a 1 mV spike every second on a flat line, the second
        /// channel at half height.
        /// </summary>
        internal static short[][] Wave(int seconds, int channels = 2)
        {
            var ret = new short[channels][];
            for (int c = 0; c < channels; c++)
            {
                ret[c] = new short[seconds * 250];
                // The spike falls on sample 100 of every 250-sample second. Channel 0 gets 200 and
                // channel 1 gets 200 / 2 = 100; all other samples are 0.
                for (int i = 0; i < ret[c].Length; i++) { ret[c][i] = (short)(i % 250 == 100 ? 200 / (c + 1) : 0); }
            }
            return ret;
        }

        internal Inf Import(string name, int seconds = 150, int channels = 2, string patient = "山田太郎", string id = "P001")
        {
            // Writes the file on the card, then loads it through MferConverter under a name from
            // FileNameRule.GetEP501, giving back the Inf for the recording.
            return MferConverter.Load(FileNameRule.GetEP501(), Mwf(name, Wave(seconds, channels), patient, id), patient);
        }

        internal static object Call(object o, string name, params object[] args)
        {
            // A Type argument calls a static method with no target; any other object calls on that
            // instance.
            var t = o as Type ?? o.GetType();
            var m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
            // Unwrapping TargetInvocationException lets tests assert on the method's own
            // exception.
            try { return m.Invoke(o is Type ? null : o, args); }
            catch (TargetInvocationException e) { throw e.InnerException; }
        }

        internal static T Get<T>(object o, string name)
        {
            // Looks up the field on the object's runtime type, so a private field declared in a
            // base class is not found.
            var f = o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            return (T)f.GetValue(o);
        }

        /// <summary>
        /// Runs action while answering each modal window it opens: message boxes are recorded and
        /// closed with the given result, other dialogs are handed to onDialog.
        /// </summary>
        internal static List<string> Answering(Action action, DialogResult answer = DialogResult.OK, Action<Form> onDialog = null)
        {
            var messages = new List<string>();
            var seen = new HashSet<Form>();
            // A Windows Forms timer ticks through the message loop. While action blocks inside a
            // modal dialog, that dialog's loop keeps the ticks running.
            using (var timer = new Timer { Interval = 50 })
            {
                timer.Tick += (s, e) =>
                {
                    foreach (var f in Application.OpenForms.Cast<Form>().ToList())
                    {
                        // The seen set makes each modal form handled once, even if it is still
                        // open on the next tick.
                        if (!f.Modal || !f.Visible || !seen.Add(f)) { continue; }
                        // Message boxes are recognized by their internal type name, and their text
                        // is read from the msgbox_text field.
                        if (f.GetType().Name == "MessageBoxForm")
                        {
                            messages.Add(Get<string>(f, "msgbox_text"));
                            // Setting DialogResult on a modal form closes it and hands answer back
                            // to the code that opened it.
                            f.DialogResult = answer;
                        }
                        else if (onDialog != null)
                        {
                            onDialog(f);
                        }
                    }
                };
                timer.Start();
                action();
            }
            return messages;
        }
    }
}
