using System;

namespace Evbetro.Algo.Converter
{
    internal class DepthConverter
    {
        /// <summary>
        /// Converte Profondità da [dm_sw] a [mt_sw]
        /// </summary>
        /// <param name="depthDmSw">profondità in [mt_sw*10]</param>
        /// <returns>profondità in [mt_sw]</returns>
        internal static float DmSWToMtSw(int depthDmSw)
        {
            // This is exact division by 10. For example, 95 becomes 9.5.
            return depthDmSw / 10f;
        }

        /// <summary>
        /// Converte una profondità imperiale in profondità in [dm_sw] troncando ai metri interi
        /// </summary>
        /// <param name="depthFootSw">profondità imeriale in [ft]</param>
        /// <returns>[mt_sw*10] con approssimazione per difetto</returns>
        internal static int FootSWToDmSw(int depthFootSw)
        {
            // The value is truncated to whole metres before multiplying, so the result is always a
            // multiple of 10. For example, 31 ft gives 9.449, then 9, then 90 dm.
            return (int)(depthFootSw / 3.2808f) * 10;
        }

        /// <summary>
        /// Converte una profondità in piedi in metri di acqua di mare.
        /// </summary>
        /// <param name="depthFootSw">profondità in piedi di acqua di mare.</param>
        /// <returns>la profondità in metri di acqua di mare</returns>
        internal static int FootSWToMtSw(int depthFootSw)
        {
            // The result is truncated toward zero. For example, 31 ft gives 9 m.
            return (int)(depthFootSw / 3.2808f);
        }

        /// <summary>
        /// Converte una profondità in metri di acqua di mare in decimetri di acqua di mare
        /// </summary>
        /// <param name="depthMtSw">profondità in mt sw</param>
        /// <returns>profondità in [dm sw]</returns>
        internal static int MtSWToDmSw(float depthMtSw)
        {
            // The result is truncated toward zero. For example, 9.57 m gives 95 dm.
            return (int)(depthMtSw * 10);
        }

        /// <summary>
        /// Converte una profondità in decimetri di acqua di mare in piedi di acqua di mare.
        /// </summary>
        /// <param name="depthDmSw">profondità in decimetri di acqua di mare.</param>
        /// <returns>profondità intera in piedi sw approsimando il risultato decimale per difetto</returns>
        internal static int DmSWToFootSw(int depthDmSw)
        {
            // The result is truncated. For example, 95 dm gives 9.5 m, which is 31.17 ft and
            // becomes 31.
            return (int)((depthDmSw / 10f) * 3.2808);
        }
    }
}
