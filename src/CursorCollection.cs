using System;
using System.Drawing;
using System.Xml.Serialization ;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Reflection ;
using System.Globalization ;

namespace CyveDex.Controls
{
	/// <summary>
	/// Represents a collection of Cursors displayed on the Trend
	/// </summary>
	[TypeConverter(typeof(CursorCollection.CursorCollConverter))]
	public class CursorCollection : SubObjectCollection
	{
		/// <summary>
		/// Initializes a new instance of the CursorCollection class
		/// </summary>
		public CursorCollection()
		{
		}

		/// <summary>
		/// Initializes a new instance of the CursorCollection class containing the specified Cursor objects
		/// </summary>
		/// <param name="cursors">The cursors to add to the collection</param>
		public CursorCollection(Cursor[] cursors)
		{
			// Each cursor is added by reference, not copied, so the same instances the designer
			// passes in become the collection's members.
			this.AddRange(cursors);
		}

		/// <summary>
		/// Gets or sets the Cursor object in the collection at the specified index location
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public Cursor this[int Index]
		{
			get
			{
				return (Cursor)this.List[Index] ;
			}
 
			set
			{
				// Writes only when a different instance is assigned, so storing the same cursor
				// again does not touch the underlying list.
				if( value != this.List[Index] )
					this.List[Index] = value ;
			}
		}

		/// <summary>
		/// Adds a new Cursor to the collection
		/// </summary>
		/// <param name="LineColor">The color of the Cursor</param>
		public void AddCursor( Color LineColor )
		{
			this.List.Add( new Cursor( LineColor ) );
		}
 
		/// <summary>
		/// Adds multiple Cursor objects to the collection
		/// </summary>
		/// <param name="newCursors">The Cursor objects to add to the collection</param>
		public void AddRange( Cursor[] newCursors )
		{
			for( int i = 0 ; i < newCursors.Length ; i++ )
			{
				this.List.Add( newCursors[i] ) ;
			}
		}
		
		/// <summary>
		/// Returns true if any Cursor in the collection is visible.
		/// </summary>
		public bool CursorVisible()
		{
			// Stops at the first visible cursor; an empty collection returns false.
			foreach( Cursor cu in this )
			{
				if( cu.Visible )
				{
					return true ;
				}
			}
			return false ;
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
			// Cursors are drawn in list order, so a later cursor paints over an earlier one where
			// they overlap.
			foreach( Cursor cursor in this )
			{
				cursor.Draw( g, FullRedraw, ScrollRectRight, Traces, ValueIndex, BackBrush );
			}
		}

		/// <summary>
		/// Recalculate the rectangles representing the borders of each Cursor in the collection
		/// </summary>
		/// <param name="g">Graphics object to draw to</param>
		/// <param name="ScrollRect">The Rectangle representing the Trend Scroll region</param>
		/// <param name="TrendRange">Milliseconds displayed</param>
		/// <param name="TimePerPixel">The timespan of each pixel, in milliseconds, i.e. TrendRange * 1000 / ScrollRect.Width</param>
		/// <returns>The Region representing the area required for the cursor lines</returns>
		protected internal Region Recalculate( Graphics g, Rectangle ScrollRect, int TrendRange, int TimePerPixel )
		{
			// Starts from the whole scroll area and cuts out every cursor line, leaving the part
			// of the scroll region that can be repainted without overwriting a cursor.
			Region RecalcRegion = new Region( ScrollRect ) ;
			
			Region cursRegion ;
			foreach( Cursor cu in this )
			{
				// Recalculate also updates each cursor's cached rectangles and pixel position, so
				// it must run before Draw or PointInCursor after any resize or range change.
				cursRegion = cu.Recalculate( g, ScrollRect, TrendRange, TimePerPixel ) ;
				RecalcRegion.Exclude( cursRegion ) ;
				cursRegion.Dispose() ;
			}
			return RecalcRegion ;
		}

