using System;
using System.Collections.Generic;
using System.Linq;
using Evbetro.Algo;
using Xunit;

namespace Evbetro.Tests
{
    public class AlgoTests
    {
        /// <summary>
        /// Each test starts with one default MixGas available. Depths elsewhere are in dm, so 300
        /// is 30 m.
        /// </summary>
        private static AlgoSetup Setup(AlgoUmSystemType um = AlgoUmSystemType.MetricSystem)
        {
            var setup = new AlgoSetup { UmSystem = um };
            setup.GasMixAviable.Add(new MixGas());
            return setup;
        }

        // Runs the profile in 5 s samples, as the device logs it, and returns the last status.
        private static AlgoStatus Dive(AlgoManager algo, int depthDm, int minutes)
        {
            AlgoStatus status = algo.GetStatus();
            // Twelve 5 s updates per minute: 10 minutes give 120 calls. With 0 minutes the status
            // is the manager's current one.
            for (int i = 0; i < minutes * 12; i++)
                status = algo.AlgoUpdate(TimeSpan.FromSeconds(5), depthDm, 0);
            return status;
        }

        private static double Ndl(AlgoSetup setup, int depthDm, int minutes)
        {
            return Dive(new AlgoManager(setup), depthDm, minutes).NDLTime.TotalMinutes;
        }

        [Fact]
        public void NdlIs99NearTheSurfaceAndFallsWithTimeAtDepth()
        {
            // 30 dm (3 m) for 10 minutes still gives the 99 cap.
            Assert.Equal(99, Ndl(Setup(), 30, 10));
            var algo = new AlgoManager(Setup());
            AlgoStatus status = Dive(algo, 300, 5);
            double first = status.NDLTime.TotalMinutes;
            Assert.Equal(380, status.TotalTime.TotalSeconds); // 300 dm at 1.5 dm/s, then the 3 min safety stop
            // Same manager, so these 10 minutes add to the 5 already spent at depth.
            double later = Dive(algo, 300, 10).NDLTime.TotalMinutes;
            Assert.InRange(first, 2, 98);
            Assert.True(later < first);
        }

        [Theory]
        [InlineData(AlgoUmSystemType.MetricSystem, 3)]
        [InlineData(AlgoUmSystemType.ImperialSystem, 10)]
        public void LongDeepDiveNeedsDecoStopsOneLevelApart(AlgoUmSystemType um, int step)
        {
            var algo = new AlgoManager(Setup(um));
            AlgoStatus status = Dive(algo, 400, 40);
            Assert.True(algo.DecoLevel > 0);
            Assert.Equal(0, status.NDLTime.TotalMinutes);
            List<int> depths = status.DecoStop.Select(s => s.Depth).ToList();
            // One stop per deco level, deepest first, with the last at 3 m or 10 ft depending on
            // the unit system.
            Assert.Equal(algo.DecoLevel, depths.Count);
            Assert.Equal(step, depths.Last());
            for (int i = 1; i < depths.Count; i++)
                Assert.Equal(step, depths[i - 1] - depths[i]);
            Assert.All(status.DecoStop, s => Assert.True(s.StopTime.TotalMinutes >= 1));
        }

        [Fact]
        public void DeepStopsOnlyWhenEnabled()
        {
            var enabled = Setup();
            enabled.DeepStopEnabled = true;
            Assert.NotEmpty(Dive(new AlgoManager(enabled), 400, 15).DeepStop);
            Assert.Empty(Dive(new AlgoManager(Setup()), 400, 15).DeepStop);
        }

        [Fact]
        public void SafetyFactorAltitudeAndRgbmShortenTheNdl()
        {
            double plain = Ndl(Setup(), 300, 5);

            var safety = Setup();
            safety.SafetyFactor = LvlSafetyFactor.Level2;
            Assert.True(Ndl(safety, 300, 5) < plain);

            var altitude = Setup();
            altitude.Altitude = LvlAltitude.Level3;
            Assert.True(Ndl(altitude, 300, 5) < plain);

            var repetitive = Setup();
            repetitive.MaxPressurePrevDive = 50;
            repetitive.SurfaceTime = TimeSpan.FromMinutes(30);
            // A previous dive and a short surface interval alone leave the NDL unchanged. Only
            // with Rgbm_Enne set do they shorten it, and not after 24 h on the surface.
            Assert.Equal(plain, Ndl(repetitive, 300, 5));
            repetitive.Rgbm_Enne = 1;
            Assert.True(Ndl(repetitive, 300, 5) < plain);
            repetitive.SurfaceTime = TimeSpan.FromHours(24);
            Assert.Equal(plain, Ndl(repetitive, 300, 5));
        }

        [Fact]
        public void NinthDecoLevelThrows()
        {
            var algo = new AlgoManager(Setup());
            // 150 m for two hours asks for a ninth deco level. The manager throws and stays at 8.
            Assert.Throws<AlgoException>(() => Dive(algo, 1500, 120));
            Assert.Equal(8, algo.DecoLevel);
        }

        [Fact]
        public void TissueManagerChecksItsArguments()
        {
            var manager = new TissueManager();
            Assert.Throws<ArgumentNullException>(() => manager.GetNewTissues((ICollection<double>)null));
            // A one-value list is refused, while the altitude overload gives nine tissues.
            Assert.Throws<ArgumentException>(() => manager.GetNewTissues(new List<double> { 0.79 }));
            Assert.Equal(9, manager.GetNewTissues(LvlAltitude.Level0).Count);
        }
    }
}
