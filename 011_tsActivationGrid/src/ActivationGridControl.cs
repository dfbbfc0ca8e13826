using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using Solvinor.Presentation;

using Syncfusion.Windows.Forms.Grid;

namespace tsActivationGrid
{
	/// <summary>
	/// Grid of licensed applications, with uses and activation code, bound to AccountingApps of a
	/// Configuration. It marks invalid entries and loads codes from dropped or chosen XML files.
	/// </summary>
	public class ActivationGridControl : UserControl
	{
		// Defining the event delegate. 
		public delegate void WrapCellNextControlInFormHandler(object sender, WrapCellNextControlInFormArgs e); 

		#region Class specific properties and methods...
		/// <summary>
		/// Pixel gap between the tip and the top of its cell.
		/// </summary>
		private const int HEIGHTBUFFER = 3;
		private const int WIDTHBUFFER = 20;
		/// <summary>
		/// Maximum width used when measuring tip text.
		/// </summary>
		private const int MAXWIDTH = 400;
		/// <summary>
		/// Pixel inset from the grid's left edge when the tip would run past it.
		/// </summary>
		private const int LEFTBUFFER = 5;

		private System.ComponentModel.IContainer components;
		private Syncfusion.Windows.Forms.Grid.GridDataBoundGrid _baseDataBoundGrid;
		private Syncfusion.Windows.Forms.Grid.GridBoundColumn gridBoundColumn1;
		private Syncfusion.Windows.Forms.Grid.GridBoundColumn gridBoundColumn2;
		private Syncfusion.Windows.Forms.Grid.GridBoundColumn gridBoundColumn3;
		private ImageList imageListGrid1;

		private zenneLin.Configuration _config;
		
		private bool _bActivateAllEnabledEntries = false;
		private bool _bIsUpgradeMode = false;

		public event WrapCellNextControlInFormHandler WrapCellNextControlInForm;

		/// <summary>
		/// Default widths in pixels for grid columns 1, 2 and 3.
		/// </summary>
		private int _ApplicationColumnSize = 250;
		private int _UsesColumnSize = 50;
		private int _ActivationCodeColumnSize = 100;
		/// <summary>
		/// Bounds of the cell whose tip is shown; empty when no tip is up.
		/// </summary>
		private Rectangle _cellRect;
		private HoverTip _tip = new HoverTip();
		private bool _IsTipVisible = false;


		public ActivationGridControl()
		{
			InitializeComponent();
			_tip.Delay = 500;
			_tip.Opacity = 100;
		}


		/// <summary>
		/// Initializes the activation grid with an activation grid config object.
		/// </summary>
		/// <param name="config"></param>
		public void Initialize(zenneLin.Configuration config)
		{
			_config = config;
			QuickValidateActivationInfo();
		}


		/// <summary>
		/// Initializes the activation grid with an activation grid config XML file.
		/// </summary>
		/// <param name="xmlFile"></param>
		public void Initialize(string xmlFile)
		{
			zenneLin.Configuration config = zenneLin.Configuration.DeSerialize(xmlFile);
			Initialize(config);
		}


		/// <summary>
		/// Initializes the activation grid with an activation grid config XML file and registration name and client number.
		/// </summary>
		/// <param name="xmlFile"></param>
		public void Initialize(string xmlFile, string strRegistrationName, string strClientNum)
		{
			zenneLin.Configuration config = zenneLin.Configuration.DeSerialize(xmlFile);
			config.RegistrationName = strRegistrationName;
			config.ClientNumber = strClientNum;
			Initialize(config);
		}


