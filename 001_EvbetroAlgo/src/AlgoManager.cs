/*
 * Runs a dissolved-gas decompression model step by step during a dive. The constructor takes an
 * AlgoSetup, seeds the tissue pressures and an Rgbm instance, and computes the starting ambient
 * pressures. Each later AlgoUpdate call passes an elapsed interval, a depth in dmsw and a gas
 * index. It updates the tissues through TissueManager, then recomputes the decompression level,
 * the no-decompression time, the decompression stops and the optional deep stops, in that order,
 * because each step reads what the earlier ones produced. Tissue limits come from per-tissue M0
 * and DeltaM tables scaled by safety factor, altitude and RGBM factors, and GetStatus hands
 * callers a copied snapshot.
 */
using Evbetro.Algo.Converter;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Evbetro.Algo
{
    public class AlgoManager
    {
        private const double K_DMSW_TO_BAR = 0.009765625; // = (1 / 102.4)
        /// <summary>
        /// Highest decompression level, and also the last index of the two stop-depth tables, so
        /// level n means a deepest stop at DecoStopDepthDmSw[n].
        /// </summary>
        private const int DECOLEVEL_MAX = 8;

        /// <summary>
        /// Deep-stop data is accumulated only while the diver is deeper than this many dmsw.
        /// </summary>
        private const int DEEPSTOP_CALCULATION_ENABLING_DEPTH = 180;
        private const int DEEPSTOP_NUMBER = 3;
        private const int DEEPSTOP_DEPTH_SHORT_DURATION = 330;
        private const int DEEPSTOP_MINIMUM_DEPTH = 90;
        /// <summary>
        /// Windows around the first deep stop's depth: from +10 to +30 dmsw the stop is being
        /// approached (Define), and within ±10 it is being done (Execution); all bounds are
        /// exclusive.
        /// </summary>
        private const int DEEPSTOP_RANGE_DEFINE_MAX = 30;
        private const int DEEPSTOP_RANGE_DEFINE_MIN = 10;
        private const int DEEPSTOP_RANGE_INSTOP_MAX = 10;
        private const int DEEPSTOP_RANGE_INSTOP_MIN = 10;
        private const int DEEPSTOP_ENABLING_NDL = 3; // NDL <= 3

        /// <summary>
        /// Ascent speed in dmsw per second, used to turn a depth difference into seconds, so 240
        /// dmsw takes 160 s.
        /// </summary>
        private const float speedMax = 1.5f;

        /// <summary>
        /// A fixed three-minute safety stop is added to every total ascent time.
        /// </summary>
        private const int safetyStopDuration = 3 * 60;

        /// <summary>
        /// Ambient absolute pressure and inspired N2 partial pressure, both in bar, at the current
        /// depth; PartialPressureUpdate refreshes them whenever the depth or the gas changes.
        /// </summary>
        private double algo_pa;
        private double algo_paN2;
        private Rgbm rgbm;
        // PROPERTY
        //--- Setup ---
        public AlgoUmSystemType UmSystem { get; private set; }
        public LvlAltitude LevelAltitude { get; private set; }
        public LvlSafetyFactor SafetyFactor { get; private set; }
        //--- Execution Data ---
        public TimeSpan DiveTime { get; private set; }
        public int DepthDmSw { get; private set; }
        public ICollection<Tissue> Tissues { get; private set; }
        public TimeSpan NDLTime { get; private set; }
        public int DecoLevel { get; private set; }
        public List<StopDive> DecoStop { get; private set; }
        public bool DeepStopEnabled { get; private set; }
        public List<StopDive> DeepStop { get; private set; }

        public int CNS { get; private set; }

        public ICollection<MixGas> GasMixAviable { get; private set; }
        public int IdGasInUse { get; private set; }
        public MixGas GasInUse { get; private set; }

        public bool SpeedFactorPenalization { get; private set; }
        /// <summary>
        /// Indexed by the integer value of SafetyFactor, so that enum must stay within 0..2; the
        /// reduced table applies when SpeedFactorPenalization is set.
        /// </summary>
        private readonly double[] Sf_tab = new[] { 1, 0.95501708984375, 0.9000244140625 };
        private readonly double[] Sf_tab_Reduced = new[] { 0.9775390625, 0.9412841796875, 0.9000244140625 };

        // Readonly tables
        private readonly double[] M0 = new[] { 3.51043701171875, 2.88201904296875, 2.393798828125, 1.92779541015625, 1.57879638671875,
            1.36895751953125, 1.25390625, 1.21875, 1.2109375 };

        /// <summary>
        /// Each tissue has one M0 entry and one DeltaM entry, indexed by its position, so the
        /// tissue count must not exceed these nine entries.
        /// </summary>
        private readonly double[] DeltaM = new[] { 0.714599609375, 0.622314453125, 0.529052734375, 0.4976806640625, 0.38916015625,
            0.3568115234375, 0.34503173828125, 0.3297119140625, 0 };

        /// <summary>
        /// Stop depth for each deco level, indexed by level (level 3 is 90 dmsw or 30 ft); both
        /// tables must keep DECOLEVEL_MAX + 1 entries.
        /// </summary>
        private readonly int[] DecoStopDepthDmSw = new[] { 0, 30, 60, 90, 120, 150, 180, 210, 240 };
        private readonly int[] DecoStopDepthFootSw = new[] { 0, 10, 20, 30, 40, 50, 60, 70, 80 };

        private TissueManager tissueManager = new TissueManager();
        /// <summary>
        /// Deep-stop state machine: Calculation accumulates depth, Define and Execution follow the
        /// diver around the first stop, and Off means all stops are done.
        /// </summary>
        private DeepStopStatus deepStopStatus = DeepStopStatus.Calculation;

        /// <summary>
        /// Running sum of depth times seconds, together with the total time spent below the
        /// enabling depth; their ratio is the mean depth used for deep stops.
        /// </summary>
        private int deepStopProfonditaDmSWTotale;
        private TimeSpan deepStopTempoTotale;

        // Methods
        public AlgoManager(AlgoSetup setup)
        {
            string err;
            // A failed validation becomes an ArgumentException. On success the first gas in
            // GasMixAviable becomes the gas in use, so the list must hold at least one entry or
            // First throws.
            if (setup.Validation(out err))
            {
                DiveTime = new TimeSpan(0);
                UmSystem = setup.UmSystem;
                LevelAltitude = setup.Altitude;
                SafetyFactor = setup.SafetyFactor;
                DeepStopEnabled = setup.DeepStopEnabled;
                GasMixAviable = setup.GasMixAviable;
                GasInUse = GasMixAviable.First();

                SpeedFactorPenalization = setup.SpeedFactorPenalization;

                // The starting tissue N2 pressures come from the setup, which fills one per tissue
                // whenever Altitude is assigned.
                Tissues = tissueManager.GetNewTissues(setup.StartPressureN2);
                rgbm = new Rgbm(setup.MaxPressurePrevDive, setup.SurfaceTime, setup.Rgbm_Enne);

                DecoStop = new List<StopDive>();
                DeepStop = new List<StopDive>();
                DepthDmSw = 0;

                // Sets algo_pa and algo_paN2 for surface depth so they are valid before the first
                // AlgoUpdate.
                PartialPressureUpdate();
            }
            else
                throw new ArgumentException(err, "setup");
        }

        /// <summary>
        /// Advances the model by one interval spent at a given depth on a chosen gas, then returns
        /// the new status.
        /// </summary>
        public AlgoStatus AlgoUpdate(TimeSpan time, int depth, int idGas)
        {
            // idGas is a position in GasMixAviable; an out-of-range index yields null and is
            // rejected before any state changes.
            MixGas gasUpdate = GasMixAviable.ElementAtOrDefault(idGas);
            if (gasUpdate == null)
                throw new ArgumentException("Id gas non previsto");

            IdGasInUse = idGas;
            GasInUse = gasUpdate;

            DepthDmSw = depth;

            // Pressures must be recomputed after the depth and gas are set, because the tissue and
            // RGBM updates below use them.
            PartialPressureUpdate();
            DiveTime = DiveTime + time;
            tissueManager.Update(Tissues, time, algo_paN2);
            rgbm.Update(algo_pa);
            // DecoLevel is updated before NDL and the stops because both read it; deep stops run
            // last because they read NDLTime and DecoStop.
            DecoLevelUpdate();
            NDLTimeUpdate();
            DecoStopUpdate();

            if (DeepStopEnabled)
                DeepStopUpdate(time, depth);

            return GetStatus();
        }

        public AlgoStatus GetStatus()
        {
            // Every field is copied so that later updates leave a returned status unchanged. Deep
            // stops are rebuilt as new objects because DeepStopUpdate lowers the first stop's
            // StopTime in place. DecoStop only needs a new list, since DecoStopUpdate replaces its
            // stops on every update.
            return new AlgoStatus
            {
                DiveTime = new TimeSpan(DiveTime.Ticks),
                DepthDmSw = DepthDmSw,
                IdGasInUse = IdGasInUse,
                GasInUse = GasInUse.Copy(),
                DecoStop = DecoStop.ToList(),
                DeepStop = DeepStop.Select(s => new StopDive(s.UmDepth, s.UmDepth == AlgoUmSystemType.MetricSystem ? s.DepthDmSw : s.DepthFootSw, s.StopTime, s.StopType)).ToList(),
                NDLTime = new TimeSpan(NDLTime.Ticks),
                TissueValue = tissueManager.Copy(Tissues),
                TotalTime = new TimeSpan(0, 0, TotalTimeCalculation())
            };
        }


        /// <summary>
        /// Produces a comma-separated line: dive seconds, depth in dmsw, deco level and NDL
        /// minutes, then the depth and minutes of the first deco stop and of the first deep stop;
        /// each pair is written as 0,0 when its list is empty.
        /// </summary>
        public override string ToString()
        {
            string strRet = DiveTime.TotalSeconds.ToString();
            strRet += "," + DepthDmSw;
            strRet += "," + DecoLevel;
            strRet += "," + NDLTime.TotalMinutes;

            if (DecoStop.Count > 0)
            {
                strRet += "," + DecoStop.First().DepthDmSw;
                strRet += "," + DecoStop.First().StopTime.TotalMinutes;
            }
            else
                strRet += ",0,0";
            if (DeepStop.Count > 0)
            {
                strRet += "," + DeepStop.First().DepthDmSw;
                strRet += "," + DeepStop.First().StopTime.TotalMinutes;
            }
            else
                strRet += ",0,0";

            return strRet;
        }


        /// <summary>
        /// Converts a depth in dmsw to N2 partial pressure in bar for the gas in use: ambient
        /// pressure times the N2 fraction, counting one extra percent of N2 when O2 exceeds 21 %.
        /// At 300 dmsw on Level0 the ambient pressure is 2.9296875 + 0.9892578125 = 3.9189453125
        /// bar, so air gives about 3.096 bar, while 32 % O2 uses 69 % and gives about 2.704 bar.
        /// </summary>
        private double DmSwToPPN2(int depth)
        {
            double pressioneAmbiente = depth * K_DMSW_TO_BAR + Altitudine.Get_Algo_ph(LevelAltitude);

            if (GasInUse.PercentageO2 > 21)
                return pressioneAmbiente / 100 * (GasInUse.PercentageN2 + 1);
            else
                return pressioneAmbiente / 100 * GasInUse.PercentageN2;
        }

        private void PartialPressureUpdate()
        {
            algo_pa = DepthDmSw * K_DMSW_TO_BAR + Altitudine.Get_Algo_ph(LevelAltitude);
            algo_paN2 = DmSwToPPN2(DepthDmSw);
        }

        /// <summary>
        /// Effective M0 for a tissue. When Rgbm_Enne is non-zero, the first five tissues blend the
        /// scaled M0 with the altitude surface pressure, using two RGBM factors each divided by
        /// 256. Other tissues, and every tissue when Rgbm_Enne is zero, use Get_M0jh unchanged.
        /// </summary>
        private double Get_M0effe(int tissueNumber)
        {
            if (rgbm.Rgbm_Enne != 0)
            {
                if (tissueNumber < 5)
                {
                    double my_rgbm_f = rgbm.Get_Rgbm_f(tissueNumber) / 256d;
                    double my_rgbm_F = rgbm.Get_Rgbm_F(tissueNumber) / 256d;

                    return Get_M0jh(tissueNumber) * my_rgbm_f + Altitudine.Get_Algo_ph(LevelAltitude) * my_rgbm_F;
                }
                else
                    return Get_M0jh(tissueNumber);
            }
            else
                return Get_M0jh(tissueNumber);
        }

        /// <summary>
        /// Applies the same RGBM blending as Get_M0effe to the DeltaM slope, using a fixed constant
        /// in place of the surface pressure.
        /// </summary>
        private double Get_DeltaMeffe(int tissueNumber)
        {
            if (rgbm.Rgbm_Enne != 0)
            {
                if (tissueNumber < 5)
                {
                    double my_rgbm_f = rgbm.Get_Rgbm_f(tissueNumber) / 256d;
                    double my_rgbm_F = rgbm.Get_Rgbm_F(tissueNumber) / 256d;

                    return Get_DeltaMjh(tissueNumber) * my_rgbm_f + 0.29296875 * my_rgbm_F;
                }
                else
                    return Get_DeltaMjh(tissueNumber);
            }
            else
                return Get_DeltaMjh(tissueNumber);
        }

        /// <summary>
        /// Scales the table M0 by the safety-factor entry and by the altitude alpha; both shrink as
        /// their level rises, so higher settings lower the limit.
        /// </summary>
        private double Get_M0jh(int tissueNumber)
        {
            double fsi;
            if (SpeedFactorPenalization)
                fsi = M0[tissueNumber] * Sf_tab_Reduced[(int)SafetyFactor];
            else
                fsi = M0[tissueNumber] * Sf_tab[(int)SafetyFactor];

            return fsi * Altitudine.Algo_alpha(LevelAltitude) * 0.99993896484375;
        }

        private double Get_DeltaMjh(int tissueNumber)
        {
            return DeltaM[tissueNumber] * 0.99993896484375;
        }

        /// <summary>
        /// Tolerated pressure for each tissue at a given deco level is the effective M0 plus the
        /// level times the effective DeltaM, so each level up raises every limit by one slope step.
        /// </summary>
        private double[] Get_MStar(int decoLevel)
        {
            double[] mStar = new double[Tissues.Count];
            for (int i = 0; i < Tissues.Count; i++)
                mStar[i] = Get_M0effe(i) + decoLevel * Get_DeltaMeffe(i);
            return mStar;
        }

        /// <summary>
        /// Ascent time from the current depth to the stop of the current deco level at speedMax,
        /// truncated to whole seconds, and zero when already at or above that stop. At 300 dmsw
        /// with DecoLevel 2 (60 dmsw) it gives 240 / 1.5 = 160 s.
        /// </summary>
        private TimeSpan TimeToFirstStop()
        {
            if (DepthDmSw > DecoStopDepthDmSw[DecoLevel])
            {
                int sec = (int)((DepthDmSw - DecoStopDepthDmSw[DecoLevel]) / speedMax);
                return new TimeSpan(0, 0, sec);
            }
            else
                return new TimeSpan();
        }

        /// <summary>
        /// Updates the deep-stop state from the current depth, then acts on it: Calculation
        /// accumulates data and builds stops, Execution counts the first stop down, and Define and
        /// Off do nothing here.
        /// </summary>
        private void DeepStopUpdate(TimeSpan time, int depth)
        {
            // Aggiorna DEFINE E INSTOP
            int count = DeepStop.Count;
            // Runs once for each stop present on entry, and each pass drops at most one stop. It
            // can therefore skip several passed stops in one update without ever reading an empty
            // list. When no window matches, the status stays as it was.
            for (int i = 0; i < count; i++)
            {
                if (depth < DeepStop.First().DepthDmSw + DEEPSTOP_RANGE_DEFINE_MAX &&
                    depth > DeepStop.First().DepthDmSw + DEEPSTOP_RANGE_DEFINE_MIN)
                    deepStopStatus = DeepStopStatus.Define;
                else
                    if (depth < DeepStop.First().DepthDmSw + DEEPSTOP_RANGE_INSTOP_MAX &&
                        depth > DeepStop.First().DepthDmSw - DEEPSTOP_RANGE_INSTOP_MIN)
                    deepStopStatus = DeepStopStatus.Execution;
                else
                    if (depth < DeepStop.First().DepthDmSw - DEEPSTOP_RANGE_INSTOP_MIN)
                {
                    // The diver is more than 10 dmsw shallower than the first stop, so that stop
                    // counts as passed and the next one is approached.
                    DeepStop = DeepStop.Skip(1).ToList();
                    if (DeepStop.Count > 0)
                        deepStopStatus = DeepStopStatus.Define;
                    else
                        deepStopStatus = DeepStopStatus.Off;
                }
            }
            switch (deepStopStatus)
            {
                case DeepStopStatus.Calculation:
                    if (depth > DEEPSTOP_CALCULATION_ENABLING_DEPTH)
                    {
                        // Accumulates depth × seconds, so the later division gives the mean depth.
                        deepStopProfonditaDmSWTotale += (int)(depth * time.TotalSeconds);
                        deepStopTempoTotale += time;
                        // While still in Calculation with an NDL of three minutes or less, stops
                        // are rebuilt on every update from the latest mean depth.
                        if (NDLTime.TotalMinutes <= DEEPSTOP_ENABLING_NDL)
                            DeepStopCalculation();
                    }
                    break;

                case DeepStopStatus.Execution:
                    // The interval is taken off the first stop's time; when that reaches zero or
                    // below the stop is dropped, and the status becomes Off after the last one.
                    DeepStop.First().StopTime -= time;
                    if (DeepStop.First().StopTime.TotalSeconds <= 0)
                    {
                        DeepStop = DeepStop.Skip(1).ToList();
                        if (DeepStop.Count == 0)
                            deepStopStatus = DeepStopStatus.Off;
                    }
                    break;
            }
        }

        /// <summary>
        /// Builds up to three deep stops. Each stop lies halfway between the previous depth (the
        /// mean for the first) and the first deco stop, or at half the previous depth when there
        /// are no deco stops. The list ends early at any depth below 90 dmsw, so a mean of 400 dmsw
        /// with no deco gives 200 and 100, then 50 ends it. A stop lasts two minutes when in deco
        /// and shallower than 330 dmsw, otherwise one minute.
        /// </summary>
        private void DeepStopCalculation()
        {
            int actualDepth = 0;

            // Aggiorna profondità
            DeepStop.Clear();

            // Calcolo tappe profonde
            TimeSpan stopDuration;
            // Integer truncation of depth-seconds over seconds, so 10 s at 300 plus 10 s at 400
            // gives 7000 / 20 = 350.
            int meanDepth = (int)(deepStopProfonditaDmSWTotale / deepStopTempoTotale.TotalSeconds);
            for (int i = 0; i < DEEPSTOP_NUMBER; i++)
            {
                // Calcolo profondità tappa successiva 
                if (DecoStop.Count > 0)
                {
                    if (i == 0)
                        actualDepth = (meanDepth + DecoStop.First().DepthDmSw) / 2;
                    else
                        actualDepth = (DeepStop[i - 1].DepthDmSw + DecoStop.First().DepthDmSw) / 2;

                }
                else
                {
                    if (i == 0)
                        actualDepth = meanDepth / 2;
                    else
                        actualDepth = DeepStop[i - 1].DepthDmSw / 2;
                }
                // Controllo profondità minima 
                if (actualDepth < DEEPSTOP_MINIMUM_DEPTH)
                    break;

                // Calcolo durata tappa successiva
                if (DecoLevel != 0 && actualDepth < DEEPSTOP_DEPTH_SHORT_DURATION)
                    stopDuration = new TimeSpan(0, 2, 0);
                else
                    stopDuration = new TimeSpan(0, 1, 0);

                // Aggiunna tappa profonda
                if (UmSystem == AlgoUmSystemType.MetricSystem)
                    DeepStop.Add(new StopDive(AlgoUmSystemType.MetricSystem, actualDepth, stopDuration, StopType.Deep));
                else
                    DeepStop.Add(new StopDive(AlgoUmSystemType.ImperialSystem, DepthConverter.DmSWToFootSw(actualDepth), stopDuration, StopType.Deep));
            }
        }

        /// <summary>
        /// Rebuilds DecoStop from scratch on every update. When in deco and at or below the current
        /// level's stop depth, it copies the tissues and simulates the ascent to the first stop at
        /// the mean of the current and stop N2 pressures. Then, from the deepest stop to the
        /// shallowest, it adds whole minutes at each stop's depth until every checked tissue fits
        /// the limits of the next shallower level. Simulated tissues carry over between stops, each
        /// stop gets at least one minute, and above the stop depth the list comes out empty.
        /// </summary>
        private void DecoStopUpdate()
        {
            List<StopDive> decoList = new List<StopDive>();
            // This method compares only the first Tissues.Count - 1 tissues against limits.
            double[] mStar = new double[Tissues.Count - 1];

            TimeSpan stopTime;
            bool tissuePressureOk = true;
            if (DecoLevel == 0)
                DecoStop.Clear();
            else
                if (DecoLevel > 0)
                if (DepthDmSw >= DecoStopDepthDmSw[DecoLevel])
                {
                    // Simula permanenza della prima tappa
                    ICollection<Tissue> TissuesSim = tissueManager.Copy(Tissues);
                    double gasN2SimPartPressure = (algo_paN2 + DmSwToPPN2(DecoStopDepthDmSw[DecoLevel])) / 2;
                    TimeSpan firstStopTime = TimeToFirstStop();

                    tissueManager.Update(TissuesSim, firstStopTime, gasN2SimPartPressure);

                    // Calcola deco stop
                    for (int i = 0; i < DecoLevel; i++)
                    {
                        stopTime = new TimeSpan(0);
                        tissuePressureOk = true;
                        for (int j = 0; j < Tissues.Count - 1; j++)
                        {
                            // Stop i is at level DecoLevel - i and must clear the limits of level
                            // DecoLevel - i - 1; with DecoLevel 2, the 60 dmsw stop clears level 1
                            // and the 30 dmsw stop clears level 0.
                            mStar[j] = Get_M0effe(j) + (DecoLevel - i - 1) * Get_DeltaMeffe(j);
                        }
                        while (tissuePressureOk)
                        {
                            tissueManager.Update(TissuesSim, new TimeSpan(0, 1, 0), DmSwToPPN2(DecoStopDepthDmSw[DecoLevel - i]));
                            stopTime = stopTime.Add(new TimeSpan(0, 1, 0));
                            for (int j = 0; j < Tissues.Count - 1; j++)
                            {
                                if (TissuesSim.ElementAt(j).TissuePressure > mStar[j])
                                {
                                    tissuePressureOk = true;
                                    break;
                                }
                                else
                                    tissuePressureOk = false;
                            }
                        }

                        // Imperial stops take the foot table at the same level index, so level 2
                        // is 20 ft.
                        if (UmSystem == AlgoUmSystemType.MetricSystem)
                            decoList.Add(new StopDive(AlgoUmSystemType.MetricSystem, DecoStopDepthDmSw[DecoLevel - i], stopTime, StopType.Decompressive));
                        else
                            decoList.Add(new StopDive(AlgoUmSystemType.ImperialSystem, DecoStopDepthFootSw[DecoLevel - i], stopTime, StopType.Decompressive));
                    }
                }
            DecoStop = decoList;
        }

        /// <summary>
        /// Moves DecoLevel by at most one per update. If any tissue exceeds the current level's
        /// limits, the level goes up, and going past DECOLEVEL_MAX throws AlgoException. Otherwise,
        /// when in deco, the level drops by one only if every tissue fits the limits of the level
        /// below.
        /// </summary>
        private void DecoLevelUpdate()
        {
            double[] mStar = Get_MStar(DecoLevel);
            int newLevel = DecoLevel;
            bool tissuePressureOut = false;
            bool H_out = false;

            #region H_in
            for (int i = 0; i < Tissues.Count; i++)
            {
                if (Tissues.ElementAt(i).TissuePressure > mStar[i])
                {
                    if (newLevel < DECOLEVEL_MAX)
                        newLevel++;
                    else
                        throw new AlgoException("Superato il numero massimo di tappe decompressive");

                    tissuePressureOut = true;
                    break;
                }
            }
            #endregion

            #region Check H_Out
            if (!tissuePressureOut && DecoLevel > 0)
            {
                mStar = Get_MStar(newLevel - 1);
                for (int i = 0; i < Tissues.Count; i++)
                {
                    if (Tissues.ElementAt(i).TissuePressure > mStar[i])
                    {
                        H_out = false;
                        break;
                    }
                    else
                        H_out = true;
                }
                if (H_out)
                    newLevel--;
            }

            DecoLevel = newLevel;
            #endregion
        }

        /// <summary>
        /// Outside deco, simulates further minutes at the current N2 pressure on a copy of the
        /// tissues until any tissue exceeds the level-0 limits, counting the minutes that passed.
        /// The count is capped at 99 and raised to 1 when zero; in deco NDLTime is zero.
        /// </summary>
        private void NDLTimeUpdate()
        {
            TimeSpan ndlCalc = new TimeSpan(0);
            double[] mStar = Get_MStar(0);
            bool tissueOk = true;

            if (DecoLevel == 0)
            {
                ICollection<Tissue> result = tissueManager.Copy(Tissues);
                while (tissueOk)
                {
                    tissueManager.Update(result, new TimeSpan(0, 1, 0), algo_paN2);
                    for (int i = 0; i < result.Count; i++)
                    {
                        if (result.ElementAt(i).TissuePressure > mStar[i])
                        {
                            tissueOk = false;
                            break;
                        }
                    }

                    if (tissueOk)
                    {
                        ndlCalc = ndlCalc.Add(new TimeSpan(0, 1, 0));
                        if (ndlCalc.TotalMinutes >= 99)
                            tissueOk = false;
                    }
                }
                if (ndlCalc.TotalMinutes == 0)
                    ndlCalc = ndlCalc.Add(new TimeSpan(0, 1, 0));
            }

            NDLTime = ndlCalc;
        }

        /// <summary>
        /// Seconds: depth over speedMax, plus all stop times, plus the safety stop, rounded up.
        /// With 300 dmsw and no stops this is 200 + 180 = 380.
        /// </summary>
        private int TotalTimeCalculation()
        {
            double totalTime = 0;
            totalTime += DepthDmSw / speedMax;
            foreach (var ds in DeepStop)
                totalTime += ds.StopTime.TotalSeconds;
            foreach (var ds in DecoStop)
                totalTime += ds.StopTime.TotalSeconds;

            totalTime += safetyStopDuration;

            // Ceiling keeps a fractional ascent second from being dropped, as in 301 / 1.5 =
            // 200.67.
            return (int)Math.Ceiling(totalTime);
        }
    }
}
