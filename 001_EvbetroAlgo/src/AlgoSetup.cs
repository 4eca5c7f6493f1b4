/*
 * Holds the configuration that AlgoManager reads in its constructor, with metric, sea-level,
 * no-RGBM defaults and a 24-hour surface interval. Assigning Altitude rewrites StartPressureN2
 * with that level's surface N2 pressure for every tissue, so custom starting pressures must be set
 * after Altitude.
 */
using System;
using System.Collections.Generic;

namespace Evbetro.Algo
{
    public class AlgoSetup
    {
        private LvlAltitude _altitude;
        public AlgoUmSystemType UmSystem { get; set; }
        public TimeSpan SurfaceTime { get; set; }
        public LvlAltitude Altitude
        {
            get
            {
                return _altitude;
            }
            set
            {
                _altitude = value;
                // StartPressureN2 must already be non-null here, which is why the constructor
                // creates it before assigning Altitude.
                StartPressureN2.Clear();
                for (int i = 0; i < TissueManager.DEFAULT_TISSUE_NUMBER; i++)
                    StartPressureN2.Add(Altitudine.Get_Algo_phN2(_altitude));
            }
        }
        public LvlSafetyFactor SafetyFactor { get; set; }
        public int Rgbm_Enne { get; set; }
        public double MaxPressurePrevDive { get; set; }
        public int CNSStart { get; set; }
        public ICollection<double> StartPressureN2 { get; set; }
        public bool DeepStopEnabled { get; set; }
        public ICollection<MixGas> GasMixAviable { get; set; }
        public bool SpeedFactorPenalization { get; set; }

        public AlgoSetup()
        {
            StartPressureN2 = new List<double>();
            UmSystem = AlgoUmSystemType.MetricSystem;
            SurfaceTime = new TimeSpan(24, 0, 0);
            Altitude = LvlAltitude.Level0;
            SafetyFactor = LvlSafetyFactor.Level0;
            Rgbm_Enne = 0;
            MaxPressurePrevDive = 0;
            DeepStopEnabled = false;
            CNSStart = 0;
            // Starts empty; at least one gas must be added before constructing AlgoManager, which
            // takes the first one as the starting gas.
            GasMixAviable = new List<MixGas>();
            SpeedFactorPenalization = false;
        }

        public bool Validation(out string errorMessage)
        {
            errorMessage = "";
            return true;
        }
    }
}
