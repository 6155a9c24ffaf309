using System.Drawing;
using System.Threading;
using CyveDex.Controls;
using CyveDex.Values;
using Stubs;
using Xunit;

namespace CyveDex.Controls.Tests
{
	public class TrendTests
	{
		// Paints the whole Trend into a bitmap, as a paint from the system does
		static Bitmap Paint(Trend T)
		{
			Bitmap bmp = new Bitmap(T.Width, T.Height);
			using (Graphics g = Graphics.FromImage(bmp))
				T.Repaint(true, g);
			return bmp;
		}

		// Rows and columns of the pixels in the given colour, as min/max bounds
		static Rectangle Find(Bitmap Bmp, Color C)
		{
			int left = int.MaxValue, top = int.MaxValue, right = -1, bottom = -1;
			for (int x = 0; x < Bmp.Width; x++)
				for (int y = 0; y < Bmp.Height; y++)
					if (Bmp.GetPixel(x, y).ToArgb() == C.ToArgb())
					{
						left = System.Math.Min(left, x);
						right = System.Math.Max(right, x);
						top = System.Math.Min(top, y);
						bottom = System.Math.Max(bottom, y);
					}
			return right < 0 ? Rectangle.Empty : Rectangle.FromLTRB(left, top, right + 1, bottom + 1);
		}

		[Fact]
		public void TraceScrollsItsSampledValuesAcrossThePaper()
		{
			Trend trend = new Trend();
			trend.Size = new Size(400, 200);
			NumericChannel level = new NumericChannel(0, 100, "0.0", "Level");
			trend.Traces[0].SourceChannel = level;
			Paint(trend).Dispose();

			level.Value = new Values.Double(20);
			Thread.Sleep(500);
			level.Value = new Values.Double(80);
			Thread.Sleep(500);
			Bitmap bmp = Paint(trend);

			Rectangle red = Find(bmp, Color.Red);
			Assert.True(red.Height > 40, "both values drawn: " + red);
			// The newest value (80) is at the right, and higher than the older one.
			int rightmost = red.Right - 1;
			int yNewest = -1;
			for (int y = 0; y < bmp.Height; y++)
				if (bmp.GetPixel(rightmost, y).ToArgb() == Color.Red.ToArgb())
					yNewest = y;
			Assert.True(yNewest < red.Top + 5, "newest value at the top right");
			trend.Dispose();
		}
	}
}
