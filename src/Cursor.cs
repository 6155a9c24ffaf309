using System;
using System.Drawing;
using System.ComponentModel;

namespace CyveDex.Controls
{
	/// <summary>
	/// Enumeration for the possible end styles of the cursor, at the top - this is mirrored at the bottom
	/// </summary>
	public enum CursorEndStyles
	{
		/// <summary>
		/// Cursor has no end drawn
		/// </summary>
		None = 0,
		/// <summary>
		/// Cursor is terminated by a horizontal line
		/// </summary>
		Line = 1,
		/// <summary>
		/// Cursor is shaped as a triangle with its apex pointing at the line
		/// </summary>
		Triangle = 2,
		/// <summary>
		/// Cursor is shaped as a diamond
		/// </summary>
		Diamond = 3
	}
	
	/// <summary>
	/// Represents a (horizontal) cursor on the Trend object, indicating, and possibly tracking, 
	/// a position in time
	/// </summary>
	[TypeConverter(typeof(ObjectTypeConverter))]
	[DefaultProperty("TraceIndex")]
	public class Cursor : SubObjectBase
	{
		private bool visible ;
		private Color cursorColor ;
		private int width ;
		private int traceIndex ;
		private double initialPosition ;		
		private CursorEndStyles endStyle ;
		private bool numberVisible ;
		private bool moveable ;
		
		private Rectangle lineRect ;
		private Rectangle topRect ;
		private Rectangle bottomRect ;
		private Rectangle textRect ;
		private Rectangle textRect2 ;
		
		/// <summary>
		/// Measured back from the right edge of the scroll area: 0 is the newest data, larger
		/// values are further into the past.
		/// </summary>
		private int position ;		// In milliseconds
		private int xPosition ;		// Pixel value for drawing purposes
		/// <summary>
		/// The milliseconds per pixel from the last Recalculate. Position and pixel offset convert
		/// through this value.
		/// </summary>
		private int timePerPixel ;

		/// <summary>
		/// These are the text boxes as last drawn, sized to their text. textRect and textRect2 hold
		/// the full-width slots they are placed within.
		/// </summary>
		private Rectangle currentTextRect ;
		private Rectangle currentTextRect2 ;
		
		/// <summary>
		/// Initializes a new instance of the Cursor class
		/// </summary>
		public Cursor()
		{
			this.Initialise( Color.Black ) ;
		}

		/// <summary>
		/// Initializes a new instance of the Cursor class with the specified colour
		/// </summary>
		/// <param name="clr">The colour of the cursor</param>
		public Cursor( Color clr )
		{
			this.Initialise( clr ) ;
		}

		private void Initialise( Color Clr )
		{
			this.visible = true ;
			this.cursorColor = Clr ;
			this.width = 1 ;
			this.initialPosition = 1 ;
			this.endStyle = CursorEndStyles.Diamond ;
			this.numberVisible = true ;
			this.moveable = true ;
			this.traceIndex = 0 ;
			
			this.lineRect = Rectangle.Empty ;
			this.topRect = Rectangle.Empty ;
			this.bottomRect = Rectangle.Empty ;
			this.textRect = Rectangle.Empty ;
			this.textRect2 = Rectangle.Empty ;
			
			this.currentTextRect = Rectangle.Empty ;
			this.currentTextRect2 = Rectangle.Empty ;
			
			// A default of 1 second gives 1000 ms.
			this.position = (int)(this.initialPosition * 1000) ;
			this.xPosition = 0 ;
		}

		/// <summary>
		/// Gets or sets the color of the cursor.
		/// </summary>
		[Category("Cursor")]
		[Description("Gets or sets the color of the Cursor")]
		public Color CursorColor
		{
			get
			{
				return this.cursorColor ;
			}

			set
			{
				if( this.cursorColor != value )
				{
					this.cursorColor = value ;
					this.OnPropertyChanged( "CursorColor" ) ;
				}
			}
		}

		/// <summary>
		/// Black is the default, so it is left out of designer code. This pairs with
		/// ResetCursorColor for the property grid.
		/// </summary>
		private bool ShouldSerializeCursorColor()
		{
			return this.cursorColor != Color.Black ;
		}
		
		/// <summary>
		/// Returns the colour to the default
		/// </summary>
		public void ResetCursorColor()
		{
			this.cursorColor = Color.Black ;
		}

		/// <summary>
		/// Gets or sets whether the cursor is visible
		/// </summary>
		[Category("Cursor")]
		[DefaultValue(true)]
		[Description("Gets or sets whether the Cursor is Visible")]
		public bool Visible
		{
			get
			{
				return this.visible ;
			}

			set
			{
				if( this.visible != value )
				{
					this.visible = value ;
					this.OnPropertyChanged( "Visible" ) ;
				}
			}
		}

