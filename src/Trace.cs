using System;
using System.ComponentModel;
using System.Drawing;
using CyveDex.Values;
using CyveDex.Channels;

namespace CyveDex.Controls
{
	/// <summary>
	/// A single Trace for display in the Trend Display
	/// </summary>
	[DefaultProperty("Value")]
	[TypeConverter(typeof(Controls.ObjectTypeConverter))]
	public class Trace : SubObjectBase
	{
		/// <summary>
		/// Creates a new Trace with the standard properties.
		/// </summary>
		public Trace()
		{
			Initialise(Color.Red, TraceRangeSources.LeftScale);
		}

		/// <summary>
		/// Creates a new Trace with the specified line color and range source.
		/// </summary>
		/// <param name="LineColor">Color for the line</param>
		/// <param name="RangeSource">Source of the minimum and range values</param>
		public Trace(Color LineColor, TraceRangeSources RangeSource)
		{
			Initialise(LineColor, RangeSource);
		}

		/// <summary>
		/// Creates a new Trace with the specified line color.
		/// </summary>
		/// <param name="LineColor">Color for the line</param>
		public Trace(Color LineColor)
		{
			Initialise(LineColor, TraceRangeSources.LeftScale);
		}

		/// <summary>
		/// Sets the proerties to their startup values
		/// </summary>
		/// <param name="Clr">Initial line color</param>
		/// <param name="RangeSrc">Initial range source</param>
		private void Initialise(Color Clr, TraceRangeSources RangeSrc)
		{
			visible = true;
			lineColor = Clr;
			width = 1;
			value = (double)0;
			minimum = 0;
			maximum = 100;
			sourceChannel = null;
			destinationChannel = null;
			source = "";
			destination = "";
			autoReturn = false;
			defaultValue = 0;
			rangeSource = RangeSrc;
			srcHdlr = new CyveDex.Channels.ValueChangedEventHandler(OnValueChanged);
			propertyHdlr = new PropertyChangedEventHandler(OnSourcePropertyChanged);
			krtValue = Values.Values.NotConnected;
			lastY = 0;
			// Both buffers hold one sample per slot of the Trend's time ring, and every index
			// computation below wraps at its size.
			data = new double[Trend.MAX_DATA_VALUES];
			point = new int[Trend.MAX_DATA_VALUES];
			// A point of -1 marks an empty slot; Draw stops at the first one it meets.
			for (int i = 0; i < Trend.MAX_DATA_VALUES; i++)
				point[i] = -1;
		}

		// Visible
		private bool visible;

		/// <summary>
		/// Sets or gets whether the Trace is visible
		/// </summary>
		[DefaultValue(true)]
		[Category("Trace")]
		[Description("Gets or sets whether the Trace is visible")]
		public bool Visible
		{
			get {return visible;}
			set 
			{
				if (visible != value)
				{
					visible = value;
					OnPropertyChanged("Visible");
				}
			}
		}

		// lineColor
		private Color lineColor;

		/// <summary>
		/// Sets or gets the color of the Trace line
		/// </summary>
		[Category("Trace")]
		[Description("Gets or sets the color of the Trace line")]
		public Color LineColor
		{
			get {return lineColor;}
			set 
			{
				if (lineColor != value)
				{
					lineColor = value;
					OnPropertyChanged("LineColor");
				}
			}
		}

		/// <summary>
		/// Used by the visual container to determine if the property should be stored
		/// </summary>
		private bool ShouldSerializeLineColor()
		{
			return lineColor != Color.Red;
		}

		/// <summary>
		/// Used by the visual container to reset to the default value
		/// </summary>
		public void ResetLineColor()
		{
			lineColor = Color.Red;
		}

		// width
		private int width;

		/// <summary>
		/// Sets or gets the width of the Trace line in pixels
		/// </summary>
		[DefaultValue(1)]
		[Category("Trace")]
		[Description("Gets or sets the width of the Trace line in pixels")]
		public int Width 
		{
			get {return width;}
			set 
			{
				if (width != value)
				{
					width = value;
					OnPropertyChanged("Width");
				}
			}
		}

		// Value
		private Object value;
		private Value krtValue;

