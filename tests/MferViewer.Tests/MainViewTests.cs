/*
 * Opens imported recordings in the main form and checks how its views work together: the info
 * label, the overview panel and the zoom panel. A left click on the overview centres the zoom on
 * that sample, and the overview's own copy of the zoom's start and range follows. Other tests
 * cover the overview's minute rows at a rate that does not divide 1000 ms, a locked channel file
 * failing with an IOException within a time limit, and the overview's reduced points keeping
 * one-sample spikes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Alvefen.MferViewer.Data;
using Alvefen.MferViewer.Forms;
using Alvefen.MferViewer.Forms.Component;
using Alvefen.MferViewer.Mfer;
using Xunit;

namespace Alvefen.MferViewer.Tests
{
    public class MainViewTests : TestEnv
    {
        [Fact]
        public void OpenedRecordingFillsTheViewsAndTheZoomFollowsClicks()
        {
            var inf = Import("A_B_C_72.mwf", 300);
            using (var main = new FrmMain())
            {
                Call(main, "OpenData", inf);

                var info = Get<InfoView>(main, "_inf_view");
                Assert.Contains("山田太郎", info.Text);
                Assert.Contains("P001", info.Text);
                Assert.Contains("2026/12/01 09:30:00", info.Text);
                // 300 seconds end five minutes after the start.
                Assert.Contains("2026/12/01 09:35:00", info.Text);
                Assert.Contains("HR: 72", info.Text);

                var comp = Get<CompWavePanel>(main, "_comp_panel");
                var exp = Get<ExpWavePanel>(main, "_exp_panel");
                // Five rows for five minutes, one row per minute.
                Assert.Equal(5, Get<System.Collections.IList>(comp, "_draw_src").Count);
                long visible = Get<long>(comp, "_exp_range");
                // 250 samples are one second at this rate.
                Assert.True(visible > 250, "the zoom shows seconds of the wave");
                Assert.Equal(0, Get<long>(comp, "_exp_start"));
                Assert.Equal(0, Get<long>(exp, "_start"));

                comp.LeftClicked(20000);
                // The zoom starts half a view before the clicked sample.
                Assert.Equal(20000 - visible / 2, Get<long>(exp, "_start"));
                Assert.Equal(20000 - visible / 2, Get<long>(comp, "_exp_start"));
                Assert.Equal(visible, Get<long>(comp, "_exp_range"));

                // Past the end the zoom stops at the last full view.
                comp.LeftClicked(300 * 250);
                // The last start that still fills the view is 75,000 samples minus the visible
                // count.
                Assert.Equal(300 * 250 - visible, Get<long>(comp, "_exp_start"));
            }
        }

        [Fact]
        public void OverviewRowsHoldAMinuteAtAnyRateAndTheThumbReachesTheLastRow()
        {
            // 30 minutes at 300 Hz, a rate that does not divide 1000 ms.
            var mwf = Mwf("A.mwf", Wave(30 * 60 * 300 / 250), ivl: new byte[] { 0, 0, 1, 44 });
            var inf = MferConverter.Load(FileNameRule.GetEP501(), mwf, "山田太郎");
            using (var main = new FrmMain())
            {
                Call(main, "OpenData", inf);
                var comp = Get<CompWavePanel>(main, "_comp_panel");
                var rows = Get<List<CompWaveSrc>>(comp, "_draw_src");
                // The second row starts one minute in: 300 × 60 = 18,000 samples.
                Assert.Equal(300 * 60, rows[1].StartSampletime);
                Assert.Equal(new DateTime(2026, 12, 1, 9, 31, 0), rows[1].Start);

                // The furthest the thumb can be dragged.
                var scroll = Get<ScrollBar>(comp, "_scroll");
                // Maximum - LargeChange + 1 is the highest Value a user can drag to.
                scroll.Value = scroll.Maximum - scroll.LargeChange + 1;
                rows = Get<List<CompWaveSrc>>(comp, "_draw_src");
                Assert.True(rows.Count < 30, "the recording is longer than the visible rows");
                // The last row starts at minute 29: 29 × 18,000 = 522,000 samples in.
                Assert.Equal(29 * 300 * 60, rows.Last().StartSampletime);
            }
        }

        [Fact]
        public void ALockedChannelFileFailsInsteadOfHanging()
        {
            var inf = Import("A.mwf", 60);
            // FileShare.None makes any other open of the file fail while this handle is held.
            using (File.Open(inf.BinaryFileName(0), FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            {
                var load = Task.Run(() => new WaveBinary(inf, 0).GetData(0, 250));
                // WaitOne returns false if the read is still running after 10 seconds.
                Assert.True(((IAsyncResult)load).AsyncWaitHandle.WaitOne(10000), "the open gives up");
                Assert.IsType<IOException>(load.Exception.InnerException);
            }
        }

        [Fact]
        public void OverviewStepKeepsAOneSampleSpike()
        {
            var src = new float[100];
            src[37] = 5f;
            src[80] = -2f;
            // At most 20 points remain for 100 samples at step 10, yet both one-sample spikes keep
            // their exact position and value, and the points stay ordered by x.
            var row = CompWaveSrc.MakeWavePolyLine(10, src);
            Assert.Contains(new PointF(37, 5f), row.Wave);
            Assert.Contains(new PointF(80, -2f), row.Wave);
            // Ave is the mean of all 100 samples: (5 - 2) / 100 = 0.03.
            Assert.Equal(0.03f, row.Ave, 5);
            Assert.True(row.Wave.Count <= 20);
            Assert.Equal(row.Wave.OrderBy(p => p.X), row.Wave);
            Assert.Equal(1, CompWaveSrc.CompLevel(100));
        }
    }
}