		/// <summary>
		/// Gets or sets the offset from the right of the drawing area representing the initial position of the cursor, in seconds.
		/// </summary>
		/// <remarks>Should not exceed TrendRange.</remarks>
		[Category("Cursor")]
		[Description("Gets or sets the initial Position of the cursor in seconds")]
		[DefaultValue(1.0)]
		public double InitialPosition
		{
			get
			{
				return this.initialPosition ;
			}

			set
			{
				if( this.initialPosition != value )
				{
					this.initialPosition = value ;
					// The live position is reset along with the initial value. For example, 2.5 s
					// becomes 2500 ms, and any fraction under 1 ms is dropped.
					this.position = (int)(this.initialPosition * 1000) ;
					this.OnPropertyChanged( "InitialPosition" ) ;
				}
			}
		}

		/// <summary>
		/// Gets or sets the style of the end (top and bottom) of the cursor.
		/// </summary>
		[Category("Cursor")]
		[DefaultValue(CursorEndStyles.Diamond)]
		[Description("Gets or sets the style of the ends of the Cursor")]
		public CursorEndStyles EndStyle
		{
			get
			{
				return this.endStyle ;
			}

			set
			{
				if( this.endStyle != value )
				{
					this.endStyle = value ;
					this.OnPropertyChanged( "EndStyle" ) ;
				}
			}
		}

		/// <summary>
		/// Gets or sets whether the numeric value of the associated Trace should be displayed on the cursor
		/// </summary>
		[Category("Cursor")]
		[DefaultValue(true)]
		[Description("Gets or sets whether the numeric value of the associated Trace is displayed")]
		public bool NumberVisible
		{
			get
			{
				return this.numberVisible ;
			}

			set
			{
				if( this.NumberVisible != value )
				{
					this.numberVisible = value ;
					this.OnPropertyChanged( "NumberVisible" ) ;
				}
			}
		}

		/// <summary>
		/// Gets or sets whether this cursor can be dragged to a new position by the user or not.
		/// </summary>
		[Category("Cursor")]
		[DefaultValue(true)]
		[Description("Gets or sets whether the Cursor can be dragged to a new position.")]
		public bool Moveable
		{
			get
			{
				return this.moveable ;
			}

			set
			{
				if( this.moveable != value )
				{
					this.moveable = value ;
					this.OnPropertyChanged( "Moveable" ) ;
				}
			}
		}

		/// <summary>
		/// The index (zero-based) of the Trace which this cursor is attached to (or -1 if none)
		/// </summary>
		[DefaultValue(0)]
		[Description("Gets or sets the zero-based index of the Trace which this cursor tracks (or -1 if none)")]
		[Category("Cursor")]
		public int TraceIndex
		{
			get
			{
				return this.traceIndex ;
			}

			set
			{
				if( this.traceIndex != value )
				{
					this.traceIndex = value ;
					this.OnPropertyChanged( "TraceIndex" ) ;
				}
			}
		}

		/// <summary>
		/// Gets or sets the number of pixels wide for the cursor line.
		/// </summary>
		[DefaultValue(1)]
		[Category("Cursor")]
		[Description("Gets or sets the width of the Cursor in pixels")]
		public int Width
		{
			get
			{
				return this.width ;
			}

			set
			{
				if( this.width != value )
				{
					this.width = value ;
					this.OnPropertyChanged( "Width" ) ;
				}
			}
		}