		/// <summary>
		/// Sets or gets the current Value
		/// </summary>
		[Category("Trace")]
		[Description("Gets or sets the current Value")]
		public Object Value
		{
			get {return this.value;}
			set
			{
				// Compares references, so a boxed number equal to the current one still counts as
				// a change.
				if (this.value != value)
				{
					this.value = value;
					Value krtVal = value as Values.Double;
					if (krtVal == null)
					{
						try
						{
							krtVal = new Values.Double(Convert.ToDouble(value));
						}
						catch (Exception )
						{
						}
					}
					if (krtVal == null)
					{
						krtVal = Values.Values.TypeMismatch;
					}

					// The destination is written only when the converted value differs from the
					// last one, so repeated equal values are not passed on.
					if (krtVal.CompareTo(krtValue) != 0)
					{
						krtValue = krtVal;
						if (destinationChannel != null)
							destinationChannel.Value = krtValue;
					}
					// Raised on every reference change, even when the converted value and
					// destination stay the same.
					OnPropertyChanged("Value");
				}
			}
		}

		/// <summary>
		/// Used by the visual container to determine if the property should be stored
		/// </summary>
		private bool ShouldSerializeValue()
		{
			return false;
		}

		// Minimum
		private double minimum;

		/// <summary>
		/// Sets or gets the Minimum value that will be visible on the display
		/// </summary>
		[DefaultValue(0d)]
		[Category("Trace")]
		[Description("Gets or sets the Minimum value that will be visible on the display")]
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

		// Maximum
		private double maximum;

		/// <summary>
		/// Sets or gets the Maximum value that will be visible on the display
		/// </summary>
		[DefaultValue(100d)]
		[Category("Trace")]
		[Description("Gets or sets the Maximum value that will be visible on the display")]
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

		// SourceChannel
		private IChannel sourceChannel;
		private ValueChangedEventHandler srcHdlr;
		private PropertyChangedEventHandler propertyHdlr;

		/// <summary>
		/// Sets or gets the object that is the Source of the Trace's Value
		/// </summary>
		[Category("Trace")]
		[Description("Gets or sets the object that is the Source of the Trace's Value")]
		public IChannel SourceChannel
		{
			get {return sourceChannel;}
			set 
			{
				if (sourceChannel != value)
				{
					if (sourceChannel != null)
					{
						// Unhooks both handlers from the old channel before switching, so a
						// replaced channel no longer drives this trace.
						sourceChannel.ValueChanged -= srcHdlr;
                        sourceChannel.PropertyChanged -= propertyHdlr;
					}
					sourceChannel = value;
					if (sourceChannel != null)
					{
						sourceChannel.ValueChanged += srcHdlr;
						sourceChannel.PropertyChanged += propertyHdlr;
						// Takes the new channel's current value at once instead of waiting for its
						// next change.
						Value = sourceChannel.Value;
					}
					OnPropertyChanged("SourceChannel");
				}
			}
		}

		/// <summary>
		/// Used by the visual container to determine if the property should be stored
		/// </summary>
		private bool ShouldSerializeSourceChannel()
		{
			return false;
		}

		// DestinationChannel
		private IChannel destinationChannel;

		/// <summary>
		/// Sets or gets the object that is the Destination for the Trace's Value
		/// </summary>
		[Category("Trace")]
		[Description("Gets or sets the object that is the Destination for the Trace's Value")]
		public IChannel DestinationChannel
		{
			get {return destinationChannel;}
			set 
			{
				if (value != destinationChannel)
				{
					destinationChannel = value;
					if (destinationChannel != null)
						destinationChannel.Value = krtValue;
					OnPropertyChanged("DestinationChannel");
				}
			}
		}

		/// <summary>
		/// Used by the visual container to determine if the property should be stored
		/// </summary>
		private bool ShouldSerializeDestinationChannel()
		{
			return false;
		}

		// Source
		private string source;

		/// <summary>
		/// Sets or gets the name of the object to be the Source
		/// </summary>
		[DefaultValue("")]
		[Category("Trace")]
		[Description("Gets or sets the name of the object to be the Source")]
		public string Source
		{
			get {return source;}
			set 
			{
				if (source != value)
				{
					source = value;
					OnPropertyChanged("Source");
				}
				// Runs even when the name is unchanged, so setting the same name again repeats the
				// lookup; an unknown name gives a null channel.
				SourceChannel = OnObjectSearch(source) as IChannel;
			}
		}

		// Destination
		private string destination;

		/// <summary>
		/// Sets or gets the name of the object to be the Destination
		/// </summary>
		[DefaultValue("")]
		[Category("Trace")]
		[Description("Gets or sets the name of the object to be the Destination")]
		public string Destination
		{
			get {return destination;}
			set 
			{
				if (destination != value)
				{
					destination = value;
					OnPropertyChanged("Destination");
				}
				DestinationChannel = OnObjectSearch(destination) as IChannel;
			}
		}

