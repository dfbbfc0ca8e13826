using System.Diagnostics;
using System.IO;
using NUnit.Framework;

namespace KillLikeProcesses.UnitTests
{
    [TestFixture]
    public class UnitTests
    {
        [Test]
        public void KillProcessesEndsEveryProcessOfThatName()
        {
            // A copy of sleep under a name of its own, so no other process on the machine is touched.
            string exe = Path.Combine(Path.GetTempPath(), "killlikeprobe");
            File.Copy("/bin/sleep", exe, true);
            Process first = Process.Start(exe, "60");
            Process second = Process.Start(exe, "60");

            Program.KillProcesses("killlikeprobe");

            Assert.That(first.WaitForExit(5000) && second.WaitForExit(5000), Is.True);
        }
    }
}
