/*
 * Each test builds a Trend, often the 400x200 HostedTrend, drives one rule through its properties,
 * channels, mouse calls or paints, and checks the result through destination channel values, pixel
 * colours or the stored history. Tests that look at sampled data sleep after setting a value, and
 * paint after each layout change so pixel positions are settled. The private Text helper finds
 * where drawn text starts inside a slot.
 */
using System.Drawing;
using System.Threading;
using CyveDex.Controls;
using CyveDex.Values;
using Stubs;
using Xunit;

namespace CyveDex.Controls.Tests
{
	/// <summary>
	/// The rules, branches and error paths the jobs rest on
	/// </summary>
	public class RuleTests
	{
		/// <summary>
		/// Half is the value at fraction 0.5 of the chosen range: Self's 100 to 200 gives 150, the
		/// Source's 1000 to 2000 gives 1500, the left scale's 0 to 100 gives 50, and the right
		/// scale with Maximum 10 gives 5.
		/// </summary>
		[Theory]
		[InlineData(TraceRangeSources.Self, 150)]
		[InlineData(TraceRangeSources.Source, 1500)]
		[InlineData(TraceRangeSources.LeftScale, 50)]
		[InlineData(TraceRangeSources.RightScale, 5)]
		public void RangeSourcePicksTheRangeATraceFollows(TraceRangeSources RangeSource, double Half)
		{
			Trend trend = new Trend();
			// Turned off so the source channel's 1000 to 2000 range does not overwrite the scale
			// ranges.
			trend.UseSourceFormat = false;
			trend.RightScale.Maximum = 10;
			Trace trace = trend.Traces[0];
			trace.Minimum = 100;
			trace.Maximum = 200;
			trace.SourceChannel = new NumericChannel(1000, 2000, "0", "Level");
			trace.RangeSource = RangeSource;

			trace.SetValueFromFraction(0.5, trend.LeftScale, trend.RightScale);
			Assert.Equal(Half, ((Values.Double)trace.Value).ToDouble());
		}

		[Fact]
		public void AutoRescaleRedrawsOnlyTheStoredHistoryWhenTheRangeChanges()
		{
			HostedTrend trend = new HostedTrend();
			Trace trace = trend.Traces[0];
			trace.RangeSource = TraceRangeSources.Self;
			trace.AutoRescale = true;
			trend.Paint().Dispose();
			trace.Value = 50.0;
			// The sleep lets samples of 50 build up; at half the 0 to 100 range they form a short
			// flat line, 3 to 30 pixels wide.
			Thread.Sleep(300);
			Rectangle before = HostedTrend.Find(trend.Paint(), Color.Red);
			Assert.InRange(before.Width, 3, 30);

			trace.Maximum = 200;
			Thread.Sleep(100);
			Rectangle after = HostedTrend.Find(trend.Paint(), Color.Red);
			// The whole history moved down to a quarter of the height, as one flat line.
			Assert.Equal(1, after.Height);
			Assert.True(after.Top > before.Top + 10);
			// The line's left end may lie up to 10 pixels further left, for scrolling during the
			// sleep, but never to the right.
			Assert.InRange(before.Left - after.Left, 0, 10);

			// A stored sample that is not a number stays below the paper through a rescale.
			trace.Value = "not a number";
			Thread.Sleep(100);
			trace.Maximum = 400;
			Thread.Sleep(100);
			Assert.True(HostedTrend.Find(trend.Paint(), Color.Red).Top > after.Top);
		}

		[Fact]
		public void ValueThatIsNotANumberBecomesTypeMismatchBelowThePaper()
		{
			HostedTrend trend = new HostedTrend();
			NumericChannel output = new NumericChannel(0, 100, "0.0", "Output");
			Trace trace = trend.Traces[0];
			trace.DestinationChannel = output;
			int top, bottom;
			HostedTrend.Paper(trend.Paint(), out top, out bottom);

			trace.Value = "not a number";
			// The destination is written at once, with no sleep, and holds the TypeMismatch
			// singleton.
			Assert.Same(Values.Values.TypeMismatch, output.Value);
			Thread.Sleep(300);
			// Only rows above the baseline are searched, so a red mark on or below the paper's
			// bottom does not count.
			Rectangle red = HostedTrend.Find(trend.Paint(), Color.Red, new Rectangle(0, 0, 400, bottom));
			Assert.Equal(Rectangle.Empty, red);
		}

		[Fact]
		public void DestinationIsWrittenOnlyWhenTheValueChanges()
		{
			Trace trace = new Trend().Traces[0];
			NumericChannel output = new NumericChannel(0, 100, "0.0", "Output");
			trace.DestinationChannel = output;
			int writes = 0;
			output.ValueChanged += delegate(CyveDex.Channels.IChannel Sender, Value NewValue) {writes++;};

			// 5.0, Values.Double(5) and 5.0 again compare as one value, so only the first write
			// reaches the ValueChanged handler.
			trace.Value = 5.0;
			trace.Value = new Values.Double(5);
			trace.Value = 5.0;
			Assert.Equal(1, writes);
			trace.Value = 6.0;
			Assert.Equal(2, writes);
		}

