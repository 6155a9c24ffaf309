using System;
using System.Reflection;
using System.Drawing;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using CyveDex;

namespace CyveDex.Controls
{
	/// <summary>
	///  Collection class for containing multiple traces
	/// </summary>
	[TypeConverter( typeof(TraceCollection.TraceCollConverter) )]
	public class TraceCollection : SubObjectCollection
	{
		/// <summary>
		/// Creates a new empty collection
		/// </summary>
		public TraceCollection()
		{
		}

		/// <summary>
		/// Creates a new collection, adds one empty trace to the collection
		/// </summary>
		/// <param name="AddATrace">Used to cause the compiler to invoke this routine</param>
		public TraceCollection(bool AddATrace) 
		{
			// 
			// Check AddATrace so that it's obvious it's being used for something...
			// 
			if (AddATrace)
				AddTrace(Color.Red);
		}

		/// <summary>
		/// Creates a new collection and adds the Traces from an array
		/// </summary>
		/// <param name="traces">Array of extra traces to be added to the collection</param>
		public TraceCollection(Trace[] traces)
		{
			// Throws if traces is null; an empty array gives an empty collection.
			AddRange(traces);
		}

		/// <summary>
		/// Gets a reference to an item in the collection 
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public Trace this[int Index] 
		{ 
			get {return (Trace) List[Index];} 
			set
			{
				// The reference check skips the assignment when the same Trace is stored again, so
				// no change is raised for a no-op set.
				if (value != List[Index] )
					List[Index] = value;
			}
		}

		/// <summary>
		/// Adds a new Trace to the collection
		/// </summary>
		/// <param name="LineColor">Color of the new trace</param>
		public void AddTrace(Color LineColor)
		{
			// The second trace added gets the right scale, so with two traces one follows each
			// scale; every other trace uses the left scale.
			if (Count == 1)
				List.Add(new Trace(LineColor, TraceRangeSources.RightScale) );
			else
				List.Add(new Trace(LineColor) );
		}

		/// <summary>
		/// Adds an array of Traces to the collection
		/// </summary>
		/// <param name="newTraces">Array of Traces to be added</param>
		public void AddRange(Trace[] newTraces) 
		{
			for (int i = 0; i < newTraces.Length; i++)
				List.Add(newTraces[i]);
		}

		/// <summary>
		/// Draws each Trace
		/// </summary>
		/// <param name="g">Graphics object to drwa into</param>
		/// <param name="Offset">Point in the Values buffer at which the right-most Value is stored</param>
		/// <param name="StartPoint">Index (from the right) at which to start drawing Traces</param>
		/// <param name="NoOfPoints">Number of Traces to draw</param>
		/// <param name="RectRight">X-ordinate of the right-most point of the Trace area</param>
		protected internal void Draw(Graphics g, int Offset, int StartPoint, int NoOfPoints, int RectRight)
		{
			// Traces are drawn in collection order, so later traces paint over earlier ones where
			// they cross.
			foreach (Trace t in this)
				t.Draw(g, Offset, StartPoint, NoOfPoints, RectRight);
		}

		/// <summary>
		/// Resets the Value buffers to -1 for each trace in the collection 
		/// </summary>
		/// <param name="NoOfPixels">Number of pixels on the display</param>
		/// <param name="RectBottom">Y-ordinate of the bottom of the Values area</param>
		protected internal void ResetData(int NoOfPixels, int RectBottom)
		{
			foreach (Trace t in this)
				t.ResetData(NoOfPixels, RectBottom);
		}

		/// <summary>
		/// Updates the pixel values for each Trace in the collection
		/// </summary>
		/// <param name="ValueIndex">index within the Values buffer at which to store the next Value</param>
		/// <param name="yPtOffset">Pixel at which a Value of 0 would be drawn</param>
		/// <param name="yPtScale">Number of pixels which gives a difference of 1 Value</param>
		/// <param name="ScrollAmount">Number of pixels since the last drawing update</param>
		/// <param name="NoOfPixels">Number of pixels on the display</param>
		protected internal void UpdateValues(long ValueIndex, int yPtOffset, double yPtScale, long ScrollAmount, int NoOfPixels, Scale LeftScale, Scale RightScale)
		{
			foreach (Trace t in this)
				t.UpdateValues(ValueIndex, yPtOffset, yPtScale, ScrollAmount, NoOfPixels, LeftScale, RightScale);
		}

		// ---------------------------------
		//	Converter

		/// <summary>
		/// Converts a TraceCollection into its InstanceDescriptor
		/// </summary>
		internal class TraceCollConverter : ObjectTypeConverter 
		{

			/// <summary>
			/// Called when a TraceCollection 'value' needs to be converted to a different type
			/// </summary>
			/// <param name="context">Description formt he designer of the current context</param>
			/// <param name="culture">Culture information for conversion</param>
			/// <param name="value">Value to be converted</param>
			/// <param name="destinationType">Type the value is to be converted to</param>
			/// <returns>The converted object</returns>
			public override object ConvertTo(ITypeDescriptorContext context,
				System.Globalization.CultureInfo culture,
				object value,
				Type destinationType) 
			{
				// Code generation for InstanceDescriptors automatically generates a constructor for the
				//   passed object. For a collection, we want to pass in the items contained in the
				//   collection when we call the constructor.
				//
				if (destinationType == typeof(InstanceDescriptor)) 
				{
					// Get our original object
					TraceCollection origTraces = (TraceCollection) value;

					// Create an array which will contain all the Trace items to pass back to the constructor
					Trace[] constTraces = new Trace [origTraces.Count];
					
					// Copy each Trace from original collection into the constructor items
					System.Type[] constTypes = new System.Type[] { typeof(Trace[]) };
					// Resolves the TraceCollection(Trace[]) constructor so designer code rebuilds
					// the collection in one call with all its traces.
					ConstructorInfo constInfo = typeof(TraceCollection).GetConstructor(constTypes);
					object[] constArgs = new object[] { constTraces };
					// The array is already held by constArgs, so filling it after building the
					// argument list still passes every trace.
					for (int i = 0; i < origTraces.Count; i++)
						constTraces[i] = origTraces[i];

					// Create new item with a constructor and passed parameters
					return new InstanceDescriptor (constInfo, constArgs);
				} 
				// Any destination other than InstanceDescriptor is left to the base converter.
				return base.ConvertTo(context, culture, value, destinationType);
			}
		}
	}
}