		/// <summary>
		/// Validate the activation information and serialize it to the given file name
		/// if there are no errors.  On errors the user is shown the message and the first
		/// incorrect entry is highlighted.
		/// </summary>
		/// <param name="xmlFileName"></param>
		/// <returns></returns>
		public bool ValidateActivationInfo(string xmlFileName)
		{
			bool bResult = false;
			string strMsg;

			if (_config == null)
			{
				bResult = false;
				strMsg = "There is nothing to validate!";
				System.Diagnostics.Trace.WriteLine(String.Format("ValidateActivationInfo: {0}", strMsg));
			}
			else
			{
				System.Diagnostics.Trace.WriteLine("ValidateActivationInfo:  Validate Info");
				bResult = _config.ValidateActivationInfo(out strMsg, ActivateAllEnabledEntries, UpgradeMode);
			}

			if (!bResult)
			{
				string strCaption = "";
				// With no active form, the message box caption is empty.
				if (Form.ActiveForm != null)
					strCaption = Form.ActiveForm.Text;

				MessageBox.Show(this, strMsg, strCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
				// The grid is refreshed first so validation states and styles are current before
				// the focus moves.
				RefreshGridFromData();
				HighlightFirstIncorrectApp();
			}
			else
			{
				// A null file name validates without saving.
				if (xmlFileName != null)
					_config.Serialize(xmlFileName);
			}
			return bResult;
		}


		/// <summary>
		/// Refresh data in the grid from the underlying data.
		/// </summary>
		public void RefreshGridFromData()
		{
			// Before Initialize there is nothing to refresh. Refresh pushes list changes to the
			// bound grid.
			if (_config == null)
				return;

			CurrencyManager cm = this.BindingContext[_config.AccountingApps] as CurrencyManager;
			if (cm != null)
			{
				cm.Refresh();
				QuickValidateActivationInfo();
			}
		}


		/// <summary>
		/// For each application, we ask the app to validate its information.
		/// This updates each app BO with valid or invalid states and the correct strings to add or empty if valid.
		/// </summary>
		public void QuickValidateActivationInfo()
		{
			if (_config == null)
				return;

			foreach (zenneLin.AccountingApp app in _config.AccountingApps)
			{
				// Each app stores its own valid or invalid state and tooltip text.
				app.ValidateActivationInfo(_config.RegistrationName, ActivateAllEnabledEntries);
			}
			// Repainting makes OnPrepareViewStyleInfo restyle cells from the new validation
			// states.
			this.Refresh();
		}


		/// <summary>
		/// If we have a validation problem, we can highlight the offending item.  We check for
		/// bad activation codes and numbers of uses first, then missing features.
		/// </summary>
		private void HighlightFirstIncorrectApp()
		{
			// Do we have the config object get out because there is nothing to do?
			if (_config == null || _config.AccountingApps == null)
				return;

			// Initialize our flags
			bool bInvalidActCodeApp = false;
			bool bNoActCodeApp = false;
			int nRowCount = 1;		// We started with the first row, but the grid always has a header.

			// Find the first invalid activation code
			foreach (zenneLin.AccountingApp app in _config.AccountingApps)
			{
				if (!app.IsValidActivationInfo)
				{
					bInvalidActCodeApp = true;
					break;
				}

				if (app.HasNumUsesButNoActCode)
				{
					bNoActCodeApp = true;
					break;
				}

				nRowCount++;
			}

			// If we found an invalid activation code, we need to jump to the activation
			// code and select it.
			if (bInvalidActCodeApp || bNoActCodeApp)
			{
				int nCol = _baseDataBoundGrid.NameToColIndex("ActivationCode");
				// An app with uses but no code gets the Uses cell selected, not the Activation
				// Code cell.
				if (bNoActCodeApp)
					nCol = _baseDataBoundGrid.NameToColIndex("NumUses");

				this._baseDataBoundGrid.CurrentCell.SetPositionNoActivate(nRowCount, nCol);
				this._baseDataBoundGrid.CurrentCell.ScrollInView();
				_baseDataBoundGrid.Refresh();
				_baseDataBoundGrid.Focus();
				// BeginEdit opens the editor on the cell that was just positioned without
				// activation.
				_baseDataBoundGrid.CurrentCell.BeginEdit();
			}
			else // We didn't find any incorrect activation codes, now we need to check for missing features
			{
				bool bMissingFeatures = false;
				zenneLin.FeatureRequirement firstMissingFeatureReq = null;

				foreach (zenneLin.AccountingApp app in _config.AccountingApps)
				{
					foreach (zenneLin.FeatureRequirement featReq in app.FeatureRequirements)
					{
						if (featReq.IsMissing)
						{
							bMissingFeatures = true;
							firstMissingFeatureReq = featReq;
							break;
						}
					}
					if (bMissingFeatures)
						break;
				}

				if (bMissingFeatures)
				{
					nRowCount = 1;		// We start with the first row, but the grid always has a header.
					bool bFound = false;
					// The first app whose ScreenName matches the missing requirement gets
					// selected. If none matches, nothing is selected.
					foreach (zenneLin.AccountingApp app in _config.AccountingApps)
					{
						if (app.ScreenName == firstMissingFeatureReq.ScreenName)
						{
							bFound = true;
							break;
						}
						nRowCount++;
					}

					if (bFound)
					{
						this._baseDataBoundGrid.CurrentCell.SetPositionNoActivate(nRowCount, _baseDataBoundGrid.NameToColIndex("NumUses"));
						this._baseDataBoundGrid.CurrentCell.ScrollInView();
						_baseDataBoundGrid.Refresh();
						_baseDataBoundGrid.Focus();
						_baseDataBoundGrid.CurrentCell.BeginEdit();
					}
				}
			}
		}



		/// <summary>
		/// Saved the current register config data as XML
		/// </summary>
		/// <param name="xmlFileName"></param>
		public void Serialize(string xmlFileName)
		{
			_config.Serialize(xmlFileName);
		}
		#endregion 


		#region Public Properties...
		[Category("Data")]
		public zenneLin.Configuration Config
		{
			get { return _config; }
		}


		[Category("Data")]
		public bool ActivateAllEnabledEntries
		{
			set { _bActivateAllEnabledEntries = value; }
			get { return _bActivateAllEnabledEntries; }
		}
		

		[Category("Data")]
		public bool UpgradeMode
		{
			set { _bIsUpgradeMode = value; }
			get { return _bIsUpgradeMode; }
		}
		

		[Category("Layout")]
		public int ApplicationColumnSize
		{
			set
			{
				_ApplicationColumnSize = value;
				// Index 1 is the Application column only while the bound column order in
				// InitializeComponent stays the same.
				this._baseDataBoundGrid.SetColWidth(1, 1, _ApplicationColumnSize);
			}

			get { return _ApplicationColumnSize; }
		}


		[Category("Layout")]
		public int UsesColumnSize
		{
			set
			{
				_UsesColumnSize = value;
				this._baseDataBoundGrid.SetColWidth(2, 2, _UsesColumnSize);
			}

			get { return _UsesColumnSize; }
		}


		[Category("Layout")]
		public int ActivationCodeColumnSize
		{
			set
			{
				_ActivationCodeColumnSize = value;
				this._baseDataBoundGrid.SetColWidth(3, 3, _ActivationCodeColumnSize);
			}

			get { return _ActivationCodeColumnSize; }
		}


		[Category("Appearance")]
		public System.Windows.Forms.BorderStyle BorderStyle
		{
			get { return this._baseDataBoundGrid.BorderStyle; }
			set { this._baseDataBoundGrid.BorderStyle = value; }
		}
		#endregion



		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}


		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(ActivationGridControl));
			this._baseDataBoundGrid = new Syncfusion.Windows.Forms.Grid.GridDataBoundGrid();
			this.gridBoundColumn1 = new Syncfusion.Windows.Forms.Grid.GridBoundColumn();
			this.gridBoundColumn2 = new Syncfusion.Windows.Forms.Grid.GridBoundColumn();
			this.gridBoundColumn3 = new Syncfusion.Windows.Forms.Grid.GridBoundColumn();
			this.imageListGrid1 = new ImageList(this.components);
			((System.ComponentModel.ISupportInitialize)(this._baseDataBoundGrid)).BeginInit();
			this.SuspendLayout();
			// 
			// _baseDataBoundGrid
			// 
			this._baseDataBoundGrid.AllowDragSelectedCols = true;
			this._baseDataBoundGrid.AllowDrop = true;
			this._baseDataBoundGrid.AllowSelection = Syncfusion.Windows.Forms.Grid.GridSelectionFlags.Cell;
			this._baseDataBoundGrid.ControllerOptions = Syncfusion.Windows.Forms.Grid.GridControllerOptions.ClickCells;
			this._baseDataBoundGrid.Dock = System.Windows.Forms.DockStyle.Fill;
			this._baseDataBoundGrid.EnableAddNew = false;
			this._baseDataBoundGrid.EnableIntelliMouse = true;
			this._baseDataBoundGrid.EnableRemove = false;
			this._baseDataBoundGrid.GridBoundColumns.AddRange(new Syncfusion.Windows.Forms.Grid.GridBoundColumn[] {
                                    this.gridBoundColumn1,
                                    this.gridBoundColumn2,
                                    this.gridBoundColumn3});
			this._baseDataBoundGrid.Location = new System.Drawing.Point(0, 0);
			this._baseDataBoundGrid.Name = "_baseDataBoundGrid";
			this._baseDataBoundGrid.ShowCurrentCellBorderBehavior = Syncfusion.Windows.Forms.Grid.GridShowCurrentCellBorder.GrayWhenLostFocus;
			this._baseDataBoundGrid.Size = new System.Drawing.Size(368, 224);
			this._baseDataBoundGrid.SortBehavior = Syncfusion.Windows.Forms.Grid.GridSortBehavior.None;
			this._baseDataBoundGrid.TabIndex = 1;
			this._baseDataBoundGrid.TabStop = false;
			this._baseDataBoundGrid.Text = "gridDataBoundGrid1";
			this._baseDataBoundGrid.WrapCellNextControlInForm += new Syncfusion.Windows.Forms.Grid.GridWrapCellNextControlInFormEventHandler(this.OnWrapCellNextControlInForm);
			this._baseDataBoundGrid.DragEnter += new System.Windows.Forms.DragEventHandler(this.OnDragEnter);
			this._baseDataBoundGrid.CurrentCellEditingComplete += new System.EventHandler(this.OnCurrentCellEditingComplete);
			this._baseDataBoundGrid.MouseMove += new System.Windows.Forms.MouseEventHandler(this.OnMouseMove);
			this._baseDataBoundGrid.PrepareViewStyleInfo += new Syncfusion.Windows.Forms.Grid.GridPrepareViewStyleInfoEventHandler(this.OnPrepareViewStyleInfo);
			this._baseDataBoundGrid.DragDrop += new System.Windows.Forms.DragEventHandler(this.OnDragDrop);
			this._baseDataBoundGrid.KeyDown += new System.Windows.Forms.KeyEventHandler(this._baseDataBoundGrid_KeyDown);
			// 
			// gridBoundColumn1
			// 
			this.gridBoundColumn1.HeaderText = "Application";
			this.gridBoundColumn1.MappingName = "FullAppName";
			this.gridBoundColumn1.ReadOnly = true;
			this.gridBoundColumn1.StyleInfo.CellType = "Static";
			this.gridBoundColumn1.StyleInfo.Clickable = false;
			this.gridBoundColumn1.StyleInfo.Enabled = false;
			// 
			// gridBoundColumn2
			// 
			this.gridBoundColumn2.HeaderText = "Uses";
			this.gridBoundColumn2.MappingName = "NumUses";
			// 
			// gridBoundColumn3
			// 
			this.gridBoundColumn3.HeaderText = "Activation Code";
			this.gridBoundColumn3.MappingName = "ActivationCode";
			// 
			// imageListGrid1
			// 
			this.imageListGrid1.ImageSize = new System.Drawing.Size(16, 16);
			this.imageListGrid1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListGrid1.ImageStream")));
			this.imageListGrid1.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// ActivationGrid
			// 
			this.Controls.Add(this._baseDataBoundGrid);
			this.Name = "ActivationGridControl";
			this.Size = new System.Drawing.Size(368, 224);
			this.Layout += new System.Windows.Forms.LayoutEventHandler(this.ActivationGrid_OnLayout);
			((System.ComponentModel.ISupportInitialize)(this._baseDataBoundGrid)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion


		////////////////////////////////////////////////////////////////////
		//
		//                    EVENT HANDLER
		// 
		/////////////////////////////////////////////////////////////////////
		private void ActivationGrid_OnLayout(object sender, LayoutEventArgs e)
		{
			this._baseDataBoundGrid.AllowSelection = GridSelectionFlags.Cell;

			this._baseDataBoundGrid.SetRowHeight(0, 0, 25);
			this._baseDataBoundGrid.SetColWidth(1, 1, _ApplicationColumnSize);
			this._baseDataBoundGrid.SetColWidth(2, 2, _UsesColumnSize);
			this._baseDataBoundGrid.SetColWidth(3, 3, _ActivationCodeColumnSize);
			// Column 0 is hidden. The bound columns keep indexes 1 to 3, which SetColWidth here
			// and the size setters use.
			this._baseDataBoundGrid.SetColHidden(0, 0, true);
			this._baseDataBoundGrid.Model.Options.WrapCell = true;
			this._baseDataBoundGrid.Model.Options.WrapCellBehavior = GridWrapCellBehavior.WrapGridCellNextControlInForm;

			// Set our data source to the collection of accounting apps
			if (_config != null)
			{
				// The data source is bound on each layout pass, so a config set by Initialize
				// shows up after the next layout.
				this._baseDataBoundGrid.DataSource = _config.AccountingApps;

				// Row 1 is the first app. Only Visible == 1 shows a row; any other value hides it.
				int nRow = 1;
				foreach (zenneLin.AccountingApp app in _config.AccountingApps)
				{
					if (app.Visible == 1)
						this._baseDataBoundGrid.Model.Rows.Hidden[nRow] = false;
					else
						this._baseDataBoundGrid.Model.Rows.Hidden[nRow] = true;
					nRow++;
				}
			}
		}


		private void OnPrepareViewStyleInfo(object sender, GridPrepareViewStyleInfoEventArgs e)
		{
			// We are not interested in the header cell
			if (e.RowIndex == 0)
				return;

			if (_config == null || _config.AccountingApps == null || _config.AccountingApps.Count < 1)
				return;

			// Hidden rows keep their index, so grid row n always maps to app n-1 in
			// AccountingApps.
			zenneLin.AccountingApp app = (zenneLin.AccountingApp)_config.AccountingApps[e.RowIndex - 1];

			// Update Uses column
			if (e.ColIndex == this._baseDataBoundGrid.NameToColIndex("NumUses"))
			{
				// If the app is always enanbled or client number doesn't allow for changes, make these cells readonly
				if (app.EnableUses == 0)
				{
					e.Style.CellType = "Static";
					e.Style.ReadOnly = true;
					e.Style.BackColor = Color.LightGray;
				}

				// Show an empty cell instead of zero uses
				if (app.NumUses == "0")
					e.Style.CellValue = string.Empty;
			}

			// Update ActCode cells
			if (e.ColIndex == this._baseDataBoundGrid.NameToColIndex("ActivationCode"))
			{
				// If the app is always enanbled or client number doesn't allow for changes, make these cells readonly
				if (app.EnableActivationCode == 0)
				{
					e.Style.CellType = "Static";
					e.Style.ReadOnly = true;
					e.Style.BackColor = Color.LightGray;
				}
			}

			// Update our validation warning graph
			if (e.ColIndex == this._baseDataBoundGrid.NameToColIndex("ActivationCode") || e.ColIndex == this._baseDataBoundGrid.NameToColIndex("NumUses"))
			{
				if (!app.IsValidActivationInfo)
				{
					// Invalid apps show the first image and red text in both editable columns.
					// Valid apps clear the image list and go back to black.
					e.Style.ImageList = imageListGrid1;
					e.Style.ImageIndex = 0;
					e.Style.TextColor = Color.Red;
				}
				else
				{
					e.Style.ImageList = null;
					e.Style.ImageIndex = 0;
					e.Style.TextColor = Color.Black;
				}
			}
		}


		private void OnCurrentCellEditingComplete(object sender, EventArgs e)
		{
			// If we don't have data, get out
			if (_config == null || _config.AccountingApps == null || _config.AccountingApps.Count < 1)
				return;

			// Get our BO from the underlying BO array
			zenneLin.AccountingApp app = (zenneLin.AccountingApp)_config.AccountingApps[this._baseDataBoundGrid.CurrentCell.RowIndex - 1];

			System.Diagnostics.Trace.WriteLine("OnCurrentCellEditingComplete:  ValidateActivationInfo");
			// Ask the BO to validate itself
			if (app.ValidateActivationInfo(_config.RegistrationName, ActivateAllEnabledEntries))
				_tip.HideTip();
		}


		private void OnMouseMove(object sender, MouseEventArgs e)
		{
			// Wrap the whole thing in a expection.  Should NEVER fail!
			try
			{
				// Get current mouse position
				Point p = new Point(e.X, e.Y); 
				Point hookedPoint = this._baseDataBoundGrid.PointToScreen(p);
				Form.ActiveForm?.PointToClient(hookedPoint);

				// Determine cell index based on the position of the mouse
				int nRow, nCol;
				this._baseDataBoundGrid.PointToRowCol(p, out nRow, out nCol);
				System.Diagnostics.Trace.WriteLine(String.Format("nRow: {0}\nnCol: {1}", nRow, nCol));
				// Grid row n maps to list index n-1, because row 0 is the header. On the header
				// row or past the last row this throws. The empty catch below swallows any such
				// exception, so a mouse move never raises.
				zenneLin.AccountingApp app = (zenneLin.AccountingApp)_config.AccountingApps[nRow-1];
				System.Diagnostics.Trace.WriteLine(String.Format("FullAppName: {0}\n\n", app.FullAppName));

				// Display the tool tip if the cell is invalid and is either the act code or the uses cell
				if (!app.IsValidActivationInfo)
				{
					if (nCol == _baseDataBoundGrid.NameToColIndex("ActivationCode") || nCol == _baseDataBoundGrid.NameToColIndex("NumUses"))
					{
						// Without this flag the tip would be rebuilt and shown again on every
						// mouse move over the same cell.
						if (!_IsTipVisible)
						{
							_tip.Text = app.ToolTipText;
							// Moving over a row other than the current cell's ends any edit in
							// progress.
							if (this._baseDataBoundGrid.CurrentCell.RowIndex != nRow)
								this._baseDataBoundGrid.CurrentCell.EndEdit();
							GridRangeInfo range = GridRangeInfo.Cell(nRow, nCol);
							_cellRect = this._baseDataBoundGrid.ViewLayout.RangeInfoToRectangle(range, true);
							SizeF size;

							using (Graphics gfx = this.CreateGraphics())
							{
								// MAXWIDTH caps the measured width at 400 px, so longer text is
								// measured as wrapped.
								size = gfx.MeasureString(app.ToolTipText, _tip.TipForm.TextContainer.Font, MAXWIDTH, System.Drawing.StringFormat.GenericDefault);
							}

							// Determine how much space we have to the right of the mouse in the grid
							int nSpaceToRight = (int)Math.Abs(this._baseDataBoundGrid.Right - p.X);
							// Determine how much we have to move the whole form to the left to accomodate the tip
							int difference = Convert.ToInt32(Math.Abs(size.Width - nSpaceToRight));
							// We need to move our tooltip to the left, so it fits in the grid

							if (size.Width > nSpaceToRight)
							{
								// We need to move it to the left to make it fit
								Point locGridOnScreen = this._baseDataBoundGrid.PointToScreen(this._baseDataBoundGrid.Location);
								hookedPoint.X -= difference;

								// Make sure we didn't move it too far
								if (hookedPoint.X < locGridOnScreen.X)
								{
									// Keep the tip a small buffer inside the left edge of the grid
									hookedPoint.X = (locGridOnScreen.X + LEFTBUFFER);
								}
							}

							// Convert cell bounds to screen coordinates
							Rectangle cellRectInScreen = this._baseDataBoundGrid.RectangleToScreen(_cellRect);
							// The tip is placed one cell height plus 3 px above the top of the
							// hovered cell.
							_tip.ShowTip(hookedPoint.X, (cellRectInScreen.Top - cellRectInScreen.Height - HEIGHTBUFFER));
							_IsTipVisible = true;
						}
					}
				}
			}
			catch{}

			// This runs outside the try, so the tip still hides when the lookup above throws.
			// _cellRect is in grid client coordinates, like e.X and e.Y, because the handler is
			// attached to the grid.
			if (!_cellRect.Contains(new Point(e.X, e.Y)) && this._IsTipVisible)
			{
				_tip.HideTip();
				_IsTipVisible = false;
				_cellRect = new Rectangle();
			}
		}


		private void OnDragDrop(object sender, DragEventArgs e)
		{
			if (e.Data.GetDataPresent(DataFormats.FileDrop))
			{
				// Get filename of file dropped on editbox.
				try
				{
					Object obj = e.Data.GetData(DataFormats.FileDrop);
					// Only the first dropped file is used.
					string strFile = (string)((Array)obj).GetValue(0);

					this.LoadActivationFile(strFile);
					this.QuickValidateActivationInfo();
				}
				catch
				{
					MessageBox.Show(this, "Could not extract activation information from the file.", this.Parent.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
		}


		/// <summary>
		/// Unless the effect is set to Copy, DragDrop is never raised; other data formats leave the
		/// effect at None.
		/// </summary>
		private void OnDragEnter(object sender, DragEventArgs e)
		{
			// Check to see if this is data of the correct format
			if (e.Data.GetDataPresent(DataFormats.FileDrop))
			{
				// Checked OK so give user copy feedback.
				e.Effect = DragDropEffects.Copy;
			}
		}


		private void OnWrapCellNextControlInForm(object sender, GridWrapCellNextControlInFormEventArgs e)
		{
			// If we wrapped, just spin to the top cell of the grid no matter which way we wrapped.
			e.MoveTopLeft = false;			// Let us set the position like we want it.

			// Call our validation routine
			this.OnCurrentCellEditingComplete(null, null);

			// Check if we need to pass the wrap event on to the parent since we are handling the event
			if (WrapCellNextControlInForm != null)
			{
				WrapCellNextControlInFormArgs args = new WrapCellNextControlInFormArgs();
				args.ParentEventArgs = e;

				// Being on the last row means the wrap went past the end. Any other row counts as
				// wrapping backwards.
				if (this._baseDataBoundGrid.CurrentCell.RowIndex == this._baseDataBoundGrid.Model.RowCount)
					args.IsMovingForward = true;
				else
					args.IsMovingForward = false;

				WrapCellNextControlInForm(this, args);
			}

			// Refresh data in grid
			RefreshGridFromData();
		}


		/// <summary>
		/// Apps are matched by ScreenName, and only NumUses and ActivationCode are copied. Apps in
		/// the file that are not in the current config are ignored. Requires _config to be set.
		/// </summary>
		private void LoadActivationFile(string filePath)
		{
			// Get config from xml file
			zenneLin.Configuration config = zenneLin.Configuration.DeSerialize(filePath);

			// Create a hash table of activation codes
			Hashtable htActCodes = new Hashtable();
			foreach (zenneLin.AccountingApp app in _config.AccountingApps)
			{
				// Hashtable.Add throws ArgumentException on a duplicate key, so ScreenName must be
				// unique within the current config.
				htActCodes.Add(app.ScreenName, app);
			}

			// Find our apps in saved config and set the activation codes in our config
			foreach (zenneLin.AccountingApp app in config.AccountingApps)
			{
				if (htActCodes.Contains(app.ScreenName))
				{
					zenneLin.AccountingApp dropZoneApp = (zenneLin.AccountingApp) htActCodes[app.ScreenName];
					dropZoneApp.NumUses = app.NumUses;
					dropZoneApp.ActivationCode = app.ActivationCode;
				}
			}

			// validate the data and update the data bindings
			QuickValidateActivationInfo();
		}

		private void _baseDataBoundGrid_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			// Ctrl+Shift+F10 opens an XML file; LoadActivationFile validates after loading.
			if (e.Control && e.Shift && e.KeyCode == System.Windows.Forms.Keys.F10)
			{
				// Create Dialog
				using (OpenFileDialog opDlg = new OpenFileDialog())
				{
					opDlg.Filter = "*.xml|*.xml";

					// Handle
					if (opDlg.ShowDialog() == DialogResult.OK)
					{
						// As with a dropped file, a file that cannot be read is reported, not thrown.
						try
						{
							LoadActivationFile(opDlg.FileName);
						}
						catch
						{
							MessageBox.Show(this, "Could not extract activation information from the file.", this.Parent.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
						}
					}
				}
			}
		}
	}
}