		/// <summary>
		/// Draws the cursors represented by the object
		/// </summary>
		/// <param name="g">Graphics object to draw to</param>
		/// <param name="FullRedraw">True to redraw the whole Trend; False to only draw newly-added values</param>
		/// <param name="ScrollRectRight">Right of the scroll region</param>
		/// <param name="Traces">The TraceCollection to fetch the values from</param>
		/// <param name="ValueIndex">The ValueIndex of the last value in the TraceCollection</param>
		/// <param name="BackBrush">Brush to erase cursor text box with</param>
		protected internal void Draw( Graphics g, bool FullRedraw, int ScrollRectRight, TraceCollection Traces, long ValueIndex, Brush BackBrush )
		{
			if( !this.visible )
			{
				return ;
			}
			
			if( FullRedraw ) 
			{
				// The line and end shapes are drawn only on a full redraw. An incremental update
				// redraws just the text, which changes as new values arrive.
				SolidBrush sb = new SolidBrush( this.cursorColor ) ;
				
				g.FillRectangle( sb, this.lineRect ) ;

				Rectangle rect ;
				Point[] points, points2 ;
				switch( this.endStyle )
				{
					case CursorEndStyles.Line:
						rect = this.topRect ;
						// The Line style draws a bar width pixels thick along the bottom of the
						// top area. The same bar is drawn at the top of the bottom area.
						rect.Y = rect.Bottom - this.width ;
						rect.Height = this.width ;
						g.FillRectangle( sb, rect ) ;
						rect.Y = this.bottomRect.Y ;
						g.FillRectangle( sb, rect ) ;
						break ;
					case CursorEndStyles.Triangle:
						points = new Point[3] ;
						// The triangle base sits 6 px above the line, with its apex at the line's
						// x position and the bottom edge of the top area.
						points[0] = new Point( this.topRect.Left, this.topRect.Bottom - 6 ) ;
						points[1] = new Point( this.xPosition, this.topRect.Bottom ) ;
						points[2] = new Point( this.topRect.Right, this.topRect.Bottom - 6 ) ;
						g.FillPolygon( sb, points ) ;
						// The bottom triangle is a mirror image: its base is 6 px below the top of
						// the bottom area and its apex is 1 px above that area.
						points[0].Y = points[2].Y = this.bottomRect.Top + 6 ;
						points[1].Y = this.bottomRect.Top - 1 ;
						g.FillPolygon( sb, points ) ;
						break ;
					case CursorEndStyles.Diamond:
						points2 = new Point[4] ;
						// The diamond's left and right points are 6 px above the bottom of the
						// area; its top and bottom points lie on the cursor's x position.
						points2[0] = new Point( this.xPosition, this.topRect.Top ) ;
						points2[1] = new Point( this.topRect.Right, this.topRect.Bottom - 6 ) ;
						points2[2] = new Point( this.xPosition, this.topRect.Bottom ) ;
						points2[3] = new Point( this.topRect.Left, this.topRect.Bottom - 6 ) ;
						g.FillPolygon( sb, points2 ) ;
						points2[0].Y = this.bottomRect.Top - 1 ;
						// The extra -1 keeps the bottom diamond inside bottomRect, whose Bottom
						// edge is exclusive.
						points2[1].Y = points2[3].Y = this.bottomRect.Bottom - 6 - 1 ;
						points2[2].Y = this.bottomRect.Bottom - 1 ;
						g.FillPolygon( sb, points2 ) ;
						break ;
				}
				
				sb.Dispose() ;
			}

			if( this.numberVisible )
			{
				this.DrawText( g, Traces, ScrollRectRight, ValueIndex, BackBrush ) ;
			}
		}

		private void DrawText( Graphics g, TraceCollection Traces, int ScrollRectRight, long ValueIndex, Brush BackBrush )
		{
			if( this.traceIndex < 0 || 
				this.traceIndex > Traces.Count - 1 )
			{
				return ;
			}
			StringFormat sf = new StringFormat() ;
			Brush textBrush = new SolidBrush( this.cursorColor ) ;
			// Each pixel left of the right edge counts as one sample back from ValueIndex. For
			// example, ValueIndex 50 with the cursor 80 px from the edge gives -30, which wraps to
			// 1970.
			long index = ValueIndex - (ScrollRectRight - this.xPosition) ;
			if( index < 0 )
			{
				index += Trend.MAX_DATA_VALUES ;
			}
			string valueString = Traces[this.traceIndex].GetPastValueString( index ) ;
			
			TimeSpan ts = new TimeSpan( 0, 0, 0, 0, this.position ) ;
			string cursTimeString ;
			// The time format widens with the size: under 1 minute "s.mmm", under 1 hour "m:ss",
			// under 1 day "h:mm:ss", otherwise "d.hh:mm". For example, 75000 ms shows as "1:15".
			if( this.position < 60000 )
			{
				cursTimeString = ts.Seconds.ToString() + "." + ts.Milliseconds.ToString("000") ;
			}
			else if( this.position < 3600000 )
			{
				cursTimeString = ts.Minutes.ToString() + ":" + ts.Seconds.ToString("00") ;
			}
			else if( this.position < TimeSpan.TicksPerDay / TimeSpan.TicksPerMillisecond )
			{
				cursTimeString = ts.Hours.ToString() + ":" + ts.Minutes.ToString("00") + ":" + ts.Seconds.ToString("00") ;
			}
			else
			{
				cursTimeString = ts.Days.ToString() + "." + ts.Hours.ToString("00") + ":" + ts.Minutes.ToString("00") ;
			}
			
			SizeF cursTimeSize = g.MeasureString( cursTimeString, numberFont ) ;
			SizeF valueSize = g.MeasureString( valueString, numberFont ) ;

			this.currentTextRect = this.textRect ;
			this.currentTextRect2 = this.textRect2 ;
			
			// The boxes shrink to fit the measured text, plus 1 px so the last glyph is not
			// clipped.
			this.currentTextRect.Width = (int)cursTimeSize.Width + 1;
			this.currentTextRect2.Width = (int)valueSize.Width + 1 ;

			// When the slot lies to the left of the cursor, the text is right-aligned and the
			// shrunken box is moved right so it stays next to the cursor.
			if( this.currentTextRect.Left < this.bottomRect.Left )
			{
				sf.Alignment = StringAlignment.Far ;
				this.currentTextRect.X += this.textRect.Width - this.currentTextRect.Width ;
				this.currentTextRect2.X += this.textRect2.Width - this.currentTextRect2.Width ;
			}
			else
			{
				sf.Alignment = StringAlignment.Near ;
			}
			sf.LineAlignment = StringAlignment.Center ;

			// The whole slots are cleared with the background brush before drawing, so no part of
			// a wider old text remains, because incremental redraws do not repaint the area behind it.
			g.FillRectangle( BackBrush, this.textRect ) ;
			g.FillRectangle( BackBrush, this.textRect2 ) ;
			
			g.DrawString( cursTimeString, numberFont, textBrush, this.currentTextRect, sf ) ;
			g.DrawString( valueString, numberFont, textBrush, this.currentTextRect2, sf ) ;

			textBrush.Dispose() ;
			sf.Dispose() ;
		}

