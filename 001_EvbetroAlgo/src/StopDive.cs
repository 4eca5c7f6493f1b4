using System;

namespace Evbetro.Algo
{
    /// <summary>
    /// Rappresenta la singola fermata in immersione
    /// </summary>
    public class StopDive
    {
        /// <summary>
        /// Unità di misura della profondità.
        /// </summary>
        public AlgoUmSystemType UmDepth { get; private set; }
        /// <summary>
        /// La profondità della fermata nell'unità di misura <see cref="UmDepth"/> definita.
        /// </summary>
        public int Depth 
        {
            get
            {
                // Both unit values are truncated integers, so this can differ from the depth
                // passed to the constructor. For example, 95 dm gives 9 here in metric, not 9.5.
                return UmDepth == AlgoUmSystemType.MetricSystem ? DepthMtSw : DepthFootSw;
            }
        }
        /// <summary>
        /// La profondità della fermata in decimetri di acqua di mare (dm SW).
        /// </summary>
        public int DepthDmSw { get; private set; }
        /// <summary>
        /// La profondità della fermata in metri di acqua di mare (mt SW).
        /// </summary>
        public int DepthMtSw { get; private set; }
        /// <summary>
        /// La profondità della fermata in piedi di acqua di mare (Footsw).
        /// </summary>
        public int DepthFootSw { get; private set; }
        /// <summary>
        /// Il tempo di permanenza
        /// </summary>
        public TimeSpan StopTime { get; set; }
        public StopType StopType { get; set; }
        /// <summary>
        /// Inizializza una nuova istanza di <see cref="StopDive"/>
        /// </summary>
        /// <param name="um">unità di misura in cui viene passata la profondità</param>
        /// <param name="depth">la profondità</param>
        /// <param name="stopTime">il tempo</param>
        public StopDive(AlgoUmSystemType um, int depth, TimeSpan stopTime, StopType type)
        {
            // In metric mode, depth is taken as decimetres of sea water, not metres.
            UmDepth = um;

            switch (UmDepth)
            {
                case AlgoUmSystemType.MetricSystem:
                    {
                        DepthDmSw = depth;
                        // The cast truncates. For example, 95 dm becomes 9.5, which is stored as 9
                        // m.
                        DepthMtSw = (int)Converter.DepthConverter.DmSWToMtSw(depth);
                        // This is computed from decimetres, so it keeps the fraction that
                        // DepthMtSw drops. For example, 95 dm gives 31 ft.
                        DepthFootSw = Converter.DepthConverter.DmSWToFootSw(depth);
                        break;
                    }
                case AlgoUmSystemType.ImperialSystem:
                    {
                        // Imperial input loses precision in metric. For example, 31 ft gives 9 m
                        // and 90 dm, not 95 dm.
                        DepthFootSw = depth;
                        DepthMtSw = Converter.DepthConverter.FootSWToMtSw(depth);
                        DepthDmSw = Converter.DepthConverter.FootSWToDmSw(depth);
                        break;
                    }
                // This is reached by enum values cast from integers outside the declared members.
                default:
                    throw new ArgumentException("Unità di misura non prevista.", "um");
            }

            StopTime = stopTime;
            StopType = type;
        }
    }
}
