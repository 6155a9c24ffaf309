using System.ComponentModel;
using CyveDex.Values;

namespace CyveDex.Channels
{
	/// <summary>
	/// Handler of a channel's ValueChanged event
	/// </summary>
	public delegate void ValueChangedEventHandler(IChannel sender, Value newValue);

	/// <summary>
	/// A channel carrying a value, handed in by the program that hosts a control
	/// </summary>
	public interface IChannel
	{
		/// <summary>
		/// Gets or sets the channel's value
		/// </summary>
		Value Value {get; set;}

		/// <summary>
		/// Raised when the value is set
		/// </summary>
		event ValueChangedEventHandler ValueChanged;

		/// <summary>
		/// Raised when a property other than the value changes
		/// </summary>
		event PropertyChangedEventHandler PropertyChanged;
	}

	/// <summary>
	/// A channel with a tooltip
	/// </summary>
	public interface IInfoChannel : IChannel
	{
		/// <summary>
		/// Gets the text describing the channel
		/// </summary>
		string ToolTip {get;}
	}

	/// <summary>
	/// A channel with a numeric range and display format
	/// </summary>
	public interface INumericChannel : IInfoChannel
	{
		/// <summary>
		/// Gets the lowest value of the range
		/// </summary>
		double Minimum {get;}

		/// <summary>
		/// Gets the highest value of the range
		/// </summary>
		double Maximum {get;}

		/// <summary>
		/// Gets the numeric format specifier of the value
		/// </summary>
		string Format {get;}
	}
}