		/// <summary>
		/// Recalculate the rectangles described by the Cursor
		/// </summary>
		/// <param name="g">Graphics object to measure strings against and draw with</param>
		/// <param name="ScrollRect">The Rectangle representing the ScrollRegion of the Trend</param>
		/// <param name="TimePerPixel">The timespan of each pixel, in milliseconds, i.e. TrendRange * 1000 / ScrollRect.Width</param>
		/// <param name="TrendRange">Milliseconds displayed</param>
		/// <returns>The region representing the whole vertical line which this cursor represents</returns>
		protected internal Region Recalculate( Graphics g, Rectangle ScrollRect, int TrendRange, int TimePerPixel )
		{
			this.timePerPixel = TimePerPixel ;
			if( this.visible )
			{
				// This compares milliseconds against TrendRange as passed. A position beyond it
				// snaps back to 0, and the next check then raises it to the minimum.
				if( this.position > TrendRange )
				{
					this.position = 0 ;
				}
				if( this.position < (this.width / 2 + 1 ) * TimePerPixel )
				{
					this.position = (this.width / 2 + 1) * TimePerPixel ;
				}
				// Integer division rounds the pixel offset down. For example, 2500 ms at 100 ms/px
				// puts the line 25 px left of the right edge.
				this.xPosition = ScrollRect.Right - this.position / TimePerPixel ;

				this.lineRect.X = this.xPosition - this.width / 2 ;
				this.lineRect.Width = this.width ;
				this.lineRect.Y = ScrollRect.Y ;
				this.lineRect.Height = ScrollRect.Height ;

				// The end markers are 12 px wide and centred on the line. The top one sits 13 px
				// above the scroll area, and the bottom one is directly below it.
				this.topRect.X = this.xPosition - 6 ;
				this.topRect.Width = 12 ;
				this.topRect.Y = ScrollRect.Y - 13 ;
				this.topRect.Height = 13 ;

				this.bottomRect = this.topRect ;
				this.bottomRect.Y = ScrollRect.Bottom ;

				if( this.numberVisible )
				{
					// A run of eight zeros sets a fixed slot width, so the slot does not resize as
					// values change.
					string measureString = new string('0', 8) ;
					SizeF sizeSample = g.MeasureString( measureString, numberFont ) ;
					int numberWidth = (int)sizeSample.Width ;
					
					this.textRect.X = this.bottomRect.X - numberWidth - 4 ;
					// The text goes left of the bottom marker, but flips to its right side if it
					// would reach the left edge of the scroll area.
					if( this.textRect.X <= ScrollRect.X )
					{
						this.textRect.X = this.bottomRect.Right + 2 ;
					}
					this.textRect.Width = numberWidth ;
					this.textRect.Height = 12 ;
					this.textRect.Y = ScrollRect.Bottom ;

					this.textRect2 = this.textRect ;
					// The second box sits just above the scroll area, at the same x as the first.
					this.textRect2.Y = ScrollRect.Top - this.textRect2.Height ;
				}
				else
				{
					this.textRect = Rectangle.Empty ;
					this.textRect2 = Rectangle.Empty ;
					this.currentTextRect = Rectangle.Empty ;
					this.currentTextRect2 = Rectangle.Empty ;
				}
			}
			else
			{
				this.lineRect = Rectangle.Empty ;
				this.textRect = Rectangle.Empty ;
				this.textRect2 = Rectangle.Empty ;
			}
			
			return this.GetLineRegion() ;
		}