		// AutoReturn
		private bool autoReturn;

		/// <summary>
		/// Sets or gets whether the Trace reverts to its DefaultValue after dragging.
		/// </summary>
		[DefaultValue(false)]
		[Category("Trace")]
		[Description("Gets or sets whether the Trace reverts to its DefaultValue after dragging.")]
		public bool AutoReturn 
		{
			get {return autoReturn;}
			set 
			{
				if (autoReturn != value)
				{
					autoReturn = value;
					OnPropertyChanged("AutoReturn");
				}
			}
		}

		// DefaultValue
		private double defaultValue;

		/// <summary>
		/// Sets or gets the Default Value
		/// </summary>
		[DefaultValue(0d)]
		[Category("Trace")]
		[Description("Gets or sets the Default Value")]
		public double DefaultValue
		{
			get {return defaultValue;}
			set 
			{
				if (defaultValue != value)
				{
					defaultValue = value;
					OnPropertyChanged("DefaultValue");
				}
			}
		}

		// AutoRescale
		private bool autoRescale = false;

		/// <summary>
		/// Sets or gets whether the Trace rescales its data when the Minimum/Maximum changes.
		/// </summary>
		[DefaultValue(false)]
		[Category("Trace")]
		[Description("Gets or sets whether the Trace rescales its data when the Minimum/Maximum changes.")]
		public bool AutoRescale
		{
			get {return autoRescale;}
			set 
			{
				if (autoRescale != value)
				{
					autoRescale = value;
					OnPropertyChanged("AutoRescale");
				}
			}
		}

		// RangeSource
		private TraceRangeSources rangeSource;

		/// <summary>
		/// Sets or gets the source of the Minimum and Maximum values displayed by the Trace
		/// </summary>
		[DefaultValue(TraceRangeSources.LeftScale)]
		[Category("Trace")]
		[Description("Gets or sets the source of the Minimum and Maximum values displayed by the Trace")]
		public TraceRangeSources RangeSource
		{
			get {return rangeSource;}
			set 
			{
				if (rangeSource != value)
				{
					rangeSource = value;
					OnPropertyChanged("RangeSource");
				}
			}
		}

		// ----------------------------------------------------------------------

		// Drawing points
		private int noOfDrawingPoints = -1;
		private Point[] drawingPoints;

		// lastY
		private int lastY;

		// Data
		int[] point;
		double[] data;

		// last_minimum
		double last_minimum = -1;

		// last_range
		double last_range = -1;

		/// <summary>
		/// Draws the Trace
		/// </summary>
		/// <param name="g">Graphics object to drwa into</param>
		/// <param name="Offset">Point in the Values buffer at which the right-most Value is stored</param>
		/// <param name="StartPoint">Index (from the right) at which to start drawing Traces</param>
		/// <param name="NoOfPoints">Number of Traces to draw</param>
		/// <param name="RectRight">X-ordinate of the right-most point of the Trace area</param>
		protected internal void Draw(Graphics g, int Offset, int StartPoint, int NoOfPoints, int RectRight)
		{
			if (!visible) return;

			int i;
			int ThisOffset = Offset;
			if (NoOfPoints != noOfDrawingPoints)
			{
				noOfDrawingPoints = NoOfPoints;
				drawingPoints = new Point[noOfDrawingPoints];
			}
			Point[] pts = drawingPoints;

			for (i = 0; i < NoOfPoints; i++)
			{
				// Walks the ring backwards from Offset and wraps from 0 to its last index.
				if (ThisOffset < 0) ThisOffset = Trend.MAX_DATA_VALUES - 1;
				// X runs right to left, one pixel per sample, shifted by StartPoint.
				pts[i].X = RectRight - i - 1 + StartPoint;
				pts[i].Y = point[ThisOffset--];
				// Drawing stops at the first empty slot, so only the history since the last reset
				// is drawn.
				if (pts[i].Y == -1) break;
			}

			// Trims the array to the points found, since DrawLines draws every entry it is given.
			if (i != NoOfPoints)
			{
				Point[] newPts = new Point [i];
				for (int p = 0; p < i; p++)
					newPts[p] = pts[p];
				pts = newPts;
			}
			
			// At least three points are needed before a line is drawn.
			if (i > 2)
			{
				Pen LinePen = new Pen(lineColor, width);
				g.DrawLines(LinePen, pts);
				LinePen.Dispose();
			}
		}

