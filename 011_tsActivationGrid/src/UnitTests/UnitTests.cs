/*
 * Hosts ActivationGridControl on a shown form over four apps and checks how it hides rows, styles
 * refused codes and locked cells, loads an activation file, reports failed validation and wraps
 * the current cell. Some of these checks reach its private members by reflection. Modal message
 * and file dialogs are answered by a timer so the tests do not block. Each test gets a new
 * Configuration, form and control, and TearDown disposes the form.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using NUnit.Framework;
using Syncfusion.Windows.Forms.Grid;
using zenneLin;

namespace tsActivationGrid.UnitTests
{
	[TestFixture]
	public class UnitTests
	{
		Form _form;
		ActivationGridControl _ctl;
		Configuration _config;

		// Grid rows 1..4: OF hidden, GL open, JC locked (grey), PR open.
		[SetUp]
		public void SetUp()
		{
			_config = new Configuration();
			_config.AccountingApps.AddRange(new[] { NewApp("OF", 0, 0), NewApp("GL", 1, 1), NewApp("JC", 1, 0), NewApp("PR", 1, 1) });
			_form = new Form();
			_ctl = new ActivationGridControl();
			_form.Controls.Add(_ctl);
			// The form is shown so that the control is created and laid out as it would be in use.
			_form.Show();
		}

		[TearDown]
		public void TearDown() { _form.Dispose(); }

		/// <summary>
		/// One flag sets both EnableUses and EnableActivationCode, and all three names are given
		/// the same value.
		/// </summary>
		static AccountingApp NewApp(string name, int visible, int enable)
		{
			AccountingApp app = new AccountingApp();
			app.ScreenName = app.AbbrAppName = app.FullAppName = name;
			app.Visible = visible;
			app.EnableUses = app.EnableActivationCode = enable;
			return app;
		}

		/// <summary>
		/// App i sits on grid row i + 1, so App(1), GL, is on row 2.
		/// </summary>
		AccountingApp App(int i) { return (AccountingApp)_config.AccountingApps[i]; }

		GridDataBoundGrid Grid
		{
			// Reads the private _baseDataBoundGrid field. Renaming that field breaks these tests
			// at run time, not at build time.
			get { return (GridDataBoundGrid)typeof(ActivationGridControl).GetField("_baseDataBoundGrid", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(_ctl); }
		}

		void Call(string method, params object[] args)
		{
			// Runs a non-public instance method by name, so handlers can be fired with a null
			// sender and event arguments built by the test.
			typeof(ActivationGridControl).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(_ctl, args);
		}

		GridStyleInfo Style(int row, int col)
		{
			GridPrepareViewStyleInfoEventArgs e = new GridPrepareViewStyleInfoEventArgs(row, col, new GridStyleInfo());
			// The handler fills a blank style, so what comes back is only what it sets for that
			// cell.
			Call("OnPrepareViewStyleInfo", null, e);
			return e.Style;
		}

		void Show()
		{
			_ctl.Initialize(_config);
			_ctl.PerformLayout();
			// DoEvents lets queued layout and paint messages run before the test reads the grid.
			Application.DoEvents();
		}

		/// <summary>
		/// A modal dialog runs its own loop: a timer in it hands each other open form to answer.
		/// </summary>
		Timer AnswerModalForms(Action<Form> answer)
		{
			Timer timer = new Timer();
			timer.Interval = 200;
			timer.Tick += delegate
			{
				// On each 200 ms tick, answers the first open form other than the test's own.
				// Disposing the returned timer through using stops it.
				foreach (Form f in Application.OpenForms)
					if (f != _form) { answer(f); break; }
			};
			timer.Start();
			return timer;
		}

		[Test]
		public void EnteredCodeIsRefusedAndShownRedWithMarkerAndTip()
		{
			App(1).ActivationCode = "12345";
			Show();

			Assert.That(App(1).IsValidActivationInfo, Is.False);
			Assert.That(App(1).ToolTipText, Is.EqualTo(Configuration.TOOLTIP_INVALID_ACT_CODE));
			// Column 3 is the code cell: row 2 column 3 is GL's refused code, row 3 column 2 is
			// JC's locked cell, and row 4 column 3 is PR's open code cell.
			GridStyleInfo code = Style(2, 3), locked = Style(3, 2), open = Style(4, 3);
			Assert.That(code.TextColor, Is.EqualTo(Color.Red));
			// There is one image, the marker shown beside the refused code.
			Assert.That(code.ImageList.Images.Count, Is.EqualTo(1));
			Assert.That(locked.ReadOnly && locked.BackColor == Color.LightGray, Is.True);
			Assert.That(open.ReadOnly || open.ImageList != null, Is.False);
		}

		[Test]
		public void OnlyVisibleAppsShowRowsAndRowNIsAppNMinusOne()
		{
			Show();

			// OF, with Visible 0, is hidden on row 1, while GL on row 2 is not.
			Assert.That(Grid.Model.Rows.Hidden[1], Is.True);
			Assert.That(Grid.Model.Rows.Hidden[2], Is.False);
			Assert.That(Grid[0, 1].Value, Is.EqualTo("GL"));
		}

		[Test]
		public void LoadActivationFileCopiesUsesAndCodesByScreenName()
		{
			Show();
			Configuration saved = new Configuration();
			// XX matches no app in the grid and must not be added. PR is matched by screen name
			// and takes 3 uses and code 77777, which validation then refuses.
			saved.AccountingApps.AddRange(new[] { NewApp("PR", 1, 1), NewApp("XX", 1, 1) });
			((AccountingApp)saved.AccountingApps[0]).NumUses = "3";
			((AccountingApp)saved.AccountingApps[0]).ActivationCode = "77777";
			string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
			saved.Serialize(file);

			Call("LoadActivationFile", file);
			File.Delete(file);

			Assert.That(App(3).NumUses + "/" + App(3).ActivationCode, Is.EqualTo("3/77777"));
			Assert.That(App(3).IsValidActivationInfo, Is.False);
			Assert.That(_config.AccountingApps.Count, Is.EqualTo(4));
		}

		[Test]
		public void FailedValidationShowsMessageAndMovesToFirstWrongEntry()
		{
			App(3).ActivationCode = "12345";
			Show();
			int shown = 0;
			bool valid;
			// Exactly one message box is expected, and the timer closes it.
			using (AnswerModalForms(f => { shown++; f.Close(); }))
				valid = _ctl.ValidateActivationInfo(null);

			Assert.That(valid, Is.False);
			Assert.That(shown, Is.EqualTo(1));
			// The current cell moves to row 4, PR's row, and to the code column.
			// CurrentCellAddress.X is one less than the grid's column index for that column.
			Assert.That(Grid.CurrentCell.RowIndex, Is.EqualTo(4));
			Assert.That(Grid.CurrentCellAddress.X + 1, Is.EqualTo(Grid.NameToColIndex("ActivationCode")));
		}

		[Test]
		public void ValidationBeforeInitializeShowsTheMessageOnly()
		{
			int shown = 0;
			// Even before Initialize, validation shows its message and returns false.
			using (AnswerModalForms(f => { shown++; f.Close(); }))
				Assert.That(_ctl.ValidateActivationInfo(null), Is.False);
			Assert.That(shown, Is.EqualTo(1));
		}

		[Test]
		public void UnreadableFileChosenWithCtrlShiftF10IsReported()
		{
			Show();
			string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
			File.WriteAllText(file, "not xml");
			int shown = 0;
			// The open dialog gets the file name typed and Open pressed; the message box is closed.
			using (AnswerModalForms(f =>
			{
				// Any form not titled Open is the error message, so it is counted and closed. In
				// the Open dialog, the path is typed into the focused control and the Open button
				// is pressed.
				if (f.Text != "Open") { shown++; f.Close(); return; }
				f.ActiveControl.Text = file;
				foreach (Control c in f.Controls)
					if (c is Button && c.Text == "Open") ((Button)c).PerformClick();
			}))
				Call("_baseDataBoundGrid_KeyDown", null, new KeyEventArgs(Keys.Control | Keys.Shift | Keys.F10));
			File.Delete(file);

			// One message reports the unreadable "not xml" file.
			Assert.That(shown, Is.EqualTo(1));
		}

		[Test]
		public void WrapFromLastRowMovesForwardElseBackward()
		{
			Show();
			bool forward = false;
			_ctl.WrapCellNextControlInForm += (s, e) => forward = e.IsMovingForward;
			GridWrapCellNextControlInFormEventArgs args = new GridWrapCellNextControlInFormEventArgs();

			// Row 4 is the last app row. Wrapping from it moves forward and does not jump to the
			// top left.
			Grid.CurrentCell.SetPositionNoActivate(4, 3);
			Call("OnWrapCellNextControlInForm", null, args);
			Assert.That(forward && !args.MoveTopLeft, Is.True);

			// Using the same args object, wrapping from row 2 moves backward.
			Grid.CurrentCell.SetPositionNoActivate(2, 2);
			Call("OnWrapCellNextControlInForm", null, args);
			Assert.That(forward, Is.False);
		}
	}
}
