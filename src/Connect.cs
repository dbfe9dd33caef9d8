/*
 * Runs as an Excel COM add-in that keeps one chart of the current selection floating on the active
 * sheet. OnConnection builds a toolbar with an options button and an on/off toggle, and subscribes
 * to selection changes. Each selection change asks the frmOptions form whether the range can be
 * graphed. If it can, the range is plotted into a reused chart that is placed and sized by the
 * form; if not, the chart is hidden. The chart is recreated whenever the sheet changes or it has
 * gone missing, and it can also be hidden by a click or a timer thread. OptionsState saves and
 * loads the form's settings as a text file with one value per line.
 */
namespace ExcelAutoGraph
{
	using Excel; 
	using Extensibility;
	using System;
	using System.Windows.Forms;
	using System.Collections.Generic;
	using System.Runtime.InteropServices;
	using System.Threading;

	/// <summary>
	///   The object for implementing an Add-in.
	///   The add-in becomes available to Excel when it is loaded in the COM Add-in manager.
	/// </summary>
	[GuidAttribute("E985A666-E542-47E3-B1E4-5A58E23DE975"), ProgId("ExcelAutoGraph.Connect")]
	public partial class Connect : Extensibility.IDTExtensibility2
	{
		/// <summary>
		/// Set when the chart has been deleted or found missing; the next graphable selection then
		/// rebuilds it through Application_SheetActivate and clears this flag.
		/// </summary>
		public static bool Refresh = false; //If this is true, the plugin should refresh itself first, even it is might appear to be uneeded
		/// <summary>
		/// Assigned once in OnConnection; the handlers and the delt thread use it to reach the
		/// active sheet and the selection.
		/// </summary>
		public static Excel.Application Application;

		/// <summary>
		/// Each UI handler creates this if it is null. theOldChart_MouseDown uses it without a
		/// check, which works because its chart is only created from the selection handler, after
		/// Options exists.
		/// </summary>
		private frmOptions Options;

		/// <summary>
		/// Name of the sheet the current chart lives on; it stays empty until the first chart is
		/// made, and a different name forces the chart to be rebuilt.
		/// </summary>
		string lastSheet = "";

		private Excel.ChartObject myChart; //These are the instances of the graph and graph object
		private Excel.Chart theOldChart;
		/// <summary>
		/// The same chart seen as a sheet shape, looked up by name; its Visible property is set
		/// together with myChart's.
		/// </summary>
		private Excel.Shape theChart;

		/// <summary>
		/// The most recent selection; delt selects it again after the chart is clicked.
		/// </summary>
		private Excel.Range last;
		private bool exists; //Stores weather or not the graph exists yet.
		private bool visible; //Stores weather or not the graph is currently visible (hidden when not on a graphable cell)

		private List<Thread> TimeoutThreads = new List<Thread>();

		/// <summary>
		/// Hand the chart and the delay to RemoveTimeout_Thread, which takes no parameters; each
		/// call to RemoveTimeout overwrites both.
		/// </summary>
		Excel.ChartObject del;
		int hold_time;

		Office.CommandBar toolbar;
		Office.CommandBarButton button;
		Office.CommandBarButton toggle;

		private object applicationObject;
		private object addInInstance;

		public bool TurnedOn = true;

		/// <summary>
		///		Implements the constructor for the Add-in object
		/// </summary>
		public Connect()
		{
		}

		/// <summary>
		/// On switching on, replays the current selection so the chart appears at once. On
		/// switching off, deletes the chart and marks it for rebuilding. Failures such as no chart
		/// yet existing are ignored.
		/// </summary>
		void toggle_Click(Office.CommandBarButton Ctrl, ref bool CancelDefault)
		{
			if (Options == null)
				Options = new frmOptions();
			TurnedOn = !TurnedOn;
			if (TurnedOn)
			{
				toggle.Caption = "AutoGraph: On";
				try
				{
					// The cast throws when the selection is not a range, for example a shape; the
					// catch below absorbs it.
					Application_SheetSelectionChange(Application.ActiveSheet, (Excel.Range)Application.Selection);
				}
				catch (Exception)
				{ }
			}
			else
			{
				toggle.Caption = "AutoGraph: Off";
				try
				{
					myChart.Delete();
					exists = false;
					Refresh = true;
				}
				catch (Exception) { }
			}
		}

		/// <summary>
		/// Shows the single shared options form, creating it on first use.
		/// </summary>
		void button_Click(Office.CommandBarButton Ctrl, ref bool CancelDefault)
		{
			if (Options == null)
				Options = new frmOptions();
			Options.Visible = true;
			Options.Activate();
			Options.Show();
		}

