namespace Evbetro.Algo
{
    /// <summary>
    /// Surface values for four altitude levels. Any value outside Level0 to Level3 gets the Level3
    /// figures.
    /// </summary>
    public static class Altitudine
    {
        // Costanti Pressioni Azoto N2
        public const double PressioneN2Lvl0 = 0.781494140625;
        /// <summary>
        /// Each nitrogen pressure is about 0.79 of the matching atmospheric pressure; for level 0,
        /// 0.989 × 0.79 ≈ 0.781 bar.
        /// </summary>
        public const double PressioneN2Lvl1 = 0.6710205078125;
        public const double PressioneN2Lvl2 = 0.59857177734375;
        public const double PressioneN2Lvl3 = 0.51397705078125;

        // Costanti Pressioni Atmosferica
        public const double PressioneAtmLvl0 = 0.9892578125;        //Livello 1
        public const double PressioneAtmLvl1 = 0.84942626953125;    //Livello 2
        public const double PressioneAtmLvl2 = 0.7576904296875;     //Livello 3
        public const double PressioneAtmLvl3 = 0.65057373046875;    //Livello 4

        // Costanti alpha
        /// <summary> Pressione Barometrica: 1.013 bar (Quota 0 mt) </summary>
        public const double AlphaLvl0 = 1.0;
        /// <summary> Pressione Barometrica: 0.87 bar (Quota 700 mt) </summary>
        public const double AlphaLvl1 = 0.858642578125;
        /// <summary> Pressione Barometrica: 0.78 bar (Quota 1300 mt) </summary>
        public const double AlphaLvl2 = 0.76593017578125;
        /// <summary> Pressione Barometrica: 0.67 bar (Quota 2400 mt) </summary>
        public const double AlphaLvl3 = 0.65765380859375;

        /// <summary>
        /// Pressione parziale N2 in superficie all'altitudine (in bar)
        /// </summary>
        public static double Get_Algo_phN2(LvlAltitude livello)
        {
            switch (livello)
            {
                case LvlAltitude.Level0:
                    return PressioneN2Lvl0;

                case LvlAltitude.Level1:
                    return PressioneN2Lvl1;

                case LvlAltitude.Level2:
                    return PressioneN2Lvl2;

                case LvlAltitude.Level3:
                    return PressioneN2Lvl3;

                default:
                    return PressioneN2Lvl3;
            }
        }

        /// <summary>
        /// Pressione atmosferica assoluta altitudine
        /// </summary>
        public static double Get_Algo_ph(LvlAltitude livello)
        {
            switch (livello)
            {
                case LvlAltitude.Level0:
                    return PressioneAtmLvl0;

                case LvlAltitude.Level1:
                    return PressioneAtmLvl1;

                case LvlAltitude.Level2:
                    return PressioneAtmLvl2;

                case LvlAltitude.Level3:
                    return PressioneAtmLvl3;

                default:
                    return PressioneAtmLvl3;
            }
        }


        /// <summary>
        /// Fattore di correzione pressione barometrica
        /// </summary>
        public static double Algo_alpha(LvlAltitude livello)
        {
            switch (livello)
            {
                case LvlAltitude.Level0:
                    return AlphaLvl0;

                case LvlAltitude.Level1:
                    return AlphaLvl1;

                case LvlAltitude.Level2:
                    return AlphaLvl2;

                case LvlAltitude.Level3:
                    return AlphaLvl3;

                default:
                    return AlphaLvl3;
            }
        }
    }
}
