/*
 * Drives the add-in through the stub Excel. Each test gets a new Application, a Sheet1 whose B2
 * holds 1.0, a connected Connect and a new empty temporary directory as its working directory. The
 * job tests select ranges, run command bar buttons or fire a chart's MouseDown, then compare a
 * text summary of the charts. The rule tests call frmOptions directly.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Excel;
using ExcelAutoGraph;
using Xunit;

// A test a job, then the rules; in one class, so they run one at a time.
public class Jobs
{
	Excel.Application app = new Excel.Application();
	Worksheet ws;
	Connect addin = new Connect();

	public Jobs()
	{
		Environment.CurrentDirectory = Directory.CreateDirectory(Path.GetTempPath() + Guid.NewGuid()).FullName;
		ws = Sheet("Sheet1");
		Array custom = null;
		addin.OnConnection(app, Extensibility.ext_ConnectMode.ext_cm_Startup, null, ref custom);
	}

	Worksheet Sheet(string name)
	{
		Worksheet s = new Worksheet(app, name);
		s.Activate();
		// Because B2 holds a number, any selection that includes B2 passes CanGraph.
		s.get_Range("B2").Value2 = 1.0;
		return s;
	}

	Range Cells(string address) { return ((Worksheet)app.ActiveSheet).get_Range(address); }

	void Select(string address) { Cells(address).Select(); }

	string Charts(Worksheet s)
	{
		string d = "";
		foreach (ChartObject c in s.Shapes)
			d += string.Join(" ", new object[] { c.Visible, c.Chart.Source.Address, c.Chart.PlotBy, c.Chart.ChartType, c.Left, c.Top, c.Width, c.Height });
		return d;
	}

	/// <summary>
	/// Button 0 opens the options and button 1 switches charting off and on, as the captions
	/// checked in Load show.
	/// </summary>
	void Click(int button) { app.CommandBars[0].Controls[button].Execute(); }

	frmOptions Options()
	{
		Click(0);
		// Reads Connect's private Options field, so the test changes the instance that Connect
		// itself holds.
		return (frmOptions)typeof(Connect).GetField("Options", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(addin);
	}

	[Fact]
	public void Load()
	{
		Office.CommandBar bar = app.CommandBars[0];
		Assert.Same(app, Connect.Application);
		Assert.Equal("AutoGraph True AutoGraph Options AutoGraph: On", string.Join(" ", new object[] { bar.Name, bar.Visible, bar.Controls[0].Caption, bar.Controls[1].Caption }));
	}

	[Fact]
	public void ChartTheSelection()
	{
		Select("B2:B4");
		// The selection is tall, so the chart goes to its right at 48 + 48 = 96 with top 15, at
		// the default 360 by 216 points, and the series run in columns.
		Assert.Equal("True B2:B4 xlColumns xlColumnClustered 96 15 360 216", Charts(ws));
	}

	[Fact]
	public void Hide()
	{
		Select("B2:B4");
		Select("B2");
		// A single cell fails CanGraph, and the chart stays but is hidden.
		Assert.StartsWith("False A1 ", Charts(ws));
	}

	[Fact]
	public void Toggle()
	{
		Select("B2:B4");
		Click(1);
		Assert.Equal("AutoGraph: Off", app.CommandBars[0].Controls[1].Caption);
		Assert.Equal("", Charts(ws));
		Click(1);
		Assert.StartsWith("True B2:B4 ", Charts(ws));
	}

	[Fact]
	public void FollowTheSheet()
	{
		Select("B2:B4");
		Worksheet other = Sheet("Sheet2");
		Select("B2:B3");
		Assert.Equal("", Charts(ws));
		Assert.StartsWith("True B2:B3 ", Charts(other));
	}

	[Fact]
	public void Options_GovernTheNextChartAndAreSaved()
	{
		frmOptions f = Options();
		Assert.True(f.Visible);
		f.radioChoose.Checked = f.radioPositionBottom.Checked = f.radioDataRows.Checked = true;
		f.comboGraphTypes.Text = "xlLine";
		((Button)f.Controls.Find("ok", true)[0]).PerformClick();
		Assert.False(f.Visible);
		Select("B2:B4");
		// Placed at the bottom, the chart's left is the selection's 48 and its top is 15 + 45 =
		// 60.
		Assert.Equal("True B2:B4 xlRows xlLine 48 60 360 216", Charts(ws));
		f = new frmOptions();
		Assert.True(f.radioPositionBottom.Checked && f.radioDataRows.Checked && f.comboGraphTypes.Text == "xlLine");
	}

	[Fact]
	public void HideOnClick()
	{
		Options().checkHideOnClick.Checked = true;
		Select("B2:B4");
		ws.Shapes[0].Chart.MouseDown(1, 0, 0, 0);
		Thread.Sleep(1000);
		Assert.StartsWith("False A1 ", Charts(ws));
	}

	[Fact]
	public void HideOnTimer()
	{
		frmOptions f = Options();
		f.checkHideOnTimer.Checked = true;
		f.textGraphTimeout.Text = "500";
		Select("B2:B4");
		Assert.StartsWith("True ", Charts(ws));
		Thread.Sleep(2000);
		// The timer hides the chart but its source is kept, unlike a hide caused by a new
		// selection.
		Assert.StartsWith("False B2:B4 ", Charts(ws));
	}

	[Fact]
	public void Format()
	{
		frmOptions f = Options();
		f.radioColorSelect.Checked = f.useSize.Checked = true;
		f.sizeText.Text = "14";
		f.graphBackgroundColor = 1;
		f.legandBackgroundColor = 2;
		Select("B2:B4");
		Chart g = ws.Shapes[0].Chart;
		// chartBackgroundColor was never set, so it is 0; the size is parsed as a float.
		Assert.Equal(new object[] { 0, 1, 2, 14f }, new object[] { g.ChartArea.Interior.Color, g.PlotArea.Interior.Color, g.Legend.Interior.Color, g.ChartArea.Font.Size });
	}

	[Fact]
	public void Rules_SidesCentringAndTheSheetsEdge()
	{
		frmOptions f = new frmOptions();
		Func<string, string> place = delegate(string a) { return f.GetLeft(Cells(a)) + " " + f.GetTop(Cells(a)); };
		// The selection is wide, so the chart goes below it: left 48, top 15 + 15 = 30.
		Assert.Equal("48 30", place("B2:D2")); // Auto, wide: below
		f.checkCenterChart.Checked = true;
		Assert.Equal("480 349.5 0 30", place("J30:J32") + " " + place("B2:D2"));
		f.checkCenterChart.Checked = false;
		f.radioPositionLeft.Checked = true;
		// J30:J32 has room on its left, so the chart's left is 432 - 360 = 72; B2:B4 starts at
		// only 48, so the chart goes to its right at 96.
		Assert.Equal("72 435 96 15", place("J30:J32") + " " + place("B2:B4")); // no room: the other side
		f.radioPositionTop.Checked = f.checkPositionOverlap.Checked = true;
		// Overlap lets the top be 15 - 216, which is kept at 0, and across that side the chart
		// starts at the selection's 48.
		Assert.Equal("48 0", place("B2:D2"));
	}

	[Fact]
	public void Rules_Auto()
	{
		frmOptions f = new frmOptions();
		Cells("C2").Value2 = "text";
		// Three columns to one row plot by rows, 13 columns make a line chart, and C2:C3 holds
		// only text and an empty cell, so it can't be charted.
		Assert.Equal(new object[] { XlRowCol.xlRows, XlChartType.xlLine, false },
			new object[] { f.getPlotBy(Cells("B2:D2")), f.getChartType(Cells("B2:N2")), f.CanGraph(Cells("C2:C3")) });
	}
}
