/*
 * Each test checks one behaviour a host of a Trend relies on: sampling and scrolling, scale ranges
 * taken from source channels, mouse input setting a destination, cursor dragging, freezing,
 * connecting channels by name, clearing, layout settings, designer serialization and disposal.
 * Most use HostedTrend to paint into bitmaps and locate the red trace, the magenta cursor or scale
 * colours by pixel. Timing rests on Thread.Sleep between setting a channel value and painting, so
 * the assertions allow a few pixels of slack.
 */
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Drawing;
using System.Threading;
using CyveDex.Controls;
using CyveDex.Values;
using Stubs;
using Xunit;

namespace CyveDex.Controls.Tests
{
	/// <summary>
	/// One test for each job a program hosting a Trend relies on
	/// </summary>
	public class TrendTests
	{
		/// <summary>
		/// Casts to Values.Double, so it is used only on destination values the tests expect to be
		/// numeric.
		/// </summary>
		static double ValueOf(Value V)
		{
			return ((Values.Double)V).ToDouble();
		}

		[Fact]
		public void TraceScrollsItsSampledValuesAcrossThePaper()
		{
			HostedTrend trend = new HostedTrend();
			NumericChannel level = new NumericChannel(0, 100, "0.0", "Level");
			trend.Traces[0].SourceChannel = level;
			int top, bottom;
			HostedTrend.Paper(trend.Paint(), out top, out bottom);

			level.Value = new Values.Double(20);
			// A paint that holds the Trend for some pixel periods delays the first sample; the
			// history starts there, with no line in from the top.
			lock (trend)
				Thread.Sleep(200);
			// After the held paint, 300 ms of 20 and then 500 ms of 80 give two flat runs, the
			// newer one to the right.
			Thread.Sleep(300);
			level.Value = new Values.Double(80);
			Thread.Sleep(500);
			Bitmap bmp = trend.Paint();

			Rectangle red = HostedTrend.Find(bmp, Color.Red);
			// On the 0 to 100 scale, 20 and 80 lie 60 percent of the paper height apart, so both
			// values together span more than 40 rows.
			Assert.True(red.Height > 40, "both values drawn: " + red);
			Assert.True(red.Top > top + 10, "nothing above 80: " + red);
			// The newest value (80) is at the right, above the older one.
			Rectangle newest = HostedTrend.Find(bmp, Color.Red, new Rectangle(red.Right - 1, 0, 1, bmp.Height));
			Assert.True(newest.Bottom < red.Top + 5, "newest value at the top right");
		}

		[Fact]
		public void UseSourceFormatTakesTooltipAndScaleRangesFromTheSources()
		{
			Trend trend = new Trend();
			trend.Traces[0].SourceChannel = new NumericChannel(10, 60, "0.0", "Level");
			// With UseSourceFormat left on, trace 0's source name becomes the tooltip and its 10
			// to 60 range sets both scales.
			Assert.Equal("Level", trend.ToolTipText);
			Assert.Equal(new double[] {10, 60, 10, 60}, new double[] {trend.LeftScale.Minimum, trend.LeftScale.Maximum, trend.RightScale.Minimum, trend.RightScale.Maximum});

			trend.Traces.AddTrace(Color.Blue);
			trend.Traces[1].SourceChannel = new NumericChannel(-5, 5, "0", "Setpoint");
			// The second trace's source sets only the right scale, to -5 to 5.
			Assert.Equal(new double[] {10, 60, -5, 5}, new double[] {trend.LeftScale.Minimum, trend.LeftScale.Maximum, trend.RightScale.Minimum, trend.RightScale.Maximum});

			trend.UseSourceFormat = false;
			trend.Traces[0].SourceChannel = new NumericChannel(0, 1, "0", "Other");
			// With UseSourceFormat off, a new source leaves the left scale at 60.
			Assert.Equal(60, trend.LeftScale.Maximum);
		}

		[Fact]
		public void DraggingInAScaleMarginSetsTheEnabledTraceAndItsDestination()
		{
			HostedTrend trend = new HostedTrend();
			NumericChannel output = new NumericChannel(0, 100, "0.0", "Output");
			Trace trace = trend.Traces[0];
			trace.DestinationChannel = output;
			trace.AutoReturn = true;
			trace.DefaultValue = 25;
			int top, bottom;
			HostedTrend.Paper(trend.Paint(), out top, out bottom);

			// A quarter of the way down the paper is 75 on a 0 to 100 range; the range 74 to 76
			// allows for pixel rounding.
			trend.Press(HostedTrend.RightMargin.X, top + (bottom - top) / 4);
			Assert.InRange(ValueOf(output.Value), 74, 76);
			// Dragged above the paper, the value stops at the scale's Maximum.
			trend.Drag(HostedTrend.RightMargin.X, 0);
			Assert.Equal(100, ValueOf(output.Value));
			trend.Release(HostedTrend.RightMargin.X, 0);
			// With AutoReturn set, releasing the mouse writes DefaultValue 25 back to the
			// destination.
			Assert.Equal(25, ValueOf(output.Value));
			// Pressed beside the grid marks below the paper, the value stops at the scale's Minimum.
			trend.Press(HostedTrend.RightMargin.X, bottom + 3);
			Assert.Equal(0, ValueOf(output.Value));
		}

