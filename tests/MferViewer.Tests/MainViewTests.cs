using System;
using System.Drawing;
using System.Linq;
using Alvefen.MferViewer.Forms;
using Alvefen.MferViewer.Forms.Component;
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
                Assert.Contains("2026/12/01 09:35:00", info.Text);
                Assert.Contains("HR: 72", info.Text);

                var comp = Get<CompWavePanel>(main, "_comp_panel");
                var exp = Get<ExpWavePanel>(main, "_exp_panel");
                Assert.Equal(5, Get<System.Collections.IList>(comp, "_draw_src").Count);
                long visible = Get<long>(comp, "_exp_range");
                Assert.True(visible > 250, "the zoom shows seconds of the wave");
                Assert.Equal(0, Get<long>(comp, "_exp_start"));
                Assert.Equal(0, Get<long>(exp, "_start"));

                comp.LeftClicked(20000);
                Assert.Equal(20000 - visible / 2, Get<long>(exp, "_start"));
                Assert.Equal(20000 - visible / 2, Get<long>(comp, "_exp_start"));
                Assert.Equal(visible, Get<long>(comp, "_exp_range"));

                // Past the end the zoom stops at the last full view.
                comp.LeftClicked(300 * 250);
                Assert.Equal(300 * 250 - visible, Get<long>(comp, "_exp_start"));
            }
        }

        [Fact]
        public void OverviewStepKeepsAOneSampleSpike()
        {
            var src = new float[100];
            src[37] = 5f;
            src[80] = -2f;
            var row = CompWaveSrc.MakeWavePolyLine(10, src);
            Assert.Contains(new PointF(37, 5f), row.Wave);
            Assert.Contains(new PointF(80, -2f), row.Wave);
            Assert.Equal(0.03f, row.Ave, 5);
            Assert.True(row.Wave.Count <= 20);
            Assert.Equal(row.Wave.OrderBy(p => p.X), row.Wave);
            Assert.Equal(1, CompWaveSrc.CompLevel(100));
        }
    }
}
