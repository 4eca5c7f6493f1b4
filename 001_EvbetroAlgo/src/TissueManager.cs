/*
 * Builds and advances sets of nine compartments. Half-times come from two parallel tables indexed
 * by compartment, one for saturation and one for desaturation. A new set starts either from one
 * altitude-based pressure shared by all nine tissues or from nine caller-supplied pressures
 * assigned in order. Update applies one exposure step to each tissue in a collection. Copy returns
 * copies, so later updates to them leave the originals unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Evbetro.Algo
{
    public class TissueManager
    {
        public const int DEFAULT_TISSUE_NUMBER = 9;

        /// <summary>
        /// Half-times in seconds; index i in both tables feeds the i-th tissue, and each table has
        /// nine entries to match DEFAULT_TISSUE_NUMBER.
        /// </summary>
        private readonly int[] TissueSaturationTimeSec = new int[] { 150, 299, 600, 1200, 2408, 4824, 7089, 14185, 28377 };
        private readonly int[] TissueDesaturationTimeSec = new int[] { 180, 359, 720, 1439, 2867, 5531, 7089, 14185, 28377 };

        public TissueManager()
        {
        }

        public ICollection<Tissue> GetNewTissues()
        {
            return GetNewTissues(LvlAltitude.Level0);
        }

        public ICollection<Tissue> GetNewTissues(LvlAltitude altitude)
        {
            var pressures = new List<double>();
            for (int i = 0; i < DEFAULT_TISSUE_NUMBER; i++)
            {
                // Called once per tissue with the same level, so every tissue starts at the same
                // value.
                pressures.Add(Altitudine.Get_Algo_phN2(altitude));
            }
            return GetNewTissues(pressures);
        }

        public ICollection<Tissue> GetNewTissues(ICollection<double> pressuresStart)
        {
            if (pressuresStart == null)
            {
                throw new ArgumentNullException("pressuresStart", "Il paramtro non può essere Null");
            }
            // Any count other than nine is rejected before any tissue is built.
            if (pressuresStart.Count != TissueManager.DEFAULT_TISSUE_NUMBER)
            {
                throw new ArgumentException(string.Format("Il numero di elementi deve essere {0}", TissueManager.DEFAULT_TISSUE_NUMBER), "pressuresStart");
            }

            var list = new List<Tissue>();
            for (int i = 0; i < DEFAULT_TISSUE_NUMBER; i++)
            {
                TimeSpan ss = new TimeSpan(0, 0, this.TissueSaturationTimeSec[i]);
                TimeSpan ds = new TimeSpan(0, 0, this.TissueDesaturationTimeSec[i]);

                // ElementAt follows the collection's enumeration order, so the first pressure goes
                // to the 150 s tissue.
                list.Add(new Tissue(ss, ds, pressuresStart.ElementAt(i)));
            }
            return list;
        }

        public void Update(ICollection<Tissue> tissues, TimeSpan time, double pressure)
        {
            foreach (Tissue tissue in tissues)
            {
                // Every tissue gets the same ambient pressure and duration, but each moves
                // according to its own half-times.
                tissue.Update(time, pressure);
            }
        }

        public ICollection<Tissue> Copy(ICollection<Tissue> tissues)
        {
            List<Tissue> ret = new List<Tissue>();
            foreach (var tissue in tissues)
            {
                ret.Add(tissue.Copy());
            }
            return ret;
        }
    }
}