		[Fact]
		public void DraggedCursorMovesAndShowsThePastValueInTheSourceFormat()
		{
			HostedTrend trend = new HostedTrend();
			NumericChannel level = new NumericChannel(0, 100, "0.0", "Level");
			trend.Traces[0].SourceChannel = level;
			trend.Cursors.AddCursor(Color.Magenta);
			trend.Paint().Dispose();
			level.Value = new Values.Double(20);
			Thread.Sleep(300);

			Bitmap bmp = trend.Paint();
			// Rows across the middle of the paper hold the cursor's line and none of its text.
			Rectangle line = new Rectangle(0, 80, 400, 40);
			Rectangle cursor = HostedTrend.Find(bmp, Color.Magenta, line);
			// x is the middle column of the cursor line.
			int x = cursor.Left + cursor.Width / 2;
			trend.Press(x, 100);
			trend.Drag(x - 60, 100);
			// A partial repaint between drag and release paints while the cursor moves; afterwards
			// its centre must lie within 2 pixels of x - 60.
			trend.Paint(bmp, false);
			trend.Release(x - 60, 100);
			cursor = HostedTrend.Find(trend.Paint(), Color.Magenta, line);
			Assert.InRange(cursor.Left + cursor.Width / 2, x - 62, x - 58);

			int sample = 0;
			// Finds the first stored sample equal to 20; the Level source's format 0.0 makes its
			// string 20.0.
			while (trend.Traces[0].GetPastValue(sample) != 20)
				sample++;
			Assert.Equal("20.0", trend.Traces[0].GetPastValueString(sample));
		}

		[Fact]
		public void FreezeStopsScrollingAndResumesFromThePresent()
		{
			HostedTrend trend = new HostedTrend();
			// Samples 50 for 300 ms, leaving a red line whose left end shows how far the history
			// has scrolled.
			trend.Sample(50, 300);

			int start = HostedTrend.Find(trend.Paint(), Color.Red).Left;
			trend.Freeze = true;
			Thread.Sleep(600);
			// Frozen for 600 ms, the line's left end moves at most one pixel.
			Assert.InRange(start - HostedTrend.Find(trend.Paint(), Color.Red).Left, 0, 1);
			// Unfrozen, the history moves on from now, not by the time spent frozen.
			trend.Freeze = false;
			Thread.Sleep(60);
			// 60 ms after unfreezing, the left end has moved at most 4 pixels, not by the 600 ms
			// spent frozen.
			Assert.InRange(start - HostedTrend.Find(trend.Paint(), Color.Red).Left, 0, 4);
		}

		[Fact]
		public void ConnectLooksNamesUpThroughObjectSearchAndDisconnectLetsGo()
		{
			Trend trend = new Trend();
			NumericChannel level = new NumericChannel(0, 100, "0.0", "Level");
			NumericChannel output = new NumericChannel(0, 100, "0.0", "Output");
			Trace trace = trend.Traces[0];
			trace.Source = "Level";
			trace.Destination = "Output";
			// With no ObjectSearch handler yet, setting names resolves nothing.
			Assert.Null(trace.SourceChannel);

			trend.ObjectSearch += delegate(string Name)
			{
				return Name == "Level" ? level : Name == "Output" ? output : null;
			};
			// Connect asks the handler for each name set: Level and Output map to the two
			// channels, any other name to null.
			trend.Connect();
			Assert.Same(level, trace.SourceChannel);
			Assert.Same(output, trace.DestinationChannel);

			trend.Disconnect();
			Assert.Null(trace.SourceChannel);
			Assert.Null(trace.DestinationChannel);

			trace.Source = "Unknown";
			// After Disconnect, setting a name the handler does not know leaves the source null.
			Assert.Null(trace.SourceChannel);
		}

		[Fact]
		public void ClearEmptiesTheHistory()
		{
			HostedTrend trend = new HostedTrend();
			trend.Sample(50, 300);
			Assert.NotEqual(Rectangle.Empty, HostedTrend.Find(trend.Paint(), Color.Red));

			trend.Clear();
			Assert.Equal(Rectangle.Empty, HostedTrend.Find(trend.Paint(), Color.Red));
		}

