using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Alvefen.MferViewer.Forms.Component
{
    /// <summary>
    /// One overview row: the samples folded into steps that keep their lowest and highest value,
    /// x in samples from the row's start and y in mV.
    /// </summary>
    class CompWaveSrc
    {
        /// <summary>
        /// About one drawn step per pixel of a wide screen.
        /// </summary>
        const long WideScreenWidth = 1920;

        internal List<PointF> Wave { get; private set; } = new List<PointF>();
        internal float Ave { get; private set; }
        internal long StartSampletime { get; set; }
        internal DateTime Start { get; set; }

        internal static long CompLevel(long lineDataLen)
        {
            return Math.Max(1, lineDataLen / WideScreenWidth);
        }

        internal static CompWaveSrc MakeWavePolyLine(int compLen, float[] src)
        {
            var ret = new CompWaveSrc();
            for (int s = 0; s < src.Length; s += compLen)
            {
                int lo = s, hi = s;
                int e = Math.Min(s + compLen, src.Length);
                for (int i = s + 1; i < e; i++)
                {
                    if (src[i] < src[lo]) { lo = i; }
                    if (src[i] > src[hi]) { hi = i; }
                }
                // Both extremes are kept in the order they occur.
                int first = Math.Min(lo, hi), last = Math.Max(lo, hi);
                ret.Wave.Add(new PointF(first, src[first]));
                if (last != first) { ret.Wave.Add(new PointF(last, src[last])); }
            }
            if (src.Length > 0) { ret.Ave = src.Average(); }
            return ret;
        }
    }
}
