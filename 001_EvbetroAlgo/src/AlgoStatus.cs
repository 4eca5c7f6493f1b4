/*
 * Snapshot of model state returned by AlgoManager, with helpers that look across both deco and
 * deep stops.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Evbetro.Algo
{
    public class AlgoStatus
    {
        public TimeSpan DiveTime { get; set; }
        public int DepthDmSw { get; set; }
        public TimeSpan NDLTime { get; set; }
        public int IdGasInUse { get; set; }
        public MixGas GasInUse { get; set; }
        public IEnumerable<StopDive> DecoStop { get; set; }
        public IEnumerable<StopDive> DeepStop { get; set; }

        /// <summary>
        /// Deepest stop by DepthDmSw among the deco and deep stops combined, skipping null lists,
        /// and null when there is none.
        /// </summary>
        public StopDive NextStop
        {
            get
            {
                var allstop = new List<StopDive>();
                if (DecoStop != null)
                    allstop.AddRange(DecoStop);
                if (DeepStop != null)
                    allstop.AddRange(DeepStop);

                return allstop.OrderByDescending(s => s.DepthDmSw).FirstOrDefault();
            }
        }

        /// <summary>
        /// True only when both lists are set and together hold at least one stop.
        /// </summary>
        public bool IsDiveStopCalculate
        {
            get
            {
                return DeepStop != null && DecoStop != null && (DeepStop.Count() + DecoStop.Count()) > 0;
            }
        }
        public ICollection<Tissue> TissueValue { get; set; }


        public TimeSpan TotalTime { get; set; }
    }
}