		[Fact]
		public void LayoutSettingsChangeWhatIsPainted()
		{
			HostedTrend trend = new HostedTrend();
			// The right scale's margin: the last 30 of the 320 display columns, across the 120
			// display rows.
			Rectangle rightMargin = new Rectangle(330, 40, 30, 120);
			trend.RightScale.Color = Color.Green;
			// The right scale is off by default, so its colour appears nowhere.
			Assert.Equal(Rectangle.Empty, HostedTrend.Find(trend.Paint(), Color.Green));

			trend.RightScale.Enabled = true;
			Assert.NotEqual(Rectangle.Empty, HostedTrend.Find(trend.Paint(), Color.Green, rightMargin));

			trend.BaselinePosition = 0.5;
			trend.LeftScale.Color = Color.Blue;
			// The baseline takes the left scale's colour; at position 0.5 it lies near row 100,
			// the middle of display rows 40 to 160.
			Rectangle baseline = HostedTrend.Find(trend.Paint(), Color.Blue, HostedTrend.MidPaper);
			Assert.InRange(baseline.Top, 90, 110);

			trend.GridEnabled = false;
			trend.BorderType = BorderType.None;
			Bitmap bmp = trend.Paint();
			Assert.Equal(Rectangle.Empty, HostedTrend.Find(bmp, Color.SteelBlue));
			// With no grid, no SteelBlue grid line remains, and with no border the corner pixel
			// (2, 2) shows the back colour.
			Assert.Equal(trend.BackColor.ToArgb(), bmp.GetPixel(2, 2).ToArgb());
		}

		[Fact]
		public void CollectionsConvertToDescriptorsThatRebuildThemAndSerializeOnlyWhenChanged()
		{
			Trend trend = new Trend();
			PropertyDescriptor traces = TypeDescriptor.GetProperties(trend)["Traces"];
			// A default Traces collection is not serialized; adding a trace makes it serialize.
			Assert.False(traces.ShouldSerializeValue(trend));
			trend.Traces.AddTrace(Color.Blue);
			Assert.True(traces.ShouldSerializeValue(trend));
			trend.Cursors.AddCursor(Color.Green);

			InstanceDescriptor d = (InstanceDescriptor)TypeDescriptor.GetConverter(trend.Traces).ConvertTo(trend.Traces, typeof(InstanceDescriptor));
			TraceCollection tracesCopy = (TraceCollection)d.Invoke();
			// Invoking the collection's InstanceDescriptor gives a new collection holding the same
			// trace objects, as the cursor copy holds the same cursor.
			Assert.Equal(new object[] {trend.Traces[0], trend.Traces[1]}, new object[] {tracesCopy[0], tracesCopy[1]});
			d = (InstanceDescriptor)TypeDescriptor.GetConverter(trend.Cursors).ConvertTo(trend.Cursors, typeof(InstanceDescriptor));
			CursorCollection cursorsCopy = (CursorCollection)d.Invoke();
			Assert.Same(trend.Cursors[0], Assert.Single(cursorsCopy));
			// A trace is written as its constructor followed by its changed properties.
			d = (InstanceDescriptor)TypeDescriptor.GetConverter(trend.Traces[1]).ConvertTo(trend.Traces[1], typeof(InstanceDescriptor));
			Assert.False(d.IsComplete);
			Assert.IsType<Trace>(d.Invoke());

			trend.ResetTraces();
			// ResetTraces puts back a default collection, which again needs no serialization.
			Assert.False(traces.ShouldSerializeValue(trend));
			// The new collection's traces still ask the host for their channels.
			NumericChannel level = new NumericChannel(0, 100, "0.0", "Level");
			trend.ObjectSearch += delegate(string Name) {return level;};
			trend.Traces[0].Source = "Level";
			Assert.Same(level, trend.Traces[0].SourceChannel);
		}

		[Fact]
		public void DisposedTrendNoLongerSamples()
		{
			HostedTrend trend = new HostedTrend();
			NumericChannel level = new NumericChannel(0, 100, "0.0", "Level");
			Trace trace = trend.Traces[0];
			trace.SourceChannel = level;
			trend.Paint().Dispose();
			// Painted once so it is laid out and sampling, then disposed before the source
			// changes.
			trend.Dispose();

			level.Value = new Values.Double(70);
			Thread.Sleep(200);
			// None of the first 2000 past samples may hold 70, the value set after disposal.
			for (int i = 0; i < 2000; i++)
				Assert.NotEqual(70, trace.GetPastValue(i));
		}
	}
}
