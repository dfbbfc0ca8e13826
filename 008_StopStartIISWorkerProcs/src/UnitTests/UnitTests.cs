/*
 * Runs StopAppPools and StartAppPools against an appcmd.exe copied into a fresh folder, where
 * apppools.txt records each pool's state.
 */
using System;
using System.IO;
using NUnit.Framework;

namespace StopStartIISWorkerProcs.UnitTests
{
    [TestFixture]
    public class UnitTests
    {
        [Test]
        public void StopAndStartAppPoolsRunAppcmdForEachPool()
        {
            // A folder of its own holding the appcmd stand-in and its pool states.
            string iis = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "iis" + Guid.NewGuid().ToString("N"))).FullName;
            File.Copy("stubs/appcmd.exe", Path.Combine(iis, "appcmd.exe"));
            string states = Path.Combine(iis, "apppools.txt");
            File.WriteAllLines(states, new[] { "A=Started", "B=Started", "C=Started" });
            var pools = new StopStartAppPools();

            // The comma-separated list names A and B, so C, which is not listed, must stay
            // Started.
            pools.StopAppPools(iis, "A,B");
            CollectionAssert.AreEqual(new[] { "A=Stopped", "B=Stopped", "C=Started" }, File.ReadAllLines(states));

            // Starting the same two pools restores the first state.
            pools.StartAppPools(iis, "A,B");
            CollectionAssert.AreEqual(new[] { "A=Started", "B=Started", "C=Started" }, File.ReadAllLines(states));
        }
    }
}
