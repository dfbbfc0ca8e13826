/*
 * Opens the test MSI package, sets SUPPORTDIR and the registration name, and shows the activation
 * dialog. A timer presses Next once the dialog is up. The dialog must then return, record the
 * button that was pressed, and have saved AccActivation.xml under SUPPORTDIR.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using NUnit.Framework;
using TsMsiApiAssembly;

namespace tsActivationApp.UnitTests
{
    [TestFixture]
    public class UnitTests
    {
        [DllImport("libwinmsi.so", CharSet = CharSet.Unicode)]
        static extern uint MsiOpenPackageW(string packagePath, out uint hInstall);

        [Test]
        public void NextBuildsTheActivationFileSavesItAndReportsNext()
        {
            uint hInstall;
            MsiOpenPackageW(Path.GetFullPath("tsMsiActivationAccessorUnitTest.msi"), out hInstall);
            string supportDir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "support" + Guid.NewGuid().ToString("N"))).FullName;
            TsMsiApi.MsiSetProperty(hInstall, "SUPPORTDIR", supportDir);
            TsMsiApi.MsiSetProperty(hInstall, "TS_REGISTRATION_NAME", "Acme Builders");
            var dialog = new frmMain();
            // Once the dialog is up, press Next (the package's entries are all acceptable: pre-activated or empty).
            var timer = new Timer { Interval = 500 };
            // The Forms timer ticks only while the dialog's modal loop runs. Stopping it first
            // means Next is pressed only once.
            timer.Tick += delegate { timer.Stop(); ((Button)dialog.Controls["btnNext"]).PerformClick(); };
            timer.Start();

            int[] result = dialog.ShowActivationDialog(hInstall, 10, 20, 0, "Setup");

            // The result is 1, matching ACTIVATION_BUTTON_PRESSED, followed by the 10 and 20 that
            // were passed in.
            CollectionAssert.AreEqual(new[] { 1, 10, 20 }, result);
            Assert.AreEqual("1", TsMsiApi.tsMsiGetProperty(hInstall, "ACTIVATION_BUTTON_PRESSED"));
            // Reading the saved file back shows that the registration name set on the package
            // reached it.
            Assert.AreEqual("Acme Builders", zenneLin.Configuration.DeSerialize(Path.Combine(supportDir, "AccActivation.xml")).RegistrationName);
        }
    }
}
