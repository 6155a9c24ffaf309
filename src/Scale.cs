using System;
using System.ComponentModel;
using System.Drawing;

namespace CyveDex.Controls
{
	/// <summary>
	/// Sides of the scale on which marks are drawn
	/// </summary>
	public enum ScaleMarkPositions
	{
		/// <summary>
		/// Marks sit on the left side of the scale
		/// </summary>
		Left = 0,
		/// <summary>
		/// Marks sit on the right side of the scale
		/// </summary>
		Right = 1
	}

	/// <summary>
	/// Directions in which a scale is drawn
	/// </summary>
	public enum ScaleOrientations
	{
		/// <summary>
		/// Minimum at the bottom, Maximum at the top
		/// </summary>
		Vertical = 0
	}

	/// <summary>
	/// A value scale drawn beside the Trend's paper, with major marks labelled by their values
	/// and minor marks between them
	/// </summary>
	[TypeConverter(typeof(ExpandableObjectConverter))]
	public class Scale : SubObjectBase
	{
		private const int MAJOR_MARK_LENGTH = 6;
		private const int MINOR_MARK_LENGTH = 3;

		private bool enabled;
		private double minimum;
		private double maximum;
		private Color color;
		private double majorMarksStart;
		private double majorMarksRepeat;
		private int minorMarksDivisions;
		private ScaleMarkPositions majorMarksPosition;
		private ScaleMarkPositions minorMarksPosition;

		/// <summary>
		/// Creates a scale with its marks on the left
		/// </summary>
		/// <param name="Enabled">1 to start enabled, 0 to start disabled</param>
		public Scale(int Enabled)
		{
			Initialise(Enabled, ScaleMarkPositions.Left, ScaleMarkPositions.Left);
		}

		/// <summary>
		/// Creates a scale with its marks on the given sides
		/// </summary>
		/// <param name="Enabled">1 to start enabled, 0 to start disabled</param>
		/// <param name="MajorMarksPosition">Side of the major marks</param>
		/// <param name="MinorMarksPosition">Side of the minor marks</param>
		public Scale(int Enabled, ScaleMarkPositions MajorMarksPosition, ScaleMarkPositions MinorMarksPosition)
		{
			Initialise(Enabled, MajorMarksPosition, MinorMarksPosition);
		}

		private void Initialise(int Enabled, ScaleMarkPositions MajorPos, ScaleMarkPositions MinorPos)
		{
			enabled = Enabled != 0;
			minimum = 0;
			maximum = 100;
			color = Color.Black;
			majorMarksStart = 0;
			majorMarksRepeat = 20;
			minorMarksDivisions = 4;
			majorMarksPosition = MajorPos;
			minorMarksPosition = MinorPos;
		}

		/// <summary>
		/// Sets or gets whether the scale is shown
		/// </summary>
		[Category("Scale")]
		[Description("Gets or sets whether the Scale is shown")]
		public bool Enabled
		{
			get {return enabled;}
			set
			{
				if (enabled != value)
				{
					enabled = value;
					OnPropertyChanged("Enabled");
				}
			}
		}

		/// <summary>
		/// Sets or gets the value at the bottom of the scale
		/// </summary>
		[DefaultValue(0d)]
		[Category("Scale")]
		[Description("Gets or sets the value at the bottom of the Scale")]
		public double Minimum
		{
			get {return minimum;}
			set
			{
				if (minimum != value)
				{
					minimum = value;
					OnPropertyChanged("Minimum");
				}
			}
		}

		/// <summary>
		/// Sets or gets the value at the top of the scale
		/// </summary>
		[DefaultValue(100d)]
		[Category("Scale")]
		[Description("Gets or sets the value at the top of the Scale")]
		public double Maximum
		{
			get {return maximum;}
			set
			{
				if (maximum != value)
				{
					maximum = value;
					OnPropertyChanged("Maximum");
				}
			}
		}

		/// <summary>
		/// Sets or gets the color of the scale's line, marks and labels
		/// </summary>
		[Category("Scale")]
		[Description("Gets or sets the color of the Scale")]
		public Color Color
		{
			get {return color;}
			set
			{
				if (color != value)
				{
					color = value;
					OnPropertyChanged("Color");
				}
			}
		}

		/// <summary>
		/// Used by the visual container to determine if the property should be stored
		/// </summary>
		private bool ShouldSerializeColor()
		{
			return color != Color.Black;
		}

