namespace CyveDex.Values
{
	/// <summary>
	/// Base of every value a channel carries. A plain Value is a status: it equals only itself.
	/// </summary>
	public class Value
	{
		/// <summary>
		/// Compares with another value
		/// </summary>
		/// <param name="Other">Value to compare with</param>
		/// <returns>0 when the two are equal</returns>
		public virtual int CompareTo(Value Other)
		{
			return Other == this ? 0 : 1;
		}
	}

	/// <summary>
	/// A numeric value
	/// </summary>
	public class Double : Value
	{
		private double number;

		/// <summary>
		/// Creates a numeric value
		/// </summary>
		/// <param name="Number">The number held</param>
		public Double(double Number)
		{
			number = Number;
		}

		/// <summary>
		/// Returns the number held
		/// </summary>
		public double ToDouble()
		{
			return number;
		}

		/// <summary>
		/// Compares by number with another numeric value; any other value differs
		/// </summary>
		/// <param name="Other">Value to compare with</param>
		/// <returns>0 when the two numbers are equal</returns>
		public override int CompareTo(Value Other)
		{
			Double other = Other as Double;
			if (other == null)
				return 1;
			return number.CompareTo(other.number);
		}
	}

	/// <summary>
	/// The status values, compared by reference
	/// </summary>
	public class Values
	{
		/// <summary>
		/// The value of a channel that is not connected to anything
		/// </summary>
		public static readonly Value NotConnected = new Value();

		/// <summary>
		/// The value given where a value is not of the expected type
		/// </summary>
		public static readonly Value TypeMismatch = new Value();
	}
}
