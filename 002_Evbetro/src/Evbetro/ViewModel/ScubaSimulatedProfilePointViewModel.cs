/*
 * Wraps one point of a simulated dive profile: depth, temperature, time, unit preference and
 * tooltip go to the base point, and decompression results are read from a stored AlgoStatus on
 * each property access. NextStop combines the deco and deep stop lists and picks the deepest stop.
 * IsDiveStopCalculate reports whether any stop exists.
 */
using System;
using System.Linq;
using Evbetro.Algo;
using Evbetro.Data;
using System.Collections.Generic;

namespace Evbetro.ViewModel
{
    public class ScubaSimulatedProfilePointViewModel : GenericProfilePointViewModel
    {
        #region Constructors
        /// <summary>
        /// Set by both constructors. Every algorithm property reads through it, so a null status
        /// makes those getters throw NullReferenceException.
        /// </summary>
        private AlgoStatus algoStatus;

        /// <summary>
        /// Same as the tooltip overload, but passes string.Empty as the tooltip.
        /// </summary>
        public ScubaSimulatedProfilePointViewModel(int depth, float temperature, TimeSpan diveTime, UmSystemType umPreference, AlgoStatus algoStatus) 
            : base(depth, temperature, diveTime, umPreference, string.Empty)
        {
            this.algoStatus = algoStatus;
        }

        public ScubaSimulatedProfilePointViewModel(int depth, float temperature, TimeSpan diveTime, UmSystemType umPreference, string toolTip, AlgoStatus algoStatus) 
            : base(depth, temperature, diveTime, umPreference, toolTip)
        {
            this.algoStatus = algoStatus;
        }
        #endregion

        #region Public Properties
        public TimeSpan NDLTime
        {
            get { return this.algoStatus.NDLTime; }
        }
        /// <summary>
        /// Gets the Total Dive time
        /// </summary>
        public TimeSpan TotalTime
        {
            get { return this.algoStatus.TotalTime; }
        }     
        /// <summary>
        /// Gets a value indicating the Id of Gas in use
        /// </summary>
        public Int32 IdGasInUse
        {
            get { return this.algoStatus.IdGasInUse; }
        }
        /// <summary >
        /// Gets a value indicating the Gas in use
        /// </summary>
        public MixGas GasInUse
        {
            get { return this.algoStatus.GasInUse; }
        }
        /// <summary >
        /// Gets a value indicating the Decompression Stop
        /// </summary>
        public IEnumerable<StopDive> DecoStop
        {
            get { return this.algoStatus.DecoStop; }
        }
        /// <summary >
        /// Gets a value indicating the Deep Stop
        /// </summary>
        public IEnumerable<StopDive> DeepStop
        {
            get { return this.algoStatus.DeepStop; }
        }
        public StopDive NextStop
        {
            get {
                // A new list is built on every get. A null stop list is skipped, so only the lists
                // that are present get merged.
                List<StopDive> stops = new List<StopDive>();
                if (DecoStop != null)
                {
                    stops.AddRange(this.DecoStop);
                }
                if (DeepStop != null)
                {
                    stops.AddRange(this.DeepStop);
                }

                // Picks the stop with the largest DepthDmSw: stops at 30 and 60 give the 60 one.
                // The sort is stable, so on equal depths the deco stop, added first, wins. With no
                // stops the result is default(StopDive).
                return stops.OrderByDescending(s => s.DepthDmSw).FirstOrDefault();
            }
        }
        public bool IsDiveStopCalculate
        {
            get 
            {
                // Unlike NextStop, this returns false whenever either list is null, even if the
                // other list holds stops.
                if(DeepStop != null && DecoStop != null)
                {
                    // For example, 0 deep stops and 2 deco stops give 2 > 0, which is true.
                    return DeepStop.Count() + DecoStop.Count() > 0;
                }
                else
                {
                    return false;
                }
            }
        }
        /// <summary >
        /// Gets a value indicating the Tissue Values
        /// </summary>
        public IEnumerable<Tissue> TissueValue
        {
            get { return this.algoStatus.TissueValue; }
        }

        #endregion
    }
}
