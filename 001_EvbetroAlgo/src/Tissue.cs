/*
 * Models one compartment whose pressure moves exponentially toward an ambient pressure, with
 * separate half-times for rising and falling pressure. Each half-time setter recomputes its rate
 * constant, so Update always uses rates that match the current half-times. Copy builds a separate
 * compartment with the same half-times and current pressure.
 */
using System;

namespace Evbetro.Algo
{
    public class Tissue
    {
        private double kSaturation;
        private double kDesaturation;
        private TimeSpan _saturationTime;
        private TimeSpan _desaturationTime;

        /// <summary>
        /// Tempo di saturazione
        /// </summary>
        public TimeSpan SaturationTime
        {
            get { return _saturationTime; }

            private set
            {
                _saturationTime = value;
                // The rate is ln 2 divided by the half-time in seconds, so the gap to the ambient
                // pressure halves once per half-time; a 150 s half-time gives about 0.00462 per
                // second.
                kSaturation = Math.Log(2.0d) / _saturationTime.TotalSeconds;
            }
        }
        /// <summary>
        /// Tempo di desaturazione
        /// </summary>
        public TimeSpan DesaturationTime
        {
            get { return _desaturationTime; }

            private set
            {
                _desaturationTime = value;
                // Same rule as saturation, applied when the ambient pressure is below the tissue
                // pressure.
                kDesaturation = Math.Log(2.0d) / _desaturationTime.TotalSeconds;
            } 
        }

        /// <summary>
        /// Pressione in questo tessuto
        /// </summary>
        public double TissuePressure { get; private set; }

       
        public Tissue(TimeSpan saturationTime, TimeSpan desaturationTime, double pressure)
        {
            SaturationTime = saturationTime;
            DesaturationTime = desaturationTime;
            TissuePressure = pressure;
        }

        public void Update(TimeSpan time, double pressure)
        {
            if (pressure > TissuePressure)
            {
                // The gap shrinks by e^(-k·t), so the result approaches but never passes the
                // ambient pressure; with tissue 1.0, ambient 2.0 and t equal to one half-time, the
                // result is 1.5.
                TissuePressure = pressure - (pressure-TissuePressure) * Math.Exp(-( kSaturation * time.TotalSeconds));
            }
            else if (pressure < TissuePressure)
            {
                TissuePressure = pressure + (TissuePressure - pressure) * Math.Exp(-(kDesaturation * time.TotalSeconds));
            }
        }

        public Tissue Copy()
        {
            return new Tissue(SaturationTime,DesaturationTime,TissuePressure);
        }

        public override string ToString()
        {
            return TissuePressure.ToString();
        }
    }
}
