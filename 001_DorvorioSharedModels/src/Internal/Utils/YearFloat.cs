namespace Dorvorio.Shared.Models.Internal.Utils
{
    /// <summary>
    /// A class that encapsulates an int and a float
    /// </summary>
	public class YearFloat
	{
		/// <summary>
		/// Despite its name, Date holds an int, used as a year number.
		/// </summary>
		public int Date { get; }
		public float Value { get; }

		public YearFloat(int date, float value)
		{
			Date = date;
			Value = value;
		}
	}
}
