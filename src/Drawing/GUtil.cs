using Alvefen.MferViewer.Data;
namespace Alvefen.MferViewer.Drawing
{
    /// <summary>
    /// ユーティリティ
    /// </summary>
    internal class GUtil
    {
        internal const float InchMM = 25.4f;

        /// <summary>
        /// データ長を横方向のdot数に換算
        /// </summary>
        /// <param name="line_width">横方向のドット数</param>
        /// <param name="line_data_len">データ長</param>
        /// <returns></returns>
        internal static float ScaleX(int line_width, long line_data_len)
        {
            // A zero line_data_len gives infinity (float division), not an exception.
            return (float)line_width / line_data_len;
        }

        /// <summary>
        /// 電位を垂直方向のdot数に換算
        /// </summary>
        /// <param name="line_height">幅</param>
        /// <param name="mv">mV</param>
        /// <returns></returns>
        internal static float ScaleY(int line_height, float mv)
        {
            // Negative because screen y grows downward while a positive voltage must rise. A zero
            // mv gives infinity.
            return -(line_height / mv);
        }

        /// <summary>
        /// DpiをDpmmに変換
        /// </summary>
        /// <param name="dpi"></param>
        /// <returns></returns>
        internal static float DpiToDpmm(float dpi)
        {
            return dpi / InchMM;
        }

        /// <summary>
        /// 1データを横方向に何dotで描画するかを計算する
        /// </summary>
        /// <returns></returns>
        public static float DotPerSampletime(SamplingRate sri, float dpix)
        {
            // 1インチ当たりのドット数(disp = pixel)
            float dpmm = DpiToDpmm(dpix);

            // 25 mm/s is 40 ms per mm, so (dot/mm)/(data/mm) = dot/data
            float dataPerMm = 40f / sri.MsPerData;
            return dpmm / dataPerMm;
        }
        /// <summary>
        /// 1mVを表示するのに必要なdot数
        /// </summary>
        /// <param name="dpiY">表示デバイスのDPI(垂直)</param>
        /// <param name="mvPer5mm">5mmあたりの電圧mV</param>
        /// <returns></returns>
        internal static float DotPerMvolt(float dpiY, float mvPer5mm)
        {
            // 1インチ当たりのドット数(disp = pixel)
            float dpmm = DpiToDpmm(dpiY);
            // Example: 0.5 mV per 5 mm is 0.1 mV per mm; at 10 dot/mm that gives 100 dot per mV.
            float mvPer1mm = mvPer5mm / 5; // 5mm = mvPer5mm
            return dpmm / mvPer1mm;
        }

        internal static float ToDotFromMillimeter(float mm, float dpi)
        {
            // Example: 10 mm at 254 dpi is 100 dots.
            return dpi / GUtil.InchMM * mm;
        }

        internal static float ToMillimeter(float dot, float dpi)
        {
            return dot / dpi * InchMM;
        }
    }
}
