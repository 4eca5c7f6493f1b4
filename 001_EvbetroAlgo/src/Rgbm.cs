using System;

namespace Evbetro.Algo
{
    /// <summary>
    /// RGBM gradient reduction for the five fastest tissues, in fixed point (256 = 1.0). AlgoManager
    /// uses M0eff = M0*f + ph*F and DeltaMeff = DeltaM*f + 0.29296875*F with F = 256 - f, so f = 256
    /// leaves the M-values as they are and a lower f pulls them towards the ambient pressure.
    /// The reduction r = 256 - f is the sum of two terms, each scaled by Rgbm_Enne (0 switches RGBM off):
    /// - repetitive dive: Rgbm_Enne * 8 * (previous dive's maximum pressure - 1 bar), fading linearly
    ///   to nothing over REPETITIVE_WINDOW of surface interval, larger for faster tissues;
    /// - reverse profile: Rgbm_Enne * 16 * (this dive's maximum pressure - previous one) when this dive
    ///   goes deeper than the previous one inside that window (Update tracks this dive's maximum).
    /// r is kept between 0 and MAX_REDUCTION. The previous dive's maximum pressure comes unscaled from
    /// the header byte PMaxPrecedente, in tenths of a bar (absolute): 40 is 4.0 bar, about 30 m.
    /// </summary>
    public class Rgbm
    {
        private const int TISSUES = 5;
        private const int MAX_REDUCTION = 128;
        private static readonly TimeSpan REPETITIVE_WINDOW = new TimeSpan(12, 0, 0);

        private readonly double prevMaxPressureBar;
        private readonly double repetitiveWeight;
        private double maxPressureBar;
        private readonly int[] rgbmF = new int[TISSUES];

        public int Rgbm_Enne { get; private set; }

        public Rgbm(double maxPressurePrevDive, TimeSpan surfaceTime, int rgbmEnne)
        {
            Rgbm_Enne = rgbmEnne;
            prevMaxPressureBar = maxPressurePrevDive / 10d;
            repetitiveWeight = Math.Max(0, 1 - surfaceTime.TotalMinutes / REPETITIVE_WINDOW.TotalMinutes);
            Calculate();
        }

        public void Update(double ambientPressureBar)
        {
            if (ambientPressureBar > maxPressureBar)
            {
                maxPressureBar = ambientPressureBar;
                Calculate();
            }
        }

        public int Get_Rgbm_f(int tissue)
        {
            return 256 - rgbmF[tissue];
        }

        public int Get_Rgbm_F(int tissue)
        {
            return rgbmF[tissue];
        }

        private void Calculate()
        {
            double repetitive = 8 * Math.Max(0, prevMaxPressureBar - 1) * repetitiveWeight;
            double reverse = repetitiveWeight > 0 && prevMaxPressureBar > 0 ? 16 * Math.Max(0, maxPressureBar - prevMaxPressureBar) : 0;
            for (int i = 0; i < TISSUES; i++)
            {
                double r = Rgbm_Enne * (repetitive * (TISSUES - i) / TISSUES + reverse);
                rgbmF[i] = (int)Math.Min(MAX_REDUCTION, Math.Max(0, r));
            }
        }
    }
}
