using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using CyveDex.Controls;
using Stubs;

namespace CyveDex.Example
{
	/// <summary>
	/// Hosts one Trend: keeps the channels by name, answers the Trend's search for them and moves
	/// the Level channel up and down
	/// </summary>
	public class ExampleForm : Form
	{
		private Dictionary<string, NumericChannel> channels = new Dictionary<string, NumericChannel>();
		private Timer levelTimer = new Timer();
		private double phase;

		public ExampleForm()
		{
			Text = "CyveDex Trend";
			ClientSize = new Size(640, 360);
			channels["Level"] = new NumericChannel(0, 100, "0.0", "Tank level (%)");
			channels["Setpoint"] = new NumericChannel(0, 100, "0.0", "Setpoint (%)");
			channels["Setpoint"].Value = new CyveDex.Values.Double(50);

			Trend trend = new Trend();
			trend.Dock = DockStyle.Fill;
			trend.Traces[0].Source = "Level";
			trend.Traces.AddTrace(Color.Blue);
			trend.Traces[1].Source = "Setpoint";
			trend.Traces[1].Destination = "Setpoint";
			trend.RightScale.Enabled = true;
			trend.EnabledTrace = 1;
			trend.Cursors.AddCursor(Color.DarkGreen);
			Controls.Add(trend);

			// The names set above are looked up here, as the program that hosts a Trend does it.
			trend.ObjectSearch += new ObjectSearchEventHandler(FindChannel);
			trend.Connect();

			levelTimer.Interval = 100;
			levelTimer.Tick += new EventHandler(OnLevelTimer);
			levelTimer.Start();
		}

		private object FindChannel(string Name)
		{
			NumericChannel channel;
			channels.TryGetValue(Name, out channel);
			return channel;
		}

		private void OnLevelTimer(object sender, EventArgs e)
		{
			phase += 0.05;
			channels["Level"].Value = new CyveDex.Values.Double(50 + 40 * Math.Sin(phase));
		}

		[STAThread]
		public static void Main()
		{
			Application.Run(new ExampleForm());
		}
	}
}
