/*
 * Shows a modal Windows Forms activation dialog during an MSI install and reports which button
 * closed it. frmMainWrapper creates the form, calls ShowActivationDialog and disposes it.
 * ShowActivationDialog reads installer properties through the install handle and builds the
 * activation XML in the support directory when that file is missing. It then fills the grid,
 * closes the splash window and shows the form. After the form closes, it writes the button code
 * back to the installer and, on Next, sets a feature state for each application. The button
 * handlers set _exitCode before closing, and OnClosing asks for confirmation only while that code
 * is still Cancel.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using System.Reflection;
using System.IO;
using System.Runtime.InteropServices;
using TsMsiApiAssembly;

namespace tsActivationApp
{
	public class frmMain : System.Windows.Forms.Form
	{
		/// <summary>
		/// Filled with the window title in OnClosing.
		/// </summary>
		private static readonly string CANCEL_MESSAGE = @"Are you sure you want to cancel {0} installation?";
		/// <summary>
		/// Installer property that receives the numeric ExitCode as text, e.g. "1" for Next, once
		/// the dialog has closed.
		/// </summary>
		private static readonly string PROP_BUTTONPRESSED = @"ACTIVATION_BUTTON_PRESSED";
		private static readonly string ERROR_CREATING_ACTIVATION_XML_FILE = @"Could not build the activation xml file.";
		private static readonly string TS_REGISTRATION_NAME = @"TS_REGISTRATION_NAME";
		private static readonly string TS_CLIENT_NUMBER = @"TS_CLIENT_NUMBER";
		private static readonly string MSI_ORIGINAL_DATABASE = @"OriginalDatabase";
		private static readonly string ERROR_SET_FEATURE_STATE_LOCAL = @"Unable to set the feature state of {0} to be installed.";
		private static readonly string ERROR_SET_FEATURE_STATE_ABSENT = @"Unable to set the feature state of {0} to not installed.";
		private static readonly string SFS_ERROR_MSG_INVALID_PARAMETER = @"One of the parameters was invalid.";
		private static readonly string SFS_ERROR_MSG_UNKNOWN_FEATURE = @"An unknown feature was requested.";
		private static readonly string SFS_ERROR_MSG_FUNCTION_FAILED = @"The function failed.";
		private static readonly string SFS_ERROR_MSG_INVALID_HANDLE = @"An invalid or inactive handle was supplied.";
		private static readonly string SFS_ERROR_MSG_UNKNOWN_FAILURE = @"Unknown failure.";
		
		#region Win32 constants
		private const UInt32 WM_CLOSE = 0x0010;
		private const int SW_HIDE = 0;
		private const int SW_RESTORE = 9;
		/// <summary>
		/// Return codes of MsiSetFeatureState that SetFeatureSet maps to the SFS_ERROR_MSG strings;
		/// any other value gets the unknown-failure text.
		/// </summary>
		private const int SFS_ERROR_INVALID_HANDLE = 6;
		private const int SFS_ERROR_INVALID_PARAMETER = 87;
		private const int SFS_ERROR_UNKNOWN_FEATURE = 1606;
		private const int SFS_ERROR_FUNCTION_FAILED = 1627;
		#endregion
		
		#region Enums
		/// <summary>
		/// The numbers are returned as ret[0] and stored in the installer property, so the caller
		/// relies on these exact values.
		/// </summary>
		enum ExitCode
		{
			Next = 1,
			Previous = 2,
			Cancel = 3
		};
		#endregion

		#region private data members
		/// <summary>
		/// Zero means no installer session: no properties are read or set, and SupportDir falls
		/// back to this assembly's folder.
		/// </summary>
		UInt32 _hInstall = 0;
		/// <summary>
		/// Starts as Cancel, so closing through the title bar counts as cancelling and brings up
		/// the confirmation in OnClosing.
		/// </summary>
		private ExitCode _exitCode = ExitCode.Cancel;
		#endregion

		private System.Windows.Forms.PictureBox picHeading;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Button btnNext;
		private System.Windows.Forms.Button btnBack;
		private System.Windows.Forms.PictureBox picBottomLine;
		private string _strLogFile; 
		/// <summary>
		/// Created by the first WriteLogString call and null until then, including when it is
		/// passed to BuildActivationInfoFromMsiDatabase.
		/// </summary>
		private StreamWriter _LogFileStream = null;
		private tsActivationGrid.ActivationGridControl activationGridControl1;
		private System.Windows.Forms.PictureBox picBreadCrumbs;


		public frmMain()
		{
			// Hooked before InitializeComponent runs, because that method needs tsActivationGrid
			// types; _hInstall is still zero here, so they are looked for in this assembly's
			// folder.
			AppDomain currentDomain = AppDomain.CurrentDomain;
			currentDomain.AssemblyResolve += 
				new System.ResolveEventHandler(ResolveAssembly);
			
			InitializeComponent();
		}

		/// <summary>
		/// Closes the log if the form is finalized without Dispose; errors are only traced.
		/// </summary>
		~frmMain()
		{
			try
			{
				if (_LogFileStream != null)
				{
					_LogFileStream.Close();
				}
			}
			catch
			{
				// squelch anything that goes wrong
				Trace.WriteLine(@"frmMain Distructor -- catch");
			}
		}

		/// <summary>
		/// Closes the log, unhooks the assembly resolver and releases the form's resources.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
				try
				{
					Trace.WriteLine(@"frmMain Dispose -- try");
					if (_LogFileStream != null)
					{
						_LogFileStream.Close();
					}
				}
				catch 
				{
					Trace.WriteLine(@"frmMain Dispose -- catch");
				}
				// Unhooks the resolver so the app domain stops calling back into a disposed form.
				AppDomain.CurrentDomain.AssemblyResolve -= new System.ResolveEventHandler(ResolveAssembly);
				base.Dispose( disposing );
		}

		/// <summary>
		/// Returns { exit code, x, y }; the position is read from the form after it closes.
		/// </summary>
		public int[] ShowActivationDialog(UInt32 hInstall, 
			int xPos, 
			int yPos, 
			int splashHwnd,
			string titleText)
		{
			Trace.WriteLine(@"=> tsActivationApp.ShowActivationDialog()");
			// Stored first because SupportDir and XmlFileName read this handle.
			_hInstall = hInstall;
			int[] ret = new int[3];
			try
			{
				// set the window title
				Text = titleText;
				// set the position of the window
				if (xPos < 0 || yPos < 0)
				{
					StartPosition = FormStartPosition.CenterScreen;
				}
				else
				{
					Location = new System.Drawing.Point(xPos, yPos);
				}

				string strRegName = TsMsiApiAssembly.TsMsiApi.tsMsiGetProperty(_hInstall, TS_REGISTRATION_NAME);
				Trace.WriteLine(string.Format("Registration Name: {0}", strRegName));
				string strClientNumber = TsMsiApiAssembly.TsMsiApi.tsMsiGetProperty(_hInstall, TS_CLIENT_NUMBER);
				Trace.WriteLine(string.Format("Client Number: {0}", strClientNumber));

				// build an xml file from the .msi database file and initialize the grid
				if (!System.IO.File.Exists(XmlFileName) && _hInstall != 0)
				{
					string strMsiFile = TsMsiApiAssembly.TsMsiApi.tsMsiGetProperty(_hInstall, MSI_ORIGINAL_DATABASE);
					Trace.WriteLine(string.Format("MSI File Name: {0}", strMsiFile));
					if (!tsMsiActivationAccessor.tsMsiActivationAccessorClass.BuildActivationInfoFromMsiDatabase(strRegName, strClientNumber, strMsiFile, XmlFileName, true, true, _LogFileStream))
					{
						// Lands in the catch below; the finally block still reports _exitCode,
						// which is still Cancel here.
						throw new Exception(ERROR_CREATING_ACTIVATION_XML_FILE);
					}
				}

				// find out if we are in upgrade mode
				bool bUpgradeMode = tsMsiActivationAccessor.tsMsiActivationAccessorClass.IsAccountingInUpgradeMode();
				activationGridControl1.UpgradeMode = bUpgradeMode;
				// initialize the grid
				activationGridControl1.Initialize(XmlFileName, strRegName, strClientNumber);
				if(bUpgradeMode)
				{
					Trace.WriteLine(@"Upgrade Mode: Yes");
				}
				else
				{
					Trace.WriteLine(@"Upgrade Mode: No");
				}

				// Close the splash window
				SendMessage((IntPtr)splashHwnd, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);

				// Show dialog
				this.ShowDialog();
			}
			catch(Exception ex)
			{
				WriteLogString(ex.Message);

				// The desktop window owns the message box because the form may never have been
				// shown.
				Win32WindowImpl win32Window = new Win32WindowImpl(GetDesktopWindow());
				MessageBox.Show(win32Window, ex.Message);
			}
			finally
			{
				// Runs after both success and failure, so the installer always gets a button code
				// when there is a session.
				if (_hInstall != 0)
				{
					TsMsiApiAssembly.TsMsiApi.MsiSetProperty(_hInstall, PROP_BUTTONPRESSED, Convert.ToInt32(_exitCode).ToString());
					if (_exitCode == ExitCode.Next)
					{
						// call SetFeatureState for each app
						SetFeatureSet(_hInstall, activationGridControl1.Config);
					}
				}

				// Read after ShowDialog returns, or the initial location if the dialog never
				// opened.
				int x = Location.X;
				int y = Location.Y;
				ret[0] = (int)_exitCode;
				ret[1] = x;
				ret[2] = y;
			}
			Trace.WriteLine(@"<= tsActivationApp.ShowActivationDialog()");
			return ret;
		}


		/// <summary>
		/// Marks each valid accounting app for local install and every other one as absent. The
		/// first failure throws, stops the loop and is reported in a message box, so later apps
		/// keep their previous state.
		/// </summary>
		public void SetFeatureSet(UInt32 hInstall, zenneLin.Configuration config)
		{
			Trace.WriteLine(@"=> tsActivationApp.SetFeatureSet()");
			if (config == null || hInstall == 0)
			{
				return;
			}

			try
			{
				int iRet;
				foreach (zenneLin.AccountingApp acctApp in config.AccountingApps)
				{
					// Skip Road Integrator
					if (acctApp.FullAppName == @"SM - Service @Road Integrator")
					{
						continue;
					}
					if (config.IsValidAppToInstall(acctApp))
					{
						Trace.WriteLine(string.Format(@"{0}: IsValidAppToInstall", acctApp.FullAppName));
						
						// Log
						WriteLogString(string.Format(@"{0}: IsValidAppToInstall", acctApp.FullAppName));

						iRet = TsMsiApiAssembly.TsMsiApi.MsiSetFeatureState(hInstall, 
							acctApp.ScreenName, 
							TsMsiApiAssembly.TsMsiApi.INSTALLSTATE_LOCAL);
						if (iRet != TsMsiApiAssembly.TsMsiApi.ERROR_SUCCESS)
						{
							Trace.WriteLine(@"	MsiSetFeatureState Failed on " + acctApp.ScreenName);

							// Log
							WriteLogString(@"	MsiSetFeatureState Failed on " + acctApp.ScreenName);

							string str;

							switch (iRet)
							{
								case SFS_ERROR_FUNCTION_FAILED:

									str = SFS_ERROR_MSG_FUNCTION_FAILED;
									break;

								case SFS_ERROR_INVALID_HANDLE :

									str = SFS_ERROR_MSG_INVALID_HANDLE;
									break;

								case SFS_ERROR_INVALID_PARAMETER :

									str = SFS_ERROR_MSG_INVALID_PARAMETER;
									break;

								case SFS_ERROR_UNKNOWN_FEATURE :

									str = SFS_ERROR_MSG_UNKNOWN_FEATURE;
									break;

								default :

									str = SFS_ERROR_MSG_UNKNOWN_FAILURE;
									break;
							}

							// E.g. iRet 1606 gives "**** Error 1606: An unknown feature was
							// requested. ****".
							str = "	**** Error " + Convert.ToInt32(iRet).ToString() + ": " + str + " ****";
							Trace.WriteLine(str);

							WriteLogString(str);

							throw new Exception(string.Format(ERROR_SET_FEATURE_STATE_LOCAL, acctApp.FullAppName));
						}
					}
					else
					{
						Trace.WriteLine(string.Format(@"{0}: NOT IsValidAppToInstall", acctApp.FullAppName));

						// Log
						WriteLogString(string.Format(@"{0}: NOT IsValidAppToInstall", acctApp.FullAppName));

						iRet = TsMsiApiAssembly.TsMsiApi.MsiSetFeatureState(hInstall, 
							acctApp.ScreenName, 
							TsMsiApiAssembly.TsMsiApi.INSTALLSTATE_ABSENT);
						if (iRet != TsMsiApiAssembly.TsMsiApi.ERROR_SUCCESS)
						{
							throw new Exception(string.Format(ERROR_SET_FEATURE_STATE_ABSENT, acctApp.FullAppName));
						}
					}
				}
			}
			catch(Exception ex)
			{
				Trace.WriteLine(ex.Message);
				WriteLogString(ex.Message);

				Win32WindowImpl win32Window = new Win32WindowImpl(GetDesktopWindow());
				MessageBox.Show(win32Window, ex.Message);
			}
			Trace.WriteLine(@"<= tsActivationApp.SetFeatureSet()");
			return;
		}
		
		#region event handlers

		private void buttonBack_Click(object sender, System.EventArgs e)
		{
			Trace.WriteLine(@"Activation Dialog: Back Button pressed");
			// Saves the grid so that, on return, ShowActivationDialog finds the file and skips
			// rebuilding it.
			activationGridControl1.Serialize(XmlFileName);
			_exitCode = ExitCode.Previous;
			Close();
		}

		private void buttonNext_Click(object sender, System.EventArgs e)
		{
			Trace.WriteLine(@"Activation Dialog: Next Button pressed");
			// validate the activation xml and exit
			if (activationGridControl1.ValidateActivationInfo(XmlFileName))
			{
				_exitCode = ExitCode.Next;
				Close();
			}
		}

		private void buttonCancel_Click(object sender, System.EventArgs e)
		{
			Trace.WriteLine(@"Activation Dialog: Cancel Button pressed");
			_exitCode = ExitCode.Cancel;
			Close();
		}

		#endregion

		#region helper functions
		/// <summary>
		/// Loads a missing assembly from the support directory by its simple name, e.g.
		/// "tsActivationGrid, Version=…" becomes SupportDir + "tsActivationGrid.dll". It returns
		/// null after logging any failure, so the runtime reports the load error.
		/// </summary>
		private Assembly ResolveAssembly(object sender, ResolveEventArgs args)
		{
			try
			{
				// Get the simple assembly name from the full display name
				string assemblyName = args.Name;
				string[] arrName = assemblyName.Split(',');
				
				string assemblyPath = string.Format(@"{0}{1}.dll", SupportDir, arrName[0]);
				return Assembly.LoadFrom(assemblyPath);
			}
			catch(Exception ex)
			{
				WriteLogString(ex.Message);
			}
			return null;
		}
		private void OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Next and Back set their code before Close, so only Cancel and the close box reach
			// the prompt; any answer other than Yes keeps the form open.
			if (_exitCode == ExitCode.Cancel)
			{
				DialogResult result = MessageBox.Show(this, string.Format(CANCEL_MESSAGE, Text), Text, MessageBoxButtons.YesNo);
				if (result != DialogResult.Yes)
				{
					e.Cancel = true;
				}
			}
		}

		/// <summary>
		/// Opens the log in TEMP on first use; File.CreateText replaces any earlier log. Write
		/// errors are traced but not rethrown.
		/// </summary>
		private void WriteLogString(string strMessage)
		{
			try
			{
				if(_LogFileStream == null)
				{
					//get location of the log file from the TEMP enviroment variable
					String strTempDir = Environment.GetEnvironmentVariable(@"TEMP");       
					_strLogFile = Path.Combine(strTempDir, @"Solvinor Activation Dialog.log");
					_LogFileStream = File.CreateText(_strLogFile);
					_LogFileStream.WriteLine(@"****tsActivationApp Log****");
					_LogFileStream.Flush();
				}

				Trace.WriteLine(strMessage);
				_LogFileStream.WriteLine(strMessage);
				_LogFileStream.Flush();
			}
			catch(Exception logEx)
			{
				Trace.WriteLine(string.Format("frmMain.WriteLogString exception:\n{0}", logEx.Message));
			}
		}
		#endregion

		[DllImport("user32.dll", EntryPoint = "FindWindow")]
		private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

		[DllImport("User32", EntryPoint = "ShowWindow")]
		private static extern int ShowWindow(int hwnd, int nCmdShow);
 
		[DllImport("User32", EntryPoint = "GetDesktopWindow")]
		private static extern IntPtr GetDesktopWindow();

		[DllImport("user32.dll", EntryPoint = "SendMessage", CharSet = CharSet.Auto)]
		private static extern IntPtr SendMessage(IntPtr hWnd, UInt32 Msg, IntPtr wParam, IntPtr lParam);

		/// <summary>
		/// Recomputed on every read: the installer's SUPPORTDIR, or this assembly's folder without
		/// a session, with double quotes removed and a trailing backslash added. An empty value is
		/// returned unchanged. If the lookup throws, the previous value is returned.
		/// </summary>
		private string SupportDir
		{
			get
			{
				try
				{
					if (_hInstall != 0)
					{
						_supportDir = TsMsiApi.tsMsiGetProperty(_hInstall, @"SUPPORTDIR");
					}
					else
					{
						_supportDir = Path.GetDirectoryName(this.GetType().Assembly.Location);
					}
					if (_supportDir != "")
					{
						_supportDir = _supportDir.Replace(@"""", "");
						if (_supportDir[_supportDir.Length - 1] != '\\')
						{
							_supportDir += @"\";
						}
					}
				}
				catch
				{
					WriteLogString(@"failed to recalculate _supportDir");
				}

				return _supportDir;
			}
		}

		/// <summary>
		/// Computed once and then cached; if SupportDir is empty the name is just
		/// "AccActivation.xml", relative to the current directory.
		/// </summary>
		private string XmlFileName
		{
			get
			{
				Trace.WriteLine(@"=> tsActivationApp.frmMain.XmlFileName_get()");
				if (_xmlFileName == @"")
				{
					_xmlFileName = SupportDir + @"AccActivation.xml";
				}
				return _xmlFileName;
			}
			set
			{
				_xmlFileName = value;
			}

		}

		private string _supportDir = @"";
		private string _xmlFileName = @"";

		#region region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmMain));
			this.btnCancel = new System.Windows.Forms.Button();
			this.btnNext = new System.Windows.Forms.Button();
			this.btnBack = new System.Windows.Forms.Button();
			this.picHeading = new System.Windows.Forms.PictureBox();
			this.picBreadCrumbs = new System.Windows.Forms.PictureBox();
			this.picBottomLine = new System.Windows.Forms.PictureBox();
			this.activationGridControl1 = new tsActivationGrid.ActivationGridControl();
			((System.ComponentModel.ISupportInitialize)(this.picHeading)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.picBreadCrumbs)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.picBottomLine)).BeginInit();
			this.SuspendLayout();
			// 
			// btnCancel
			// 
			this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnCancel.Location = new System.Drawing.Point(533, 394);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(88, 22);
			this.btnCancel.TabIndex = 3;
			this.btnCancel.Text = "&Cancel";
			this.btnCancel.Click += new System.EventHandler(this.buttonCancel_Click);
			// 
			// btnNext
			// 
			this.btnNext.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnNext.Location = new System.Drawing.Point(440, 394);
			this.btnNext.Name = "btnNext";
			this.btnNext.Size = new System.Drawing.Size(88, 22);
			this.btnNext.TabIndex = 2;
			this.btnNext.Text = "&Next >";
			this.btnNext.Click += new System.EventHandler(this.buttonNext_Click);
			// 
			// btnBack
			// 
			this.btnBack.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnBack.Location = new System.Drawing.Point(352, 394);
			this.btnBack.Name = "btnBack";
			this.btnBack.Size = new System.Drawing.Size(88, 22);
			this.btnBack.TabIndex = 4;
			this.btnBack.Text = "< &Back";
			this.btnBack.Click += new System.EventHandler(this.buttonBack_Click);
			// 
			// picHeading
			// 
			this.picHeading.Dock = System.Windows.Forms.DockStyle.Top;
			this.picHeading.Image = ((System.Drawing.Image)(resources.GetObject("picHeading.Image")));
			this.picHeading.Location = new System.Drawing.Point(0, 0);
			this.picHeading.Name = "picHeading";
			this.picHeading.Size = new System.Drawing.Size(624, 65);
			this.picHeading.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.picHeading.TabIndex = 3;
			this.picHeading.TabStop = false;
			this.picHeading.Click += new System.EventHandler(picHeading_Click);
			// 
			// picBreadCrumbs
			// 
			this.picBreadCrumbs.Dock = System.Windows.Forms.DockStyle.Left;
			this.picBreadCrumbs.Image = ((System.Drawing.Image)(resources.GetObject("picBreadCrumbs.Image")));
			this.picBreadCrumbs.Location = new System.Drawing.Point(0, 65);
			this.picBreadCrumbs.Name = "picBreadCrumbs";
			this.picBreadCrumbs.Size = new System.Drawing.Size(201, 360);
			this.picBreadCrumbs.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
			this.picBreadCrumbs.TabIndex = 4;
			this.picBreadCrumbs.TabStop = false;
			// 
			// picBottomLine
			// 
			this.picBottomLine.Image = ((System.Drawing.Image)(resources.GetObject("picBottomLine.Image")));
			this.picBottomLine.Location = new System.Drawing.Point(0, 372);
			this.picBottomLine.Name = "picBottomLine";
			this.picBottomLine.Size = new System.Drawing.Size(623, 7);
			this.picBottomLine.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
			this.picBottomLine.TabIndex = 6;
			this.picBottomLine.TabStop = false;
			// 
			// activationGridControl1
			// 
			this.activationGridControl1.ActivateAllEnabledEntries = false;
			this.activationGridControl1.ActivationCodeColumnSize = 88;
			this.activationGridControl1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.activationGridControl1.ApplicationColumnSize = 270;
			this.activationGridControl1.Location = new System.Drawing.Point(202, 64);
			this.activationGridControl1.Name = "activationGridControl1";
			this.activationGridControl1.Size = new System.Drawing.Size(421, 308);
			this.activationGridControl1.TabIndex = 1;
			this.activationGridControl1.UpgradeMode = false;
			this.activationGridControl1.UsesColumnSize = 45;
			this.activationGridControl1.WrapCellNextControlInForm += new tsActivationGrid.ActivationGridControl.WrapCellNextControlInFormHandler(this.OnWrapCellNextControlInForm);
			// 
			// frmMain
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(624, 425);
			this.Controls.Add(this.activationGridControl1);
			this.Controls.Add(this.picBottomLine);
			this.Controls.Add(this.picBreadCrumbs);
			this.Controls.Add(this.picHeading);
			this.Controls.Add(this.btnBack);
			this.Controls.Add(this.btnNext);
			this.Controls.Add(this.btnCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmMain";
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "Activation";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.OnClosing);
			((System.ComponentModel.ISupportInitialize)(this.picHeading)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.picBreadCrumbs)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.picBottomLine)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// Raised by the grid when keyboard focus leaves its cells; forward moves focus to Next,
		/// backward to Back.
		/// </summary>
		private void OnWrapCellNextControlInForm(object sender, tsActivationGrid.WrapCellNextControlInFormArgs e)
		{
			if (e.IsMovingForward)
			{
				btnNext.Focus();
				btnNext.Select();
				Trace.WriteLine("Set focus on btnNext.");
			}
			else
			{
				btnBack.Focus();
				btnBack.Select();
				Trace.WriteLine("Set focus on btnBack.");
			}
		}

        private void picHeading_Click(object sender, EventArgs e)
        {

        }
	}

	/// <summary>
	/// Gives callers a single call that creates, shows and disposes the form.
	/// </summary>
	public class frmMainWrapper
	{
		public int[] ShowActivationDialog(UInt32 hInstall, 
			int xPos, 
			int yPos, 
			int splashHwnd,
			string titleText)
		{
			frmMain activationDialog = new frmMain();
			int[] ret = activationDialog.ShowActivationDialog(hInstall, xPos, yPos, splashHwnd, titleText);
			// Dispose closes the log and removes the assembly resolver.
			activationDialog.Dispose();
			return ret;
		}
	}

	/// <summary>
	/// Wraps a native window handle as an <c>IWin32Window</c> object
	/// </summary>
	public class Win32WindowImpl : IWin32Window
	{
		/// <summary>
		/// Leaves the handle at zero until Handle is set.
		/// </summary>
		public Win32WindowImpl()
		{
		}

		public Win32WindowImpl(IntPtr hwnd)
		{
			_handle = hwnd;
		}

		/// <summary>
		/// Get the window handle
		/// </summary>
		public IntPtr Handle
		{
			get
			{
				return _handle;
			}
			
			set
			{
				_handle = value;
			}
		}

		// handle to window
		IntPtr _handle = (IntPtr)0;
	}
}
