/*
 * Converts between sample counts, milliseconds and wall-clock time for one sampling frequency. The
 * per-second, per-minute and per-hour sample counts are computed once in the constructor.
 */
using System;

namespace Alvefen.MferViewer.Data
{
    class SamplingRate
    {
        public long Freq { get; private set; }
        public long DataLengthPerSecond { get; private set; }
        public long DataLengthPerMinute { get; private set; }
        public long DataLengthPerHour { get; private set; }
        public float MsPerData { get; private set; }

        public long Ms2DataLength(long ms)
        {
            // Uses integer math and multiplies before dividing to keep precision. For example,
            // 1500 ms at 250 Hz gives 375 samples; any fraction is truncated.
            return ms * Freq / 1000;
        }

        public long DataLength2Ms(long dataLength)
        {
            // For example, 375 samples at 250 Hz gives 1500 ms. A frequency of 0 throws
            // DivideByZeroException.
            return dataLength * 1000 / Freq;
        }

        internal DateTime SampletimeToDate(Inf inf, long sampletime)
        {
            var ms = DataLength2Ms(sampletime);
            return inf.StartDate.AddMilliseconds(ms);
        }

        internal SamplingRate(long freq)
        {
            Freq = freq;
            DataLengthPerSecond = freq;
            DataLengthPerMinute = DataLengthPerSecond * 60;
            DataLengthPerHour = DataLengthPerMinute * 60;
            // 1000 Hz gives 1 ms, 250 Hz gives 4 ms and 300 Hz gives 3.33 ms.
            MsPerData = 1000f / freq;
        }
    }
}