		/// <summary>
		/// Get the region taken up by the vertical line of the cursor
		/// </summary>
		protected internal Region GetLineRegion()
		{
			return new Region( this.lineRect ) ;
		}

		/// <summary>
		/// Returns true if the point indicated is within the Rectangle of the cursor
		/// </summary>
		/// <param name="X">X coordinate of point</param>
		/// <param name="Y">Y coordinate of point</param>
		protected internal bool PointInCursor( int X, int Y )
		{
			if( this.visible && this.moveable )
			{
				Rectangle lineRect = this.lineRect ;
				// The line's hit area is widened by 6 px on each side so thin lines are easy to
				// grab.
				lineRect.Inflate( 6,6 ) ;
				if( lineRect.Contains( X, Y ) ||
					this.topRect.Contains( X,Y ) ||
					this.bottomRect.Contains( X, Y ) ||
					this.currentTextRect.Contains( X,Y ) ||
					this.currentTextRect2.Contains( X,Y ) )
				{
					return true ;
				}
			}
			return false ;
		}

		/// <summary>
		/// Move the cursor from its current position to a new postion (XPos).
		/// </summary>
		/// <param name="g">Graphics object to measure strings against and draw with</param>
		/// <param name="XPos">X coordinate representing new cursor position</param>
		/// <param name="ScrollRect">The Rectangle representing the ScrollRegion of the Trend</param>
		/// <param name="TimePerPixel">The timespan of each pixel, in milliseconds, i.e. TrendRange * 1000 / ScrollRect.Width</param>
		/// <param name="TrendRange">Milliseconds displayed</param>
		/// <returns>The region requiring redrawing</returns>
		protected internal Region Move( Graphics g, int XPos, Rectangle ScrollRect, int TimePerPixel, int TrendRange )
		{
			// The new x is clamped inside the scroll area, allowing for half the line width, so
			// the position stays positive and within the scroll area.
			if( XPos < ScrollRect.Left + this.width / 2 )
			{
				XPos = ScrollRect.Left + this.width / 2 ;
			}
			if( XPos >= ScrollRect.Right - this.width / 2 )
			{
				XPos = ScrollRect.Right - 1 - this.width / 2 ;
			}
			
			this.position = (ScrollRect.Right - XPos) * TimePerPixel ;

			// The rectangles are captured before Recalculate replaces them, so the returned region
			// is the area the cursor occupied before the move.
			Region rgn = new Region( this.lineRect ) ;
			rgn.Union( this.topRect ) ;
			rgn.Union( this.bottomRect ) ;
			rgn.Union( this.currentTextRect ) ;
			rgn.Union( this.currentTextRect2 ) ;
			
			this.Recalculate( g, ScrollRect, TrendRange, TimePerPixel ).Dispose() ;
			return rgn ;
		}

		/// <summary>
		/// Returns the fixed slot the Cursor text box is drawn in, so a partial repaint clipped to
		/// it shows text of any width
		/// </summary>
		protected internal Rectangle GetTextRect()
		{
			if( this.visible && this.numberVisible )
			{
				return this.textRect ;
			}
			return Rectangle.Empty ;
		}
		
		/// <summary>
		/// Returns the fixed slot of the second Cursor text box (for displaying value)
		/// </summary>
		protected internal Rectangle GetTextRect2()
		{
			if( this.visible && this.numberVisible )
			{
				return this.textRect2 ;
			}
			return Rectangle.Empty ;
		}

		/// <summary>
		/// Font used to render the numbers on the cursor
		/// </summary>
		static Font numberFont = new Font( "Courier New", 8 ) ;
	}

	/// <summary>
	/// Possible sources for the Trace range
	/// </summary>
	public enum TraceRangeSources
	{
		/// <summary>
		/// Scaling is based on the range of values for the Trace object
		/// </summary>
		Self = 0, 
		/// <summary>
		/// Scaling is based on the range of values for the Trace object
		/// </summary>
		Source = 1, 
		/// <summary>
		/// Scaling is to the left axis range
		/// </summary>
		LeftScale = 2, 
		/// <summary>
		/// Scaling is to the right axis range
		/// </summary>
		RightScale = 3
	}
}
