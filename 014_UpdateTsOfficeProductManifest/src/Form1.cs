using System;

using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using UpdateTsOfficeProductManifest;

namespace UpdateTsOfficeProductManifest
{
	/// <summary>
	/// Summary description for Form1.
	/// </summary>
	public class Form1 : System.Windows.Forms.Form
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// The form is never shown. The class only hosts the entry point, and Main never creates
		/// it.
		/// </summary>
		public Form1()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}


		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.Size = new System.Drawing.Size(300,300);
			this.Text = "Form1";
		}
		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main(string[] args) 
		{
			// 0 = productVersion   - the version string
			// 1 = productSuiteName - such as accSuite, useSuite, estSuite, stpSuite
			// 2 = xmlFilename      - such as acc_ts_ai_2003.xml
			// 3 = application      - for legacy use, which of the three main programs is it? Accounting or Estimating or STEPayroll
			// 4 = updateVersion    - string representing an integer or NotUsed
			// 5 = SupportDir		- %ALLUSERSPROFILE%\Application Data\PrinoZa\TS Office

			// 0 = productVersion   - the version string
			// 1 = productSuiteName - such as accSuite, useSuite, estSuite, stpSuite
			// 2 = xmlFilename      - such as acc_ts_ai_2003.xml
			// 3 = application      - for legacy use, which of the three main programs is it? Accounting or Estimating or STEPayroll
			// 4 = alphaVersion     - such as the letter "A" or "NotUsed"
			// 5 = description      - such as "TS Accounting InfoCenter" or "NotUsed"
			// 6 = updateVersion    - string representing an integer or NotUsed
			// 7 = SupportDir		- %ALLUSERSPROFILE%\Application Data\PrinoZa\TS Office

			StartClass startClass = new StartClass();

			try
			{
		
				string productVersion;
				string productSuiteName;
				string xmlFilename;
				string application;
				string alphaVersion;
				string description;
				string updateVersion;
				
				// The argument count is checked and logged here as well as in StartMethod, which
				// reads the arguments again by itself.
				if (args.Length == 6)  //we are running the old way
				{
					productVersion = args[0];
					productSuiteName = args[1];
					xmlFilename = args[2];
					application = args[3];
					updateVersion = args[4];
					// SupportDir must be set before StartMethod is called, because the assemblies
					// that method references may be resolved from this directory when it is first
					// run.
					startClass.SupportDir = args[5];

					startClass.WriteLogString(
						"# of arguments=" + args.Length.ToString() +
						"\nproductVersion=" + productVersion +
						"\nproductSuiteName=" + productSuiteName +
						"\nxmlFileName=" + xmlFilename +
						"\napplication=" + application +
						"\nupdateVersion=" + updateVersion +
						"\nSupportDir=" + startClass.SupportDir);
				}
				
				else if(args.Length == 8) //This is the new way
				{
					productVersion = args[0];
					productSuiteName = args[1];
					xmlFilename = args[2];
					application = args[3];
					alphaVersion = args[4];  
					description = args[5];
					updateVersion = args[6];
					startClass.SupportDir = args[7];

					startClass.WriteLogString(
						"# of arguments=" + args.Length.ToString() +
						"\nproductVersion=" + productVersion +
						"\nproductSuiteName=" + productSuiteName +
						"\nxmlFileName=" + xmlFilename +
						"\napplication=" + application +
						"\nalphaVersion=" + alphaVersion +
						"\ndescription=" + description +
						"\nupdateVersion=" + updateVersion +
						"\nSupportDir=" + startClass.SupportDir);
				}
				else
				{
					// This is caught below and only logged; the exit code tells the installer that
					// nothing was written, as StartMethod's own check does.
					System.Environment.ExitCode = Convert.ToInt32(StartClass.exitCodeEnum.InvalidNumberOfParams);
					throw new Exception("invalid # (" + args.Length.ToString() + ") of arguments");
				}

				// The value is 0, 1 or 2 from exitCodeEnum. Any exception StartMethod catches
				// itself still returns 2.
				System.Environment.ExitCode = startClass.StartMethod(args);
			}

			catch(Exception ex)
			{
				// Exceptions thrown from StartMethod are logged here without setting an exit code.
				startClass.WriteLogString(startClass.TraceMsgFromException("Main", ex));
			}
		}
	}
}