		/// <summary>
		/// Used by the visual container to reset to the default value
		/// </summary>
		public void ResetColor()
		{
			color = Color.Black;
		}

		/// <summary>
		/// Sets or gets a value at which a major mark sits
		/// </summary>
		[DefaultValue(0d)]
		[Category("Scale")]
		[Description("Gets or sets a value at which a major mark sits")]
		public double MajorMarksStart
		{
			get {return majorMarksStart;}
			set
			{
				if (majorMarksStart != value)
				{
					majorMarksStart = value;
					OnPropertyChanged("MajorMarksStart");
				}
			}
		}

		/// <summary>
		/// Sets or gets the difference in value between major marks
		/// </summary>
		[DefaultValue(20d)]
		[Category("Scale")]
		[Description("Gets or sets the difference in value between major marks")]
		public double MajorMarksRepeat
		{
			get {return majorMarksRepeat;}
			set
			{
				if (majorMarksRepeat != value)
				{
					majorMarksRepeat = value;
					OnPropertyChanged("MajorMarksRepeat");
				}
			}
		}

		/// <summary>
		/// Sets or gets the number of steps between major marks, divided by minor marks
		/// </summary>
		[DefaultValue(4)]
		[Category("Scale")]
		[Description("Gets or sets the number of steps between major marks, divided by minor marks")]
		public int MinorMarksDivisions
		{
			get {return minorMarksDivisions;}
			set
			{
				if (minorMarksDivisions != value)
				{
					minorMarksDivisions = value;
					OnPropertyChanged("MinorMarksDivisions");
				}
			}
		}

		/// <summary>
		/// Draws the scale: its line, major marks with their values and the minor marks between
		/// </summary>
		/// <param name="g">Graphics object to draw into</param>
		/// <param name="r">Rectangle of the scale: Minimum at its bottom, Maximum at its top</param>
		/// <param name="o">Direction of the scale</param>
		/// <param name="f">Font of the labels</param>
		/// <param name="offset">Pixels between the rectangle's edge and the marks</param>
		public void Draw(Graphics g, Rectangle r, ScaleOrientations o, Font f, int offset)
		{
			Pen pen = new Pen(color, 1);
			Brush brush = new SolidBrush(color);
			int majorX = MarkX(r, majorMarksPosition, offset);
			int minorX = MarkX(r, minorMarksPosition, offset);
			g.DrawLine(pen, majorX, r.Top, majorX, r.Bottom);

			double range = maximum - minimum;
			if (range != 0 && majorMarksRepeat > 0)
			{
				int divisions = minorMarksDivisions > 0 ? minorMarksDivisions : 1;
				StringFormat sf = new StringFormat();
				sf.LineAlignment = StringAlignment.Center;
				sf.Alignment = majorMarksPosition == ScaleMarkPositions.Left ? StringAlignment.Near : StringAlignment.Far;
				// The first major value at or below Minimum, so that every step below is counted
				// from a major mark.
				double first = majorMarksStart - Math.Ceiling((majorMarksStart - minimum) / majorMarksRepeat) * majorMarksRepeat;
				for (int step = 0; ; step++)
				{
					double val = first + step * majorMarksRepeat / divisions;
					if (val > maximum + range * 1.0E-10)
						break;
					if (val < minimum - range * 1.0E-10)
						continue;
					int y = (int)(r.Bottom - r.Height * (val - minimum) / range);
					if (step % divisions == 0)
					{
						g.DrawLine(pen, majorX, y, majorX + MarkDirection(majorMarksPosition) * MAJOR_MARK_LENGTH, y);
						int textX = majorX + MarkDirection(majorMarksPosition) * (MAJOR_MARK_LENGTH + 1);
						g.DrawString(val.ToString("G6"), f, brush, textX, y, sf);
					}
					else
						g.DrawLine(pen, minorX, y, minorX + MarkDirection(minorMarksPosition) * MINOR_MARK_LENGTH, y);
				}
				sf.Dispose();
			}
			brush.Dispose();
			pen.Dispose();
		}

		// X of the edge that marks on this side start from
		private static int MarkX(Rectangle r, ScaleMarkPositions Position, int Offset)
		{
			return Position == ScaleMarkPositions.Left ? r.Left + Offset : r.Right - 1 - Offset;
		}

		// Direction in which marks on this side point into the scale
		private static int MarkDirection(ScaleMarkPositions Position)
		{
			return Position == ScaleMarkPositions.Left ? 1 : -1;
		}
	}
}