		/// <summary>
		///		Called when the selected range on a sheet changes
		/// </summary>
		/// <param name="Sh">
		///		The active sheet object
		/// </param>
		/// <param name="Target">
		///		The selected range or object
		/// </param>
		private void Application_SheetSelectionChange(object Sh, Excel.Range Target)
		{
			if (Options == null)
				Options = new frmOptions();
			if (TurnedOn == false)
			{
				return;
			}

			// Reading the chart throws if it was never created or has been deleted from the sheet;
			// either case forces it to be rebuilt below.
			try
			{
				XlChartType t = myChart.Chart.ChartType;
				bool k = myChart.Visible;
			}
			catch (Exception) { exists = false; Refresh = true; }

			last = Target;
			// Locking on this instance serializes this code with delt, which also changes visible
			// and the chart's visibility from another thread.
			lock (this) try
			{
				Worksheet ws = (Worksheet)Application.ActiveSheet;
				if (TurnedOn && Options.CanGraph(Target))
				{
					try
					{
						// The chart is rebuilt on first use, after a sheet switch, or when Refresh
						// is set.
						if (lastSheet == "" || lastSheet.CompareTo(ws.Name) != 0 || Refresh)
						{
							Application_SheetActivate(Sh);
							Refresh = false; Target.Select();
						}
					}
					catch (Exception)
					{ }
					float top = Options.GetTop(Target);
					float left = Options.GetLeft(Target);
					// The plot orientation (rows or columns) comes from the options form for this
					// range.
					myChart.Chart.SetSourceData(Target, Options.getPlotBy(Target));
					try
					{
						// If the type cannot be applied, the chart keeps its previous type.
						myChart.Chart.ChartType = Options.getChartType(Target);
					}
					catch (Exception)
					{ }
					myChart.Top = top;
					myChart.Left = left;
					myChart.Width = Options.GetWidth(Target);
					myChart.Height = Options.GetHeight(Target);
					// Each graphed selection restarts the hide timer, because RemoveTimeout aborts
					// the earlier timer threads.
					if (Options.DestroyOnTimer)
						RemoveTimeout(myChart, Options.DestroyTime);
					myChart.Visible = true;
					theChart.Visible = Office.MsoTriState.msoTrue;
					visible = true;
					try
					{
						Options.formatGraph(myChart);
					}
					catch (Exception) { }

				}
				else
				{
					try
					{
						if (visible)
						{
							theChart.Visible = Office.MsoTriState.msoFalse;
							// Points the hidden chart at cell A1, so it no longer shows the range
							// that was last selected.
							myChart.Chart.SetSourceData((Excel.Range)ws.Cells[1, 1], Type.Missing);
							visible = false;
						}
					}
					catch (Exception) { }
				}
			}
			catch (Exception)
			{

			}
		}

		/// <summary>
		/// When hide-on-click is enabled, the hiding is done on a new thread, so this chart event
		/// returns before the selection is changed.
		/// </summary>
		void theOldChart_MouseDown(int Button, int Shift, int x, int y)
		{
			if (Options.DestroyOnClick)
			{
				try
				{
					Thread t = new Thread(new ThreadStart(delt)); t.Start();
				}
				catch (Exception)
				{ }
			}
		}
		/// <summary>
		/// Selects the last range again, then hides the chart under the same lock the selection
		/// handler uses, but only if it is still marked visible.
		/// </summary>
		void delt()
		{
			try
			{
				Thread.Sleep(1);
				last.Select();
				lock (this) if (visible)
				{
					visible = false;
					theChart.Visible = Office.MsoTriState.msoFalse;
					myChart.Chart.SetSourceData((Excel.Range)((Excel.Worksheet)Application.ActiveSheet).Cells[1, 1], Type.Missing);
				}
			}
			catch (Exception)
			{ }
		}

		/// <summary>
		/// Only the newest timer should fire, so every earlier timer thread is aborted before the
		/// new one starts. For example, a DestroyTime of 3000 hides the chart 3000 ms after the
		/// last graphed selection.
		/// </summary>
		void RemoveTimeout(Excel.ChartObject obj, int time)
		{
			Thread t = new Thread(new ThreadStart(RemoveTimeout_Thread));
			del = obj;
			hold_time = time;
			foreach (Thread k in TimeoutThreads)
			{
				k.Abort();
			}
			t.Start();
			TimeoutThreads.Add(t);
		}
		/// <summary>
		/// Sleeps for hold_time milliseconds, then hides the chart object, ignoring errors if it is
		/// already gone.
		/// </summary>
		void RemoveTimeout_Thread()
		{
			Thread.Sleep(hold_time);
			try
			{
				del.Visible = false;
			}
			catch (Exception) { }
		}

