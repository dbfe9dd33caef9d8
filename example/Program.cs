// Plays Excel: loads the add-in, then turns each line's user action into Excel's events.
using System;
using System.Collections.Generic;
using Excel;

class Program
{
	static void Main()
	{
		Application app = new Application();
		Dictionary<string, Worksheet> sheets = new Dictionary<string, Worksheet>();
		Array custom = null;
		// Starting with a sheet command creates and activates Sheet1 on the first pass, so
		// ActiveSheet is set before the chart listing at the end of the loop reads it.
		string line = "sheet Sheet1";
		new ExcelAutoGraph.Connect().OnConnection(app, Extensibility.ext_ConnectMode.ext_cm_Startup, null, ref custom);
		do
		{
			// At most three parts, so a set value keeps its spaces: "set A1 two words" gives set,
			// A1 and "two words".
			string[] w = line.Split(new char[] { ' ' }, 3);
			Worksheet ws = (Worksheet)app.ActiveSheet;
			double number;
			try
			{
				// Numbers go in as double, the type CanGraph looks for: "set B3 4" stores 4.0, and
				// "set B3 x" stores the string.
				if (w[0] == "set")
					ws.get_Range(w[1]).Value2 = double.TryParse(w[2], out number) ? (object)number : w[2];
				else if (w[0] == "select")
					ws.get_Range(w[1]).Select();
				else if (w[0] == "sheet")
				{
					if (!sheets.ContainsKey(w[1]))
						sheets[w[1]] = new Worksheet(app, w[1]);
					sheets[w[1]].Activate();
				}
				else if (line == "click chart")
					ws.Shapes[0].Chart.MouseDown(1, 0, 0, 0);
				else if (w[0] == "click")
					app.CommandBars[0].Controls.Find(delegate(Office.CommandBarButton b) { return "click " + b.Caption == line; }).Execute();
				else if (w[0] == "wait")
					for (DateTime end = DateTime.Now.AddMilliseconds(int.Parse(w[1])); DateTime.Now < end; System.Threading.Thread.Sleep(10))
						System.Windows.Forms.Application.DoEvents();
				else
					throw new FormatException();
			}
			catch (Exception)
			{
				// An unknown verb, a missing word, a bad number or a caption that no button has
				// all end here, and the loop goes on with the next line.
				Console.WriteLine("not understood: " + line);
			}
			foreach (ChartObject c in ((Worksheet)app.ActiveSheet).Shapes)
				Console.WriteLine("{0}: visible {1}, {2} of {3} by {4}, at {5},{6}, {7}x{8}, colours {9},{10},{11}, text {12}",
					c.Name, c.Visible, c.Chart.ChartType, c.Chart.Source.Address, c.Chart.PlotBy, c.Left, c.Top, c.Width, c.Height,
					c.Chart.ChartArea.Interior.Color, c.Chart.PlotArea.Interior.Color, c.Chart.Legend.Interior.Color, c.Chart.ChartArea.Font.Size);
		} while ((line = Console.ReadLine()) != null);
	}
}
