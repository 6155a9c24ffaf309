using System.Drawing;
using System.Windows.Forms;
using CyveDex.Controls;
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
		/// Top and bottom rows of the paper, read from column 200 of a painted Trend with no trace
		/// there: the grid line of the left scale's Maximum is its top, the baseline its bottom
		/// </summary>
		public static void Paper(Bitmap Bmp, out int Top, out int Bottom)
		{
			Top = Find(Bmp, Color.SteelBlue, new Rectangle(200, 0, 1, Bmp.Height)).Top;
			Bottom = Find(Bmp, Color.Black, new Rectangle(200, 0, 1, Bmp.Height)).Top;
		}
	}
}