		[Fact]
		public void EnabledTraceMinusOneTakesNoInput()
		{
			HostedTrend trend = new HostedTrend();
			NumericChannel output = new NumericChannel(0, 100, "0.0", "Output");
			trend.Traces[0].DestinationChannel = output;
			// With no trace enabled, a press and drag in the right margin leaves the destination
			// untouched, still NotConnected.
			trend.EnabledTrace = -1;
			trend.Paint().Dispose();

			trend.Press(HostedTrend.RightMargin.X, HostedTrend.RightMargin.Y);
			trend.Drag(HostedTrend.RightMargin.X, 0);
			Assert.Same(Values.Values.NotConnected, output.Value);
		}

		[Fact]
		public void PartialRepaintRedrawsOnlyTheScrollStripUnlessTheLayoutChanged()
		{
			HostedTrend trend = new HostedTrend();
			Bitmap bmp = trend.Paint();
			using (Graphics g = Graphics.FromImage(bmp))
				g.Clear(Color.Lime);
			trend.Paint(bmp, false);
			// (50, 100) lies in the paper left of the middle and (200, 100) in the middle; after a
			// full paint, a partial repaint paints over the latter only.
			Assert.Equal(Color.Lime.ToArgb(), bmp.GetPixel(50, 100).ToArgb());
			Assert.NotEqual(Color.Lime.ToArgb(), bmp.GetPixel(200, 100).ToArgb());

			// A reset scale still tells the Trend of its changes, which lay the Trend out again.
			trend.ResetLeftScale();
			// This full paint settles the layout after the reset, so the Maximum change alone must
			// make the next partial repaint reach x = 50.
			trend.Paint().Dispose();
			trend.LeftScale.Maximum = 50;
			using (Graphics g = Graphics.FromImage(bmp))
				g.Clear(Color.Lime);
			trend.Paint(bmp, false);
			Assert.NotEqual(Color.Lime.ToArgb(), bmp.GetPixel(50, 100).ToArgb());
		}

		[Fact]
		public void CursorTextIsShownWholeAsItsWidthChanges()
		{
			HostedTrend trend = new HostedTrend();
			NumericChannel level = new NumericChannel(0, 1000, "0.0", "Level");
			trend.UseSourceFormat = false;
			trend.Traces[0].SourceChannel = level;
			trend.Cursors.AddCursor(Color.Magenta);
			level.Value = new Values.Double(1);
			Thread.Sleep(100);
			Bitmap bmp = trend.Paint();
			// The value's text sits above the paper, left of the cursor's top end.
			Rectangle cursorTop = HostedTrend.Find(bmp, Color.Magenta, new Rectangle(0, 0, 400, 60));
			// The slot runs from x = 80 to the cursor's left edge, in the 10 rows ending 2 above
			// the bottom of the cursor's upper part.
			Rectangle slot = new Rectangle(80, cursorTop.Bottom - 12, cursorTop.Left - 80, 10);
			int narrow = Text(bmp, slot, trend.BackColor).Left;

			level.Value = new Values.Double(1000);
			Thread.Sleep(1200);
			trend.Paint(bmp, false);
			// The text ends at the cursor, so 1000.0, wider than 1.0, must start more than 10
			// pixels further left.
			Assert.True(Text(bmp, slot, trend.BackColor).Left < narrow - 10);
			// Narrower again, no part of the wider text remains: the slot shows what a full paint shows.
			level.Value = new Values.Double(1);
			Thread.Sleep(1200);
			trend.Paint(bmp, false);
			// The partial repaint must match a fresh full paint, which holds only if the wider
			// text was erased.
			Assert.Equal(Text(trend.Paint(), slot, trend.BackColor).Left, Text(bmp, slot, trend.BackColor).Left);
		}

		// Bounds of the pixels in an area that are not the background
		static Rectangle Text(Bitmap Bmp, Rectangle Area, Color Back)
		{
			// Starting at Area.Right, a slot of pure background gives a zero-width rectangle at
			// its right edge; otherwise the leftmost differing column becomes the left edge.
			int left = Area.Right;
			for (int x = Area.Left; x < Area.Right; x++)
				for (int y = Area.Top; y < Area.Bottom; y++)
					if (Bmp.GetPixel(x, y).ToArgb() != Back.ToArgb() && x < left)
						left = x;
			return Rectangle.FromLTRB(left, Area.Top, Area.Right, Area.Bottom);
		}
	}
}
