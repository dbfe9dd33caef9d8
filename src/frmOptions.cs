/*
 * Builds the options window and answers Connect's questions about a selected range: whether to
 * chart it, with what type, series direction, size and place, when to hide it and how to colour
 * it. Each control is made by reflection into the public field named in a "name text" line. The
 * constructor loads saved settings into the controls by matching OptionsState's field names. OK
 * copies them back, saves them, sets Connect.Refresh and hides the window, and a user's close only
 * hides it as well.
 */
namespace ExcelAutoGraph
{
	using Excel;
	using System;
	using System.Drawing;
	using System.Reflection;
	using System.Windows.Forms;

	// The options window, and the rules that Connect asks it for.
	public class frmOptions : Form
	{
		public RadioButton radioAuto, radioChoose, radioChartWidthAuto, radioChartWidthValue, radioChartHeightAuto, radioChartHeightValue,
			radioPositionAuto, radioPositionRight, radioPositionLeft, radioPositionBottom, radioPositionTop,
			radioDataAuto, radioDataColumns, radioDataRows, radioColorAuto, radioColorSelect;
		public CheckBox checkCenterChart, checkPositionOverlap, checkBox5, checkBox4, checkBox3, checkHideOnTimer, checkHideOnClick, useSize;
		public TextBox textChartWidthValue, textChartHeightValue, textGraphTimeout, sizeText;
		public ComboBox comboGraphTypes;
		/// <summary>
		/// These are not controls, so Copy moves them as ints and SetColour shows each one on the
		/// button of its name plus "Button".
		/// </summary>
		public int chartBackgroundColor, graphBackgroundColor, legandBackgroundColor; // Excel's RGB order

		public frmOptions()
		{
			InitializeComponent();
			try
			{
				Copy(OptionsState.Load(), true);
			}
			catch (Exception) { } // No options file: the defaults stand.
		}

		void InitializeComponent()
		{
			Text = "AutoGraph Options";
			Group("Chart type", 0, 8, "radioAuto Automatic", "radioChoose Choose", "comboGraphTypes ");
			Group("Width in points", 1, 8, "radioChartWidthAuto Automatic", "radioChartWidthValue Value", "textChartWidthValue 360");
			Group("Height in points", 0, 114, "radioChartHeightAuto Automatic", "radioChartHeightValue Value", "textChartHeightValue 216");
			Group("Position", 1, 114, "radioPositionAuto Automatic", "radioPositionRight Right", "radioPositionLeft Left", "radioPositionBottom Bottom",
				"radioPositionTop Top", "checkCenterChart Centre along the selection", "checkPositionOverlap May cover the selection");
			Group("Data series in", 0, 220, "radioDataAuto Automatic", "radioDataColumns Columns", "radioDataRows Rows");
			Group("Hide", 1, 316, "checkHideOnTimer After (ms)", "textGraphTimeout 3000", "checkHideOnClick On click");
			Group("Colours", 0, 326, "radioColorAuto Automatic", "radioColorSelect Chosen", "chartBackgroundColorButton Chart",
				"graphBackgroundColorButton Graph", "legandBackgroundColorButton Legend");
			Group("", 1, 422, "checkBox5 checkBox5", "checkBox4 checkBox4", "checkBox3 checkBox3", "useSize Text size", "sizeText 10", "ok OK");
			comboGraphTypes.DropDownStyle = ComboBoxStyle.DropDownList;
			comboGraphTypes.Items.AddRange("xlColumnClustered xlBarClustered xlLine xlPie xlArea xlXYScatter".Split(' '));
			comboGraphTypes.SelectedIndex = 0;
			ClientSize = new Size(428, 600);
		}

		// Adds a group of "name text" lines, one control each, kept in the field of its name.
		void Group(string title, int column, int top, params string[] lines)
		{
			GroupBox g = new GroupBox();
			g.Text = title;
			// The first control lands at -6 + 24 = 18, below the title, and the box ends 32 past
			// the last line.
			int y = -6;
			foreach (string line in lines)
			{
				string[] p = line.Split(new char[] { ' ' }, 2);
				FieldInfo f = GetType().GetField(p[0]);
				// A name with no field, such as ok or a colour button, becomes a Button; otherwise
				// the field's own type is created.
				Control c = f == null ? new Button() : (Control)Activator.CreateInstance(f.FieldType);
				c.Name = p[0];
				c.Text = p[1];
				c.SetBounds(8, y += 24, 188, 22);
				// When a group's first control is a radio button it starts checked, so Automatic
				// is each choice's default.
				if (c is RadioButton && g.Controls.Count == 0)
					((RadioButton)c).Checked = true;
				if (c is Button)
					c.Click += p[0] == "ok" ? new EventHandler(ok_Click) : new EventHandler(PickColour);
				if (f != null)
					f.SetValue(this, c);
				g.Controls.Add(c);
			}
			g.SetBounds(8 + 212 * column, top, 204, y + 32);
			Controls.Add(g);
		}