		/// <summary>
		/// Deletes the previous chart if one exists, then adds a 360 by 216 chart at the sheet's
		/// top-left corner on the given sheet. It also hooks the chart's MouseDown event, finds the
		/// chart's shape by name and records the sheet name.
		/// </summary>
		void Application_SheetActivate(object Sh)
		{
			if (exists)
				myChart.Delete();
			Worksheet ws = (Worksheet)Sh;
			myChart = ((ChartObjects)ws.ChartObjects(Type.Missing)).Add(0, 0, 360, 216);
			theOldChart = myChart.Chart;
			theOldChart.MouseDown += new ChartEvents_MouseDownEventHandler(theOldChart_MouseDown);
			theChart = ws.Shapes.Item(myChart.Name);
			lastSheet = ws.Name;
			exists = true;
		}

		#region IDTExtensibility2 Members
		/// <summary>
		/// The toolbar and both buttons are created with Temporary set to true, so Excel does not
		/// keep them between sessions.
		/// </summary>
		public void OnConnection(object application, Extensibility.ext_ConnectMode connectMode, object addInInst, ref System.Array custom)
		{
			applicationObject = application;
			addInInstance = addInInst;
			Application = (Excel.Application)application;
			toolbar = Application.CommandBars.Add("AutoGraph", Type.Missing, Type.Missing, true);
			button = (Office.CommandBarButton)toolbar.Controls.Add(Type.Missing, Type.Missing, Type.Missing, Type.Missing, true);
			button.Caption = "AutoGraph Options";
			button.Click += new Office._CommandBarButtonEvents_ClickEventHandler(button_Click);
			toggle = (Office.CommandBarButton)toolbar.Controls.Add(Type.Missing, Type.Missing, Type.Missing, Type.Missing, true);
			toggle.Caption = "AutoGraph: On";
			toggle.Click += new Office._CommandBarButtonEvents_ClickEventHandler(toggle_Click);
			toolbar.Visible = true;
			Application.SheetSelectionChange += new AppEvents_SheetSelectionChangeEventHandler(Application_SheetSelectionChange);
		}
		/// <summary>
		/// No cleanup is done on disconnection or shutdown; the remaining lifecycle callbacks are
		/// empty.
		/// </summary>
		public void OnDisconnection(Extensibility.ext_DisconnectMode disconnectMode, ref System.Array custom) { }
		public void OnAddInsUpdate(ref System.Array custom) { }
		public void OnStartupComplete(ref System.Array custom) { }
		public void OnBeginShutdown(ref System.Array custom) { }
		#endregion
	}

	/// <summary>
	/// Plain snapshot of the options form's settings, one field per control, used for saving to
	/// disk.
	/// </summary>
	class OptionsState
	{
		public String comboGraphTypes;
		public bool radioAuto;
		public bool radioChoose;
		public string textChartWidthValue;
		public bool radioChartWidthAuto;
		public bool radioChartWidthValue;
		public string textChartHeightValue;
		public bool radioChartHeightValue;
		public bool radioChartHeightAuto;
		public bool checkCenterChart;
		public bool checkPositionOverlap;
		public bool radioPositionRight;
		public bool radioPositionLeft;
		public bool radioPositionBottom;
		public bool radioPositionTop;
		public bool radioPositionAuto;
		public bool radioDataColumns;
		public bool radioDataRows;
		public bool radioDataAuto;
		public bool checkBox5;
		public bool checkBox4;
		public bool checkBox3;
		public bool checkHideOnTimer;
		public bool checkHideOnClick;
		public string textGraphTimeout;
		public bool radioColorAuto;
		public bool radioColorSelect;
		public int chartBackgroundColor;
		public int graphBackgroundColor;
		public int legandBackgroundColor;
		public bool useSize;
		public string sizeText;

