/*
 * NUnit tests that run the two MSI-to-XML builders against one test MSI and check what they
 * produce. Each test traces the builder's boolean result, throws if it is false and, for the
 * activation file without screens and for the misc products file, compares the generated XML line
 * by line with a baseline file through Compare. All file names are relative, so the MSI and the
 * baseline XML files are looked up in the working directory the tests run in.
 */
using System;
using System.Diagnostics;
using System.IO;
using NUnit.Framework;



namespace tsMsiActivationAccessor.UnitTests
{
	[TestFixture]
	public class UnitTests
	{
		private string _file1 = "tsMsiActivationAccessorUnitTestBase.xml";
		private string _MsiFile = "tsMsiActivationAccessorUnitTest.msi";
		private string _XmlFile = "tsMsiActivationAccessorUnitTest.xml";
		private string _XmlFileWithScreen = "tsMsiActivationAccessorWithScreenFileUnitTest.xml";
		//misc product stuff
		private string _XmlFileMiscComponent = "tsMsiMiscProductsAccessorUnitTest.xml";
		private string _XmlFileMiscComponentBase = "tsMsiMiscProductsAccessorUnitTestBase.xml";

		public UnitTests()
		{
		}

		[Test]
		public void BuildActivationXmlFileFromMsiDatabase_Test()
		{
			bool result = tsMsiActivationAccessorClass.BuildActivationInfoFromMsiDatabase("Solvinor Use Only", "11111",
				_MsiFile, _XmlFile, false, true, null);
			System.Diagnostics.Trace.WriteLine(String.Format("BuildActivationXmlFileFromMsiDatabase returned: {0}", result));
			if(result != true)
			{
				throw new System.Exception(String.Format("BuildActivationXmlFileFromMsiDatabase returned: {0}", result));
			}
			// The generated _XmlFile must match the baseline _file1 line for line, so any change
			// in output format needs a new baseline.
			Compare(_file1, _XmlFile);
		}

		[Test]
		public void BuildActivationXmlFileFromMsiDatabaseAndScreenFiles_Test()
		{
			bool result = tsMsiActivationAccessorClass.BuildActivationInfoFromMsiDatabase("Solvinor Use Only", "11111",
				_MsiFile, _XmlFileWithScreen, true, true, null);
			System.Diagnostics.Trace.WriteLine(String.Format("BuildActivationXmlFileFromMsiDatabase returned: {0}", result));
			// Only the return value is checked here; the output written to _XmlFileWithScreen is
			// not compared with any baseline.
			if(result != true)
			{
				throw new System.Exception(String.Format("BuildActivationXmlFileFromMsiDatabase returned: {0}", result));
			}
		}

		/// <summary>
		/// Compares the files line by line; a file with lines left after the end of the other one
		/// differs too. The readers are closed however the comparison ends.
		/// </summary>
		public void Compare(string _file1, string _file2)
		{
			string line1, line2;
			using(StreamReader file1 = new StreamReader(_file1))
			using(StreamReader file2 = new StreamReader(_file2))
			{
				// Because && short-circuits, file2 is not read once file1 has ended, so the check
				// below can still read file2's next line.
				while((line1 = file1.ReadLine()) != null 
					&& (line2 = file2.ReadLine()) != null)
				{
					if(line1 != line2)
					{
						throw new System.Exception(String.Format("{0} and {1} are NOT the same!", _file1, _file2));
					}
				}
				// A non-null line1 means file2 ran out first; otherwise file1 ended, and any
				// further line in file2 makes them differ. Example: with 3 lines against 4, the
				// loop exits with line1 null, file2's fourth line is read and the exception is
				// thrown.
				if(line1 != null || file2.ReadLine() != null)
				{
					throw new System.Exception(String.Format("{0} and {1} are NOT the same!", _file1, _file2));
				}
				file1.Close();
				file2.Close();
			}
		}

		[Test]
		public void BuildMiscProductsXmlFileFromMsiDatabase_Test()
		{
			// An hInstall of 0 makes ParseMsiProperty return each VersionInfoFile unchanged, so
			// the output does not depend on an installer session.
			bool result = tsMsiFeatureMiscProductsAccessor.BuildMiscProductInfoFromMsiDatabase(0, _MsiFile, _XmlFileMiscComponent, null);
			System.Diagnostics.Trace.WriteLine(String.Format("BuildMiscProductInfoFromMsiDatabase returned: {0}", result));
			if(result != true)
			{
				throw new System.Exception(String.Format("BuildMiscProductInfoFromMsiDatabase returned: {0}", result));
			}
			Compare(_XmlFileMiscComponentBase, _XmlFileMiscComponent);
		}
	}
}
