// Stand-in for Syncfusion Essential Grid for Windows Forms (namespace Syncfusion.Windows.Forms.Grid),
// which no package registry serves: only the members that tsActivationGrid's ActivationGridControl and
// WrapCellNextControlInFormArgs use, doing their work on WinForms' DataGridView. Coordinates are the
// grid's: row 0 is the header and row n shows list item n-1; column 0 is the row header and the bound
// columns are 1, 2, ... Each painted cell is styled through PrepareViewStyleInfo; Tab past the last
// (or Shift+Tab before the first) enabled cell raises WrapCellNextControlInForm.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Syncfusion.Windows.Forms.Grid
{
	public enum GridSelectionFlags { None, Cell }
	public enum GridControllerOptions { None, ClickCells }
	public enum GridShowCurrentCellBorder { AlwaysVisible, GrayWhenLostFocus }
	public enum GridSortBehavior { None }
	public enum GridWrapCellBehavior { None, WrapGridCellNextControlInForm }

	/// <summary>Look of one cell: its column's defaults, then what PrepareViewStyleInfo sets.</summary>
	public class GridStyleInfo
	{
		/// <summary>
		/// Only "Static" has an effect in this stub, where it blocks editing, and every cell is
		/// drawn as text. Syncfusion draws and edits each cell type, such as a check box or combo
		/// box, with its own renderer.
		/// </summary>
		public string CellType { get; set; } = "TextBox";
		/// <summary>
		/// Clickable is never read in this stub, so a cell set to false still takes clicks, unlike
		/// in Syncfusion.
		/// </summary>
		public bool Clickable { get; set; } = true;
		public bool Enabled { get; set; } = true;
		public bool ReadOnly { get; set; }
		public Color BackColor { get; set; }
		public Color TextColor { get; set; }
		public object CellValue { get; set; }
		public ImageList ImageList { get; set; }
		public int ImageIndex { get; set; } = -1;

		internal GridStyleInfo Clone() { return (GridStyleInfo)MemberwiseClone(); }
	}

	/// <summary>A column bound to the list items' property MappingName.</summary>
	public class GridBoundColumn
	{
		internal readonly DataGridViewTextBoxColumn Column = new DataGridViewTextBoxColumn();

		public GridBoundColumn()
		{
			Column.SortMode = DataGridViewColumnSortMode.NotSortable;
			Column.Tag = this;
		}

		public GridStyleInfo StyleInfo { get; } = new GridStyleInfo();
		public string HeaderText { get { return Column.HeaderText; } set { Column.HeaderText = value; } }
		public string MappingName { get { return Column.DataPropertyName; } set { Column.DataPropertyName = Column.Name = value; } }
		public bool ReadOnly { get { return Column.ReadOnly; } set { Column.ReadOnly = value; } }
	}

	public class GridBoundColumnsCollection
	{
		readonly DataGridView grid;
		internal GridBoundColumnsCollection(DataGridView grid) { this.grid = grid; }

		public void AddRange(GridBoundColumn[] columns)
		{
			foreach (GridBoundColumn column in columns)
				grid.Columns.Add(column.Column);
		}
	}

	public class GridPrepareViewStyleInfoEventArgs : EventArgs
	{
		public GridPrepareViewStyleInfoEventArgs(int rowIndex, int colIndex, GridStyleInfo style)
		{
			RowIndex = rowIndex;
			ColIndex = colIndex;
			Style = style;
		}

		public int RowIndex { get; }
		public int ColIndex { get; }
		public GridStyleInfo Style { get; }
	}

	public delegate void GridPrepareViewStyleInfoEventHandler(object sender, GridPrepareViewStyleInfoEventArgs e);

	public class GridWrapCellNextControlInFormEventArgs : EventArgs
	{
		/// <summary>True (the default): the current cell goes to the top left cell after the wrap.</summary>
		public bool MoveTopLeft { get; set; } = true;
	}

	public delegate void GridWrapCellNextControlInFormEventHandler(object sender, GridWrapCellNextControlInFormEventArgs e);

	public class GridRangeInfo
	{
		public int Top { get; private set; }
		public int Left { get; private set; }

		public static GridRangeInfo Cell(int rowIndex, int colIndex)
		{
			return new GridRangeInfo { Top = rowIndex, Left = colIndex };
		}
	}

	public class GridViewLayout
	{
		readonly DataGridView grid;
		internal GridViewLayout(DataGridView grid) { this.grid = grid; }

		/// <summary>The cell's bounds in the grid's client coordinates; cutOff clips them to the shown area.</summary>
		public Rectangle RangeInfoToRectangle(GridRangeInfo range, bool cutOff)
		{
			return grid.GetCellDisplayRectangle(range.Left - 1, range.Top - 1, cutOff);
		}
	}

	public class GridCurrentCell
	{
		readonly DataGridView grid;
		internal GridCurrentCell(DataGridView grid) { this.grid = grid; }

		public int RowIndex { get { return grid.CurrentCellAddress.Y + 1; } }

		public void SetPositionNoActivate(int rowIndex, int colIndex)
		{
			grid.CurrentCell = grid[colIndex - 1, rowIndex - 1];
		}

		public void ScrollInView()
		{
			if (grid.CurrentCell != null && !grid.CurrentCell.Displayed)
				grid.FirstDisplayedCell = grid.CurrentCell;
		}

		public void BeginEdit() { grid.BeginEdit(true); }
		public void EndEdit() { grid.EndEdit(); }
	}

	public class GridModelOptions
	{
		/// <summary>
		/// WrapCell is only stored here. In Syncfusion it lets the current cell move on to the next
		/// row past the last column, which this stub's Tab does anyway when WrapCellBehavior is
		/// set.
		/// </summary>
		public bool WrapCell { get; set; }
		public GridWrapCellBehavior WrapCellBehavior { get; set; }
	}

	/// <summary>Hidden flags by grid row; kept here because the grid makes its rows anew on each list reset.</summary>
	public class GridRowsHidden
	{
		readonly GridDataBoundGrid grid;
		internal readonly HashSet<int> Rows = new HashSet<int>();
		internal GridRowsHidden(GridDataBoundGrid grid) { this.grid = grid; }

		public bool this[int rowIndex]
		{
			get { return Rows.Contains(rowIndex); }
			set
			{
				if (value) Rows.Add(rowIndex); else Rows.Remove(rowIndex);
				grid.ShowRow(rowIndex - 1);
			}
		}
	}

	public class GridModelRows
	{
		internal GridModelRows(GridDataBoundGrid grid) { Hidden = new GridRowsHidden(grid); }
		public GridRowsHidden Hidden { get; }
	}

	public class GridModel
	{
		readonly DataGridView grid;
		internal GridModel(GridDataBoundGrid grid) { this.grid = grid; Rows = new GridModelRows(grid); }

		public GridModelOptions Options { get; } = new GridModelOptions();
		public GridModelRows Rows { get; }
		/// <summary>Index of the last row: the number of list items.</summary>
		public int RowCount { get { return grid.RowCount; } }
	}

	public class GridDataBoundGrid : DataGridView
	{
		public GridDataBoundGrid()
		{
			AutoGenerateColumns = false;
			MultiSelect = false;
			SelectionMode = DataGridViewSelectionMode.CellSelect;
			GridBoundColumns = new GridBoundColumnsCollection(this);
			CurrentCell = new GridCurrentCell(this);
			Model = new GridModel(this);
			ViewLayout = new GridViewLayout(this);
		}

		public event GridPrepareViewStyleInfoEventHandler PrepareViewStyleInfo;
		public event GridWrapCellNextControlInFormEventHandler WrapCellNextControlInForm;
		public event EventHandler CurrentCellEditingComplete;

		public GridBoundColumnsCollection GridBoundColumns { get; }
		public new GridCurrentCell CurrentCell { get; }
		public GridModel Model { get; }
		public GridViewLayout ViewLayout { get; }

		/// <summary>
		/// AllowDragSelectedCols, AllowSelection, ControllerOptions, EnableIntelliMouse and
		/// SortBehavior are only stored in this stub and change nothing. Syncfusion's grid uses
		/// them for column dragging, selection, clicking, middle-button scrolling and sorting.
		/// </summary>
		public bool AllowDragSelectedCols { get; set; }
		public GridSelectionFlags AllowSelection { get; set; }
		public GridControllerOptions ControllerOptions { get; set; }
		public bool EnableIntelliMouse { get; set; }
		public GridShowCurrentCellBorder ShowCurrentCellBorderBehavior { get; set; }
		public GridSortBehavior SortBehavior { get; set; }
		public bool EnableAddNew { get { return AllowUserToAddRows; } set { AllowUserToAddRows = value; } }
		public bool EnableRemove { get { return AllowUserToDeleteRows; } set { AllowUserToDeleteRows = value; } }

		public int NameToColIndex(string name)
		{
			DataGridViewColumn column = Columns[name];
			return column == null ? -1 : column.Index + 1;
		}

		public bool PointToRowCol(Point point, out int rowIndex, out int colIndex)
		{
			HitTestInfo hit = HitTest(point.X, point.Y);
			rowIndex = hit.RowIndex + 1;
			colIndex = hit.ColumnIndex + 1;
			return hit.Type != DataGridViewHitTestType.None;
		}

		public void SetColWidth(int from, int to, int width)
		{
			for (int col = from; col <= to; col++)
				if (col == 0) RowHeadersWidth = width; else Columns[col - 1].Width = width;
		}

		public void SetRowHeight(int from, int to, int height)
		{
			for (int row = from; row <= to; row++)
				if (row == 0) ColumnHeadersHeight = height; else Rows[row - 1].Height = height;
		}

		public void SetColHidden(int from, int to, bool hide)
		{
			for (int col = from; col <= to; col++)
				if (col == 0) RowHeadersVisible = !hide; else Columns[col - 1].Visible = !hide;
		}

		internal void ShowRow(int row)
		{
			if (row < 0 || row >= RowCount)
				return;
			bool hide = Model.Rows.Hidden[row + 1];
			// The row at the list's current position can't be hidden: the position moves to a shown row first.
			CurrencyManager cm = (CurrencyManager)BindingContext[DataSource, DataMember];
			for (int other = 0; hide && cm.Position == row && other < RowCount; other++)
				if (other != row && !Model.Rows.Hidden[other + 1])
					cm.Position = other;
			Rows[row].Visible = !hide;
		}

		/// <summary>The style of one cell (DataGridView indexes), as PrepareViewStyleInfo leaves it.</summary>
		GridStyleInfo StyleAt(int row, int col)
		{
			GridStyleInfo style = ((GridBoundColumn)Columns[col].Tag).StyleInfo.Clone();
			style.ReadOnly |= Columns[col].ReadOnly;
			style.BackColor = DefaultCellStyle.BackColor;
			style.TextColor = DefaultCellStyle.ForeColor;
			style.CellValue = this[col, row].Value;
			if (PrepareViewStyleInfo != null)
				PrepareViewStyleInfo(this, new GridPrepareViewStyleInfoEventArgs(row + 1, col + 1, style));
			return style;
		}

		protected override void OnDataBindingComplete(DataGridViewBindingCompleteEventArgs e)
		{
			base.OnDataBindingComplete(e);
			// The rows are made anew on each list reset (CurrencyManager.Refresh): hide them again after it.
			CurrencyManager cm = (CurrencyManager)BindingContext[DataSource, DataMember];
			cm.ListChanged -= ShowRows;
			cm.ListChanged += ShowRows;
			ShowRows(this, e);
		}

		void ShowRows(object sender, EventArgs e)
		{
			for (int row = 0; row < RowCount; row++)
				ShowRow(row);
		}

		protected override void OnCellPainting(DataGridViewCellPaintingEventArgs e)
		{
			base.OnCellPainting(e);
			if (e.Handled || e.RowIndex < 0 || e.ColumnIndex < 0)
				return;
			GridStyleInfo style = StyleAt(e.RowIndex, e.ColumnIndex);
			Rectangle r = e.CellBounds;
			using (Brush back = new SolidBrush(style.BackColor))
				e.Graphics.FillRectangle(back, r);
			using (Pen line = new Pen(GridColor))
			{
				e.Graphics.DrawLine(line, r.Left, r.Bottom - 1, r.Right - 1, r.Bottom - 1);
				e.Graphics.DrawLine(line, r.Right - 1, r.Top, r.Right - 1, r.Bottom - 1);
			}
			if (CurrentCellAddress == new Point(e.ColumnIndex, e.RowIndex))
			{
				bool gray = ShowCurrentCellBorderBehavior == GridShowCurrentCellBorder.GrayWhenLostFocus && !ContainsFocus;
				using (Pen border = new Pen(gray ? Color.Gray : Color.Black, 2))
					e.Graphics.DrawRectangle(border, r.X + 1, r.Y + 1, r.Width - 3, r.Height - 3);
			}
			Rectangle text = r;
			if (style.ImageList != null && style.ImageIndex >= 0 && style.ImageIndex < style.ImageList.Images.Count)
			{
				Size size = style.ImageList.ImageSize;
				style.ImageList.Draw(e.Graphics, r.X + 2, r.Y + (r.Height - size.Height) / 2, style.ImageIndex);
				text.X += size.Width + 2;
				text.Width -= size.Width + 2;
			}
			TextRenderer.DrawText(e.Graphics, Convert.ToString(style.CellValue), e.CellStyle.Font, text, style.TextColor,
				TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
			e.Handled = true;
		}

		protected override void OnCellBeginEdit(DataGridViewCellCancelEventArgs e)
		{
			GridStyleInfo style = StyleAt(e.RowIndex, e.ColumnIndex);
			e.Cancel = style.ReadOnly || !style.Enabled || style.CellType == "Static";
			base.OnCellBeginEdit(e);
		}

		protected override void OnCellEndEdit(DataGridViewCellEventArgs e)
		{
			base.OnCellEndEdit(e);
			if (CurrentCellEditingComplete != null)
				CurrentCellEditingComplete(this, EventArgs.Empty);
			InvalidateRow(e.RowIndex);
		}

		protected override bool ProcessDialogKey(Keys keyData)
		{
			if ((keyData & (Keys.KeyCode | Keys.Control | Keys.Alt)) == Keys.Tab && TabToCell((keyData & Keys.Shift) == 0))
				return true;
			return base.ProcessDialogKey(keyData);
		}

		protected override bool ProcessDataGridViewKey(KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Tab && !e.Control && !e.Alt && TabToCell(!e.Shift))
				return true;
			return base.ProcessDataGridViewKey(e);
		}

		/// <summary>
		/// Tab moves to the next enabled cell of a shown row (Shift+Tab: the one before); past the
		/// last or before the first it raises WrapCellNextControlInForm.
		/// </summary>
		bool TabToCell(bool forward)
		{
			if (Model.Options.WrapCellBehavior != GridWrapCellBehavior.WrapGridCellNextControlInForm || RowCount == 0)
				return false;
			Point at = CurrentCellAddress;
			DataGridViewCell next = NextCell(at.Y < 0 ? -1 : at.Y * ColumnCount + at.X, forward ? 1 : -1);
			if (next != null)
			{
				base.CurrentCell = next;
				return true;
			}
			EndEdit();
			GridWrapCellNextControlInFormEventArgs args = new GridWrapCellNextControlInFormEventArgs();
			if (WrapCellNextControlInForm != null)
				WrapCellNextControlInForm(this, args);
			if (args.MoveTopLeft && (next = NextCell(-1, 1)) != null)
				base.CurrentCell = next;
			return true;
		}

		DataGridViewCell NextCell(int from, int step)
		{
			for (int i = from + step; i >= 0 && i < RowCount * ColumnCount; i += step)
			{
				int row = i / ColumnCount, col = i % ColumnCount;
				if (Rows[row].Visible && Columns[col].Visible && StyleAt(row, col).Enabled)
					return this[col, row];
			}
			return null;
		}
	}
}