		/// <summary>
		/// Writes each field on its own line in a fixed order that Load reads back in the same
		/// order, so a new field must be added at the same position in both methods. Booleans are
		/// written as True or False, which bool.Parse accepts.
		/// </summary>
		public void Save()
		{
			// This path and the one in Load are relative, so they resolve against the process's
			// current directory.
			if (!System.IO.Directory.Exists("ExcelAutoGraph"))
				System.IO.Directory.CreateDirectory("ExcelAutoGraph");
			System.IO.StreamWriter writer = new System.IO.StreamWriter("ExcelAutoGraph\\options");
			writer.WriteLine(comboGraphTypes);
			writer.WriteLine(radioAuto);
			writer.WriteLine(radioChoose);
			writer.WriteLine(textChartWidthValue);
			writer.WriteLine(radioChartWidthAuto);
			writer.WriteLine(radioChartWidthValue);
			writer.WriteLine(textChartHeightValue);
			writer.WriteLine(radioChartHeightValue);
			writer.WriteLine(radioChartHeightAuto);
			writer.WriteLine(checkCenterChart);
			writer.WriteLine(checkPositionOverlap);
			writer.WriteLine(radioPositionRight);
			writer.WriteLine(radioPositionLeft);
			writer.WriteLine(radioPositionBottom);
			writer.WriteLine(radioPositionTop);
			writer.WriteLine(radioPositionAuto);
			writer.WriteLine(radioDataColumns);
			writer.WriteLine(radioDataRows);
			writer.WriteLine(radioDataAuto);
			writer.WriteLine(checkBox5);
			writer.WriteLine(checkBox4);
			writer.WriteLine(checkBox3);
			writer.WriteLine(checkHideOnTimer);
			writer.WriteLine(checkHideOnClick);
			writer.WriteLine(textGraphTimeout);
			writer.WriteLine(radioColorAuto);
			writer.WriteLine(radioColorSelect);
			writer.WriteLine(chartBackgroundColor);
			writer.WriteLine(graphBackgroundColor);
			writer.WriteLine(legandBackgroundColor);
			writer.WriteLine(useSize);
			writer.WriteLine(sizeText);
			writer.Close();
		}
		public static OptionsState Load()
		{
			OptionsState o = new OptionsState();
			// The reader is opened outside the try, so a missing file throws to the caller. Inside
			// the try, the first line that fails to parse stops reading. For example, if the file
			// ends after ten lines, ReadLine returns null, bool.Parse throws, and the remaining
			// fields keep their defaults.
			System.IO.StreamReader reader = new System.IO.StreamReader("ExcelAutoGraph\\options");
			try
			{
				o.comboGraphTypes = reader.ReadLine();
				o.radioAuto = bool.Parse(reader.ReadLine());
				o.radioChoose = bool.Parse(reader.ReadLine());
				o.textChartWidthValue = reader.ReadLine();
				o.radioChartWidthAuto = bool.Parse(reader.ReadLine());
				o.radioChartWidthValue = bool.Parse(reader.ReadLine());
				o.textChartHeightValue = reader.ReadLine();
				o.radioChartHeightValue = bool.Parse(reader.ReadLine());
				o.radioChartHeightAuto = bool.Parse(reader.ReadLine());
				o.checkCenterChart = bool.Parse(reader.ReadLine());
				o.checkPositionOverlap = bool.Parse(reader.ReadLine());
				o.radioPositionRight = bool.Parse(reader.ReadLine());
				o.radioPositionLeft = bool.Parse(reader.ReadLine());
				o.radioPositionBottom = bool.Parse(reader.ReadLine());
				o.radioPositionTop = bool.Parse(reader.ReadLine());
				o.radioPositionAuto = bool.Parse(reader.ReadLine());
				o.radioDataColumns = bool.Parse(reader.ReadLine());
				o.radioDataRows = bool.Parse(reader.ReadLine());
				o.radioDataAuto = bool.Parse(reader.ReadLine());
				o.checkBox5 = bool.Parse(reader.ReadLine());
				o.checkBox4 = bool.Parse(reader.ReadLine());
				o.checkBox3 = bool.Parse(reader.ReadLine());
				o.checkHideOnTimer = bool.Parse(reader.ReadLine());
				o.checkHideOnClick = bool.Parse(reader.ReadLine());
				o.textGraphTimeout = reader.ReadLine();
				o.radioColorAuto = bool.Parse(reader.ReadLine());
				o.radioColorSelect = bool.Parse(reader.ReadLine());
				o.chartBackgroundColor = int.Parse(reader.ReadLine());
				o.graphBackgroundColor = int.Parse(reader.ReadLine());
				o.legandBackgroundColor = int.Parse(reader.ReadLine());
				o.useSize = bool.Parse(reader.ReadLine());
				o.sizeText = reader.ReadLine();
			}
			catch (Exception) { }
			reader.Close();
			return o;
		}
	}
}
