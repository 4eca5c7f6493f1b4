/*
 * Breathing gas described by an O2 percentage and a maximum O2 partial pressure; setting either
 * percentage sets the other, so O2 and N2 always sum to 100.
 */
namespace Evbetro.Algo
{
    public class MixGas
    {
        public const int PERCENT_O2_AIR = 21;

        private int percentageO2;
        private int percentageN2;

        public int PercentageO2
        {
            get { return percentageO2; }
            set
            {
                percentageO2 = value;
                percentageN2 = 100 - value;
            }
        }

        public int PercentageN2
        {
            get { return percentageN2; }
            set
            {
                percentageN2 = value;
                percentageO2 = 100 - value;
            }
        }

        public float MaxPPO2 { get; set; }

        public float MaxDepthDmSW
        {
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// The default gas is air at 21 % O2 with a 1.4 maximum.
        /// </summary>
        public MixGas()
        {
            PercentageO2 = PERCENT_O2_AIR;
            MaxPPO2 = 1.4f;
        }

        public MixGas(int o2Percent, float ppO2Max)
        {
            PercentageO2 = o2Percent;
            MaxPPO2 = ppO2Max;
        }

        /// <summary>
        /// Copy rebuilds the gas from the O2 percentage, so the N2 percentage follows from it.
        /// </summary>
        public MixGas Copy()
        {
            return new MixGas(PercentageO2, MaxPPO2);
        }
    }
}
