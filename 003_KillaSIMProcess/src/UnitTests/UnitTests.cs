using System.Diagnostics;
using System.IO;
using NUnit.Framework;

namespace KillaSIMProcess.UnitTests
{
    [TestFixture]
    public class UnitTests
    {
        [Test]
        public void KillSIMProcessEndsEveryProcessOfThatName()
        {
            // A copy of sleep under a name of its own, so no other process on the machine is touched.
            string exe = Path.Combine(Path.GetTempPath(), "killasimprobe");
            File.Copy("/bin/sleep", exe, true);
            Process first = Process.Start(exe, "60");
            Process second = Process.Start(exe, "60");

            Program.KillSIMProcess("killasimprobe");

            Assert.That(first.WaitForExit(5000) && second.WaitForExit(5000), Is.True);
        }
    }
}
