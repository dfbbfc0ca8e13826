/*
 * Runs the accessors against tsMsiActivationAccessorUnitTest.msi, which is found by its relative
 * name in the working directory. SetUp makes one fresh temporary folder, _dir, and all tests share
 * it. Each test uses its own XML file name there, and the two successful builds are read back with
 * the matching DeSerialize.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using NUnit.Framework;
using zenneLin;

namespace tsMsiActivationAccessor.UnitTests
{
	// Job 13 on the package built from the .idt files, with a session opened the way the host opens one.
	[TestFixture]
	public class Job13Tests
	{
		const string Msi = "tsMsiActivationAccessorUnitTest.msi";
		string _dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

		[DllImport("libwinmsi.so", CharSet = CharSet.Unicode)]
		static extern uint MsiOpenPackageW(string path, out uint hInstall);

		[OneTimeSetUp]
		public void SetUp()
		{
			Directory.CreateDirectory(_dir);
		}

		[Test]
		public void CreateMiscProductInfoXml_ResolvesPropertyFromSession()
		{
			uint hInstall;
			// 0 is ERROR_SUCCESS; the session handle then goes to CreateMiscProductInfoXml.
			Assert.AreEqual(0, MsiOpenPackageW(Msi, out hInstall));
			Assert.IsTrue(new tsMsiFeatureMiscProductsAccessor().CreateMiscProductInfoXml(hInstall, Msi, _dir, "", "Misc.xml", ""));
			object product = MiscProductInfo.DeSerialize(Path.Combine(_dir, "Misc.xml")).FeatureMiscProducts[0];
			Assert.AreEqual(@"C:\Solvinor\est.exe", ((FeatureMiscProduct)product).VersionInfoFile);
		}

		[Test]
		public void BuildActivationInfo_IsReadBackByDeSerialize()
		{
			string xml = Path.Combine(_dir, "AccActivation.xml");
			// Both include flags are true, so VersionInfoFile and the FeatureRequirements are
			// filled. A FeatureRequirement's ScreenName comes from the RequiredScreenName column,
			// so "TS" is what the second fetched app row requires.
			Assert.IsTrue(tsMsiActivationAccessorClass.BuildActivationInfoFromMsiDatabase("Reg", "42", Msi, xml, true, true, null));
			Configuration config = Configuration.DeSerialize(xml);
			AccountingApp gl = (AccountingApp)config.AccountingApps[1];
			Assert.AreEqual("Reg 42 GL.exe TS", String.Join(" ", config.RegistrationName, config.ClientNumber,
				gl.VersionInfoFile, ((FeatureRequirement)gl.FeatureRequirements[0]).ScreenName));
		}

		[Test]
		public void BuildActivationInfo_MissingPackage_FalseAndLogged()
		{
			string xml = Path.Combine(_dir, "None.xml");
			using (StreamWriter writer = new StreamWriter(new MemoryStream()))
			{
				// Opening the absent package throws inside the build. Its catch writes the message
				// to this writer and returns false before Serialize runs, so the stream is
				// nonempty and None.xml is never made.
				Assert.IsFalse(tsMsiActivationAccessorClass.BuildActivationInfoFromMsiDatabase("Reg", "42", "missing.msi", xml, true, true, writer));
				writer.Flush();
				Assert.Greater(writer.BaseStream.Length, 0);
			}
			Assert.IsFalse(File.Exists(xml));
		}

		[Test]
		public void SerializerAssemblyIsNotResolvedToTheMainAssembly()
		{
			// The support folder (here the current one) holds zenneLin.dll but no zenneLin.XmlSerializers.dll.
			MethodInfo resolve = typeof(tsMsiFeatureMiscProductsAccessor).GetMethod("ResolveAssembly", BindingFlags.NonPublic | BindingFlags.Instance);
			// ResolveAssembly is non-public, so reflection invokes it with a null sender.
			object resolved = resolve.Invoke(new tsMsiFeatureMiscProductsAccessor(),
				new object[] { null, new ResolveEventArgs("zenneLin.XmlSerializers, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null") });
			Assert.IsNull(resolved);
		}
	}
}