		void Copy(OptionsState o, bool toForm)
		{
			// Each OptionsState field needs a frmOptions field of the same name. A bool goes to
			// the control's Checked and any other type to its Text, and a field holding no control
			// is taken as an int colour.
			foreach (FieldInfo f in typeof(OptionsState).GetFields())
			{
				FieldInfo mine = GetType().GetField(f.Name);
				object c = mine.GetValue(this);
				if (c is Control)
				{
					PropertyInfo p = c.GetType().GetProperty(f.FieldType == typeof(bool) ? "Checked" : "Text");
					if (toForm) p.SetValue(c, f.GetValue(o), null); else f.SetValue(o, p.GetValue(c, null));
				}
				else if (toForm)
					SetColour(f.Name, (int)f.GetValue(o));
				else
					f.SetValue(o, c);
			}
		}

		void SetColour(string name, int colour)
		{
			GetType().GetField(name).SetValue(this, colour);
			Controls.Find(name + "Button", true)[0].BackColor = ColorTranslator.FromOle(colour);
		}

		void PickColour(object sender, EventArgs e)
		{
			ColorDialog d = new ColorDialog();
			if (d.ShowDialog() == DialogResult.OK)
				SetColour(((Control)sender).Name.Replace("Button", ""), ColorTranslator.ToOle(d.Color));
		}

		void ok_Click(object sender, EventArgs e)
		{
			OptionsState o = new OptionsState();
			Copy(o, false);
			o.Save();
			Connect.Refresh = true;
			Hide();
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			e.Cancel = e.CloseReason == CloseReason.UserClosing; // Connect shows this window again
			if (e.Cancel)
				Hide();
		}

		public bool DestroyOnTimer { get { return checkHideOnTimer.Checked; } }
		public int DestroyTime { get { return int.Parse(textGraphTimeout.Text); } }
		public bool DestroyOnClick { get { return checkHideOnClick.Checked; } }

		public bool CanGraph(Range Target)
		{
			// The result is true for two or more cells with at least one double among them; text
			// and empty cells don't count.
			if (Target.Count < 2)
				return false;
			for (int r = 1; r <= Target.Rows.Count; r++)
				for (int c = 1; c <= Target.Columns.Count; c++)
					if (((Range)Target[r, c]).Value2 is double)
						return true;
			return false;
		}

		public XlRowCol getPlotBy(Range Target)
		{
			if (radioDataAuto.Checked)
				return Target.Columns.Count > Target.Rows.Count ? XlRowCol.xlRows : XlRowCol.xlColumns;
			return radioDataRows.Checked ? XlRowCol.xlRows : XlRowCol.xlColumns;
		}

		public XlChartType getChartType(Range Target)
		{
			if (radioChoose.Checked)
				return (XlChartType)Enum.Parse(typeof(XlChartType), comboGraphTypes.Text);
			// More than 12 rows or columns give a line chart: B2:N2 has 13 columns.
			return Math.Max(Target.Rows.Count, Target.Columns.Count) > 12 ? XlChartType.xlLine : XlChartType.xlColumnClustered;
		}

		public float GetWidth(Range Target) { return radioChartWidthAuto.Checked ? 360 : float.Parse(textChartWidthValue.Text); }
		public float GetHeight(Range Target) { return radioChartHeightAuto.Checked ? 216 : float.Parse(textChartHeightValue.Text); }
		public float GetLeft(Range Target) { return Place(Target, false); }
		public float GetTop(Range Target) { return Place(Target, true); }

		// Off the sheet, a chart on the left or top goes to the other side unless it may cover the selection.
		float Place(Range Target, bool top)
		{
			// Automatic puts a tall selection on the right and a wide or square one below.
			int side = radioPositionRight.Checked ? 0 : radioPositionLeft.Checked ? 1 : radioPositionBottom.Checked ? 2 :
				radioPositionTop.Checked ? 3 : Target.Rows.Count > Target.Columns.Count ? 0 : 2; // right, left, bottom, top
			float start = Convert.ToSingle(top ? Target.Top : Target.Left), length = Convert.ToSingle(top ? Target.Height : Target.Width);
			float size = top ? GetHeight(Target) : GetWidth(Target), p = start + length;
			// If the chart sits above or below (for left) or beside (for top), this coordinate
			// starts with the selection or centres on it: J30:J32 centred in height gives 435 +
			// (45 - 216) / 2 = 349.5. Otherwise the chart comes after the selection, or ends where
			// the selection starts if it is placed left or top with room or with overlap allowed.
			if ((side >= 2) != top)
				p = checkCenterChart.Checked ? start + (length - size) / 2 : start;
			else if (side % 2 == 1 && (start >= size || checkPositionOverlap.Checked))
				p = start - size;
			// Centring or overlap can go below zero: B2:D2 centred in width gives 48 + (144 - 360)
			// / 2 = -60, which is kept at 0.
			return Math.Max(p, 0);
		}

		public void formatGraph(ChartObject chart)
		{
			Chart c = chart.Chart;
			// Only chosen colours are applied; a colour field that was never set is 0.
			if (radioColorSelect.Checked)
			{
				c.ChartArea.Interior.Color = chartBackgroundColor;
				c.PlotArea.Interior.Color = graphBackgroundColor;
				c.Legend.Interior.Color = legandBackgroundColor;
			}
			if (useSize.Checked)
				c.ChartArea.Font.Size = float.Parse(sizeText.Text);
		}
	}
}