		/// <summary>
		/// Resets the Value buffers to -1
		/// </summary>
		/// <param name="NoOfPixels">Number of pixels on the display</param>
		/// <param name="RectBottom">Y-ordinate of the bottom of the Values area</param>
		protected internal void ResetData(int NoOfPixels, int RectBottom)
		{
			for (int i = 0; i < Trend.MAX_DATA_VALUES; i++)
				point[i] = -1;
		}


		/// <summary>
		/// Updates the pixel values for the Trace
		/// </summary>
		/// <param name="ValueIndex">index within the Values buffer at which to store the next Value</param>
		/// <param name="yPtOffset">Pixel at which a Value of 0 would be drawn</param>
		/// <param name="yPtScale">Number of pixels which gives a difference of 1 Value</param>
		/// <param name="ScrollAmount">Number of pixels since the last drawing update</param>
		/// <param name="NoOfPixels">Number of pixels on the display</param>
		/// <param name="LeftScale">Reference to the Left Scale</param>
		/// <param name="RightScale">Reference to the Right Scale</param>
		protected internal void UpdateValues(long ValueIndex, 
			int yPtOffset, double yPtScale, long ScrollAmount, int NoOfPixels,
			Scale LeftScale, Scale RightScale)
		{
			// No samples are stored while the source has never given a value, so the buffers keep
			// their old contents.
			if (krtValue == Values.Values.NotConnected)
				return;

			double d, val;
			int yPt;
			double diff, delta;
			double ydiff, ydelta;
			double yd, range;
			int i;

			GetRange(LeftScale, RightScale, out yd, out range);

			if (autoRescale)
			{
				// Rebuilds the pixel values of the stored samples only when the range has moved;
				// last_minimum and last_range start at -1 so the first pass always rebuilds. Empty
				// slots (-1) stay empty.
				if (yd != last_minimum || range != last_range)
				{
					for (i = 0; i < data.Length; i++)
					{
						if (point[i] == -1)
							continue;
						val = data[i];
						// Example: val 75, minimum 50, range 100 gives d 0.25, so the point is
						// yPtScale/4 pixels above yPtOffset. A zero range gives an infinite or NaN
						// d. A stored NaN (TypeMismatch) stays just below the paper, as when sampled.
						d = Fraction(val, yd, range);
						point[i] = (int)(yPtOffset - yPtScale * d);
					}
					last_minimum = yd;
					last_range = range;
				}
			}
			
			// Non-double values such as TypeMismatch are kept as NaN in the data buffer.
			val = (krtValue is Values.Double) ? ((Values.Double)krtValue).ToDouble() : double.NaN;

			d = Fraction(val, yd, range);

			int NextValueIndex = (int)((ValueIndex + 1) % Trend.MAX_DATA_VALUES);
			yPt = (int)(yPtOffset - yPtScale * d);

			// When the chart has scrolled more than one pixel, the gap is filled by straight
			// interpolation from the previous sample. A scroll of the whole width or more, or one
			// after an empty slot, fills nothing, leaving only the new sample in the newest column.
			if (ScrollAmount > 1 && ScrollAmount < NoOfPixels && point[ValueIndex] != -1)
			{
				// Reads the previous sample at ValueIndex; a NaN there makes every filled value
				// NaN.
				double oldVal = data[ValueIndex];
				diff = val - oldVal;
				delta = diff / ScrollAmount;

				ydiff = yPt - lastY;
				// Example: lastY 40, yPt 60, ScrollAmount 4 gives ydelta 5 and filled points 45,
				// 50, 55 before 60 is stored.
				ydelta = ydiff / ScrollAmount;
				for (i = 1; i < ScrollAmount; i++)
				{
					data[NextValueIndex] = oldVal + delta * i;
					point[NextValueIndex] = lastY + (int)(ydelta * i);
					NextValueIndex = (NextValueIndex + 1) % Trend.MAX_DATA_VALUES;
				}
			}
			else if (ScrollAmount > 1)
				NextValueIndex = (int)((ValueIndex + ScrollAmount) % Trend.MAX_DATA_VALUES);

			// The new sample goes one step after the filled gap, and lastY keeps its pixel for the
			// next interpolation.
			data[NextValueIndex] = val;
			point[NextValueIndex] = yPt;
			lastY = yPt;
		}

		/// <summary>
		/// Returns the fraction of Range that Val lies above Min; a value that is not a number lies
		/// just below the paper
		/// </summary>
		private static double Fraction(double Val, double Min, double Range)
		{
			if ((!double.IsInfinity(Val)) && (!double.IsNaN(Val)))
				return (Val-Min)/Range;
			return -0.02;
		}

