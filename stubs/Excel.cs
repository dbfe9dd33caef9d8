// Stands in for Excel's and Office's interop and IDTExtensibility2: only the members called, with real state.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Extensibility
{
	public enum ext_ConnectMode { ext_cm_Startup = 1 }
	public enum ext_DisconnectMode { ext_dm_HostShutdown }

	public interface IDTExtensibility2
	{
		void OnConnection(object Application, ext_ConnectMode ConnectMode, object AddInInst, ref Array custom);
		void OnDisconnection(ext_DisconnectMode RemoveMode, ref Array custom);
		void OnAddInsUpdate(ref Array custom);
		void OnStartupComplete(ref Array custom);
		void OnBeginShutdown(ref Array custom);
	}
}

namespace Office
{
	public enum MsoTriState { msoTrue = -1, msoFalse = 0 }
	public delegate void _CommandBarButtonEvents_ClickEventHandler(CommandBarButton Ctrl, ref bool CancelDefault);

	public class CommandBars : List<CommandBar>
	{
		public CommandBar Add(object Name, object Position, object MenuBar, object Temporary) { Add(new CommandBar { Name = (string)Name }); return this[Count - 1]; }
	}

	public class CommandBar { public string Name; public bool Visible; public CommandBarControls Controls = new CommandBarControls(); }

	public class CommandBarControls : List<CommandBarButton>
	{
		public CommandBarButton Add(object Type, object Id, object Parameter, object Before, object Temporary) { Add(new CommandBarButton()); return this[Count - 1]; }
	}

	public class CommandBarButton
	{
		public string Caption;
		public _CommandBarButtonEvents_ClickEventHandler Click;

		public void Execute() { bool cancel = false; Click(this, ref cancel); }
	}
}

namespace Excel
{
	public enum XlChartType { xlArea = 1, xlLine = 4, xlPie = 5, xlColumnClustered = 51, xlBarClustered = 57, xlXYScatter = -4169 }
	public enum XlRowCol { xlRows = 1, xlColumns = 2 }
	public delegate void AppEvents_SheetSelectionChangeEventHandler(object Sh, Range Target);
	public delegate void ChartEvents_MouseDownEventHandler(int Button, int Shift, int x, int y);

	public class Application
	{
		public object ActiveSheet, Selection;
		public Office.CommandBars CommandBars = new Office.CommandBars();
		public AppEvents_SheetSelectionChangeEventHandler SheetSelectionChange;
	}

	public class Worksheet
	{
		internal Application Application;
		internal Dictionary<string, object> Values = new Dictionary<string, object>();
		public string Name;
		public ChartObjects Shapes = new ChartObjects(); // the sheet's only shapes are its charts

		public Worksheet(Application application, string name) { Application = application; Name = name; }
		public void Activate() { Application.ActiveSheet = this; }
		public Range Cells { get { return new Range(this, 1, 1, 65536, 256); } }
		public object ChartObjects(object Index) { return Shapes; }

		public Range get_Range(object Cell1)
		{
			string[] ends = ((string)Cell1).Split(':');
			int[] a = Cell(ends[0]), b = Cell(ends[ends.Length - 1]);
			return new Range(this, a[0], a[1], b[0] - a[0] + 1, b[1] - a[1] + 1);
		}

		static int[] Cell(string address) { return new int[] { int.Parse(address.Substring(1)), address[0] - 'A' + 1 }; } // columns A to Z
	}

	public class Range
	{
		internal Worksheet Sheet;
		int row, column, rows, columns;

		internal Range(Worksheet sheet, int row, int column, int rows, int columns)
		{
			Sheet = sheet; this.row = row; this.column = column; this.rows = rows; this.columns = columns;
		}

		public int Count { get { return rows * columns; } }
		public Range Rows { get { return new Range(Sheet, row, column, rows, 1); } }
		public Range Columns { get { return new Range(Sheet, row, column, 1, columns); } }
		public object this[object RowIndex, object ColumnIndex] { get { return new Range(Sheet, row + (int)RowIndex - 1, column + (int)ColumnIndex - 1, 1, 1); } }
		/// <summary>
		/// A range of several cells reads and writes one value kept under its whole address here,
		/// while Excel gives a two-dimensional array for such a range and fills every cell on a
		/// write.
		/// </summary>
		public object Value2 { get { object v; Sheet.Values.TryGetValue(Address, out v); return v; } set { Sheet.Values[Address] = value; } }
		/// <summary>
		/// Every column is 48 points wide and every row 15 points high here, where Excel reports
		/// the positions of the actual columns and rows.
		/// </summary>
		public object Left { get { return (column - 1) * 48.0; } }
		public object Top { get { return (row - 1) * 15.0; } }
		public object Width { get { return columns * 48.0; } }
		public object Height { get { return rows * 15.0; } }
		/// <summary>
		/// With no handler attached this stub throws, whereas Excel raises the event to no one.
		/// </summary>
		public void Select() { Sheet.Application.Selection = this; Sheet.Application.SheetSelectionChange(Sheet, this); }
		/// <summary>
		/// The address is relative here, such as "B2:B4", while Excel's Address gives absolute
		/// references such as "$B$2:$B$4" by default.
		/// </summary>
		public string Address { get { return (char)('@' + column) + row.ToString() + (Count == 1 ? "" : ":" + (char)('@' + column + columns - 1) + (row + rows - 1)); } }
	}

	public class ChartObjects : List<ChartObject>
	{
		int made;

		public ChartObject Add(double Left, double Top, double Width, double Height)
		{
			Add(new ChartObject { Charts = this, Name = "Chart " + ++made, Left = Left, Top = Top, Width = Width, Height = Height });
			return this[Count - 1];
		}

		public Shape Item(object Index) { return new Shape { Chart = Find(delegate(ChartObject c) { return c.Name == (string)Index; }) }; }
	}

	public class ChartObject
	{
		internal ChartObjects Charts;
		Chart chart = new Chart();
		public string Name;
		public double Left, Top, Width, Height;
		public bool Visible = true;

		public Chart Chart { get { if (Charts.Contains(this)) return chart; throw new COMException("Deleted"); } }

		public void Delete() { Charts.Remove(this); }
	}

	public class Shape
	{
		internal ChartObject Chart;
		public Office.MsoTriState Visible { set { Chart.Visible = value != Office.MsoTriState.msoFalse; } }
	}

	public class Chart
	{
		public XlChartType ChartType = XlChartType.xlColumnClustered;
		public ChartArea ChartArea = new ChartArea();
		public PlotArea PlotArea = new PlotArea();
		public Legend Legend = new Legend();
		public Range Source;
		public object PlotBy;
		public ChartEvents_MouseDownEventHandler MouseDown;

		public void SetSourceData(Range Source, object PlotBy) { this.Source = Source; this.PlotBy = PlotBy; }
	}

	public class Legend { public Interior Interior = new Interior(); }
	public class PlotArea : Legend { }
	public class ChartArea : Legend { public Font Font = new Font(); }
	public class Interior { public object Color; }
	public class Font { public object Size; }
}