		/// <summary>
		/// Returns the index of the first moveable, visible cursor hit by the point, or -1 if none
		/// is hit. Earlier cursors win where hit areas overlap.
		/// </summary>
		protected internal int PointInCursorRect( int X, int Y )
		{
			int i = 0 ;
			
			foreach( Cursor crs in this )
			{
				if( crs.PointInCursor( X, Y ) )
					return i ;
				i++ ;
			}

			return -1 ;
		}

		protected internal Region CombineTextRegions( Region ScrollRegion )
		{
			// The passed region is changed in place and returned, not copied, so the caller's
			// region grows by every cursor's text boxes.
			foreach( Cursor crs in this )
			{
				// Hidden cursors, or those with numbers hidden, return an empty rectangle, so the
				// union adds nothing for them.
				ScrollRegion.Union( crs.GetTextRect() ) ;
				ScrollRegion.Union( crs.GetTextRect2() ) ;
			}
			return ScrollRegion ;
		}

		/// <summary>
		/// Move the specified Cursor to a new position
		/// </summary>
		/// <param name="CursorIndex">Index of the Cursor to move (0 or more)</param>
		/// <param name="g">Graphics object to measure strings against and draw with</param>
		/// <param name="XPos">X coordinate representing new cursor position</param>
		/// <param name="ScrollRect">The Rectangle representing the ScrollRegion of the Trend</param>
		/// <param name="TimePerPixel">The timespan of each pixel, in milliseconds, i.e. TrendRange * 1000 / ScrollRect.Width</param>
		/// <param name="TrendRange">Milliseconds displayed</param>
		/// <param name="OldCursorRgn">The region before movement</param>
		/// <returns>The region requiring redrawing (the cursor region and _all_ later cursor regions!)</returns>
		protected internal Region MoveCursor( int CursorIndex, Graphics g, int XPos, Rectangle ScrollRect, int TimePerPixel, int TrendRange, out Region OldCursorRgn )
		{
			// Every cursor line is excluded, not only the moved one, because a moved cursor can
			// pass over others and the scroll area must not paint over any of them.
			Region RedrawReqd = new Region( ScrollRect ) ;
			if( CursorIndex >= 0 && CursorIndex < this.Count )
			{
				// Move returns the area the cursor covered before moving, so the caller can erase
				// it.
				OldCursorRgn = ((Cursor)this.List[CursorIndex]).Move( g, XPos, ScrollRect, TimePerPixel, TrendRange ) ;
			}
			else
			{
				// An index out of range moves nothing and reports an empty old region instead of
				// throwing.
				OldCursorRgn = new Region( Rectangle.Empty ) ;
			}
			foreach( Cursor crs in this )
			{
				RedrawReqd.Exclude( crs.GetLineRegion() ) ;
			}
			return RedrawReqd ;
		}

		/// <summary>
		/// Lets the designer serialize the collection as a call to the Cursor[] constructor, so
		/// designer-generated code rebuilds it with its contents.
		/// </summary>
		internal class CursorCollConverter : ObjectTypeConverter
		{
			public override object ConvertTo( ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType )
			{
				if( destinationType == typeof(InstanceDescriptor) )
				{
					CursorCollection cc = (CursorCollection)value ;
					// The items are copied into an array because the InstanceDescriptor must match
					// the constructor's Cursor[] parameter.
					Cursor[] cs = new Cursor[ cc.Count ] ;
					
					Type[] paramTypes = { typeof(Cursor[]) };
					ConstructorInfo ci = typeof(CursorCollection).GetConstructor( paramTypes );
					for( int i = 0 ; i < cc.Count ; i++ )
					{
						cs[i] = cc[i] ;
					}
					return new InstanceDescriptor( ci, new object[] { cs } ) ;
				}
				return base.ConvertTo( context, culture, value, destinationType ) ;
			}
		}
	}
}
