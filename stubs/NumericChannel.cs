// Stand-in for the channels of the program that hosts a Trend: the library holds no channel
// class, so the example and the tests hand it these. It keeps its value, raises ValueChanged
// whenever the value is set, and carries a tooltip, range and format.
using System.ComponentModel;
using CyveDex.Channels;
using CyveDex.Values;

namespace Stubs
{
	/// <summary>
	/// A numeric channel kept by the hosting program
	/// </summary>
	public class NumericChannel : INumericChannel
	{
		private Value value = Values.NotConnected;
		private double minimum;
		private double maximum;
		private string format;
		private string toolTip;

		/// <summary>
		/// Creates a channel that is not connected yet
		/// </summary>
		public NumericChannel(double Minimum, double Maximum, string Format, string ToolTip)
		{
			minimum = Minimum;
			maximum = Maximum;
			format = Format;
			toolTip = ToolTip;
		}

		/// <summary>
		/// Raised whenever the value is set
		/// </summary>
		public event ValueChangedEventHandler ValueChanged;

		/// <summary>
		/// Raised when a property other than the value changes; this channel's never do
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged {add {} remove {}}

		/// <summary>
		/// Sets or gets the value
		/// </summary>
		public Value Value
		{
			get {return value;}
			set
			{
				this.value = value;
				if (ValueChanged != null)
					ValueChanged(this, value);
			}
		}

		/// <summary>
		/// Gets the lowest value of the range
		/// </summary>
		public double Minimum
		{
			get {return minimum;}
		}

		/// <summary>
		/// Gets the highest value of the range
		/// </summary>
		public double Maximum
		{
			get {return maximum;}
		}

		/// <summary>
		/// Gets the numeric format specifier
		/// </summary>
		public string Format
		{
			get {return format;}
		}

		/// <summary>
		/// Gets the text describing the channel
		/// </summary>
		public string ToolTip
		{
			get {return toolTip;}
		}
	}
}