		/// <summary>
		/// Gets the range defined by the RangeSource property from the various sources.
		/// </summary>
		/// <param name="LeftScale">Reference to the left scale</param>
		/// <param name="RightScale">Reference to the right scale</param>
		/// <param name="Min">Value at which the Trace would be off the bottom of the display</param>
		/// <param name="Range">Maximum - Minimum</param>
		private void GetRange(Scale LeftScale, Scale RightScale, out double Min, out double Range)
		{
			switch (rangeSource)
			{
				case TraceRangeSources.LeftScale:
				{
					Min = LeftScale.Minimum;
					Range = LeftScale.Maximum - Min;
					break;
				}
				case TraceRangeSources.RightScale:
				{
					Min = RightScale.Minimum;
					Range = RightScale.Maximum - Min;
					break;
				}
				case TraceRangeSources.Source:
				{
					// A source without Minimum and Maximum falls back to this trace's own Minimum
					// and Maximum.
					if (sourceChannel is INumericChannel)
					{
						INumericChannel chan = sourceChannel as INumericChannel;
						Min = chan.Minimum;
						Range = chan.Maximum - Min;
					}
					else
					{
						Min = minimum;
						Range = maximum - minimum;
					}
					break;
				}
				default:
				{
					Min = minimum;
					Range = maximum - minimum;
					break;
				}
			}
		}

		/// <summary>
		/// Returns the stored value at a particular location
		/// </summary>
		/// <param name="Offset">Required ValueIndex</param>
		/// <returns>Stored value</returns>
		public double GetPastValue(long Offset)
		{
			// Any index outside the ring gives NaN.
			if (Offset >= 0 && Offset < Trend.MAX_DATA_VALUES)
				return data[Offset];
			return double.NaN;
		}

		/// <summary>
		/// Returns the stored value at a particular location as a string
		/// </summary>
		/// <param name="Offset">Required ValueIndex</param>
		/// <returns>Stored value as a string formatted according to the source's format specifier</returns>
		public string GetPastValueString(long Offset)
		{
			if (Offset >= 0 && Offset < Trend.MAX_DATA_VALUES)
			{
				INumericChannel chan = sourceChannel as INumericChannel;
				if (chan == null)
					return data[Offset].ToString();
				// Uses the source channel's numeric format when it has one.
				return data[Offset].ToString(chan.Format);
			}
			return double.NaN.ToString();
		}

		/// <summary>
		/// Sets a Trace value from a number between 0 and 1 as indicated by the current
		/// position of the Trace within the Minimum / Maximum range
		/// </summary>
		/// <param name="Fraction">Fraction of the Minimum / Maximum range</param>
		/// <param name="LeftScale">Reference to the left scale</param>
		/// <param name="RightScale">Reference to the right scale</param>
		public void SetValueFromFraction(double Fraction, Scale LeftScale, Scale RightScale)
		{
			double Min, Range;
			GetRange(LeftScale, RightScale, out Min, out Range);
			// Example: fraction 0.5 on a 0 to 100 range sets the value to 50; this goes through
			// Value, so the destination is updated too.
			Value = new Values.Double(Fraction * Range + Min);
		}

		// Event handler for the ValueChanged event on th enSource
		private void OnValueChanged(IChannel sender, Values.Value newValue)
		{
			Value = newValue;
		}

		// Event handler for the change event called when the source component receives a property change event
		private void OnSourcePropertyChanged(object sender, PropertyChangedEventArgs e) 
		{
			// Pass on to the SourceChannel property, but exlude events caused by changes ot the actual source
			// property...
			if (e.PropertyName != "Value")
				OnPropertyChanged("SourceChannel");
		}

		/// <summary>
		/// Called when the collection is connected to its chennel objects
		/// Sets the Source and Destination objects based on the Source and Destination property values
		/// </summary>
		public override void Connect()
		{
			// Empty names are skipped, so a channel set directly survives Connect.
			if (source != "")
				SourceChannel = OnObjectSearch(source) as IChannel;
			if (destination != "")
				DestinationChannel = OnObjectSearch(destination) as IChannel;
		}

		/// <summary>
		/// Called when the collection is disconnected from its chennel objects
		/// Sets the Source and Destination objects to null, so disconnecting from underlying objects
		/// </summary>
		public override void Disconnect()
		{
			if (sourceChannel != null)
				SourceChannel = null;
			if (destinationChannel != null)
				DestinationChannel = null;
		}
	}
}
