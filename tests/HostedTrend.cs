using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using CyveDex.Controls;
using Stubs;
using Xunit;

// libgdiplus under Mono may not be drawn into from two threads at once
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CyveDex.Controls.Tests
{
	/// <summary>
	/// A Trend of 400x200 as a form holds it, with the paints and mouse calls the form would make.
	/// Its display area is (40, 40, 320, 120): the border takes 0.1 of the width.
	/// </summary>
	public class HostedTrend : Trend
	{
		/// <summary>
		/// A point in the right scale margin, half way down
		/// </summary>
		public static readonly Point RightMargin = new Point(358, 100);

		public HostedTrend()
		{
			Size = new Size(400, 200);
		}

		/// <summary>
		/// Paints into a new bitmap, as a paint asked for by the system does
		/// </summary>
		public Bitmap Paint()
		{
			Bitmap bmp = new Bitmap(Width, Height);
			Paint(bmp, true);
			return bmp;
		}

		/// <summary>
		/// Paints into a bitmap, in full or as a queued partial repaint
		/// </summary>
		public void Paint(Bitmap Bmp, bool FullRedraw)
		{
			using (Graphics g = Graphics.FromImage(Bmp))
				Repaint(FullRedraw, g);
		}

		/// <summary>
		/// Lays the Trend out, then lets trace 0 sample a source holding Value for the given time
		/// </summary>
		public void Sample(double Value, int Milliseconds)
		{
			Traces[0].SourceChannel = new NumericChannel(0, 100, "0.0", "Level");
			Paint().Dispose();
			Traces[0].SourceChannel.Value = new Values.Double(Value);
			Thread.Sleep(Milliseconds);
		}

		public void Press(int X, int Y)
		{
			OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, X, Y, 0));
		}

		public void Drag(int X, int Y)
		{
			OnMouseMove(new MouseEventArgs(MouseButtons.Left, 0, X, Y, 0));
		}

		public void Release(int X, int Y)
		{
			OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, X, Y, 0));
		}

		/// <summary>
		/// Bounds of the pixels of a colour within an area, or an empty rectangle
		/// </summary>
		public static Rectangle Find(Bitmap Bmp, Color C, Rectangle Area)
		{
			int left = int.MaxValue, top = int.MaxValue, right = -1, bottom = -1;
			for (int x = Area.Left; x < Area.Right; x++)
				for (int y = Area.Top; y < Area.Bottom; y++)
					if (Bmp.GetPixel(x, y).ToArgb() == C.ToArgb())
					{
						left = System.Math.Min(left, x);
						right = System.Math.Max(right, x);
						top = System.Math.Min(top, y);
						bottom = System.Math.Max(bottom, y);
					}
			return right < 0 ? Rectangle.Empty : Rectangle.FromLTRB(left, top, right + 1, bottom + 1);
		}

		public static Rectangle Find(Bitmap Bmp, Color C)
		{
			return Find(Bmp, C, new Rectangle(0, 0, Bmp.Width, Bmp.Height));
		}

		/// <summary>
		/// Columns 200 to 202, mid paper: a grid mark, drawn over the baseline, takes one of them at most
		/// </summary>
		public static readonly Rectangle MidPaper = new Rectangle(200, 0, 3, 200);

		/// <summary>
		/// Top and bottom rows of the paper of a painted Trend with no trace in MidPaper: the grid
		/// line of the left scale's Maximum is its top, the baseline its bottom
		/// </summary>
		public static void Paper(Bitmap Bmp, out int Top, out int Bottom)
		{
			Top = Find(Bmp, Color.SteelBlue, MidPaper).Top;
			Bottom = Find(Bmp, Color.Black, MidPaper).Top;
		}
	}
}
