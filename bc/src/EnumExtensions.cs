namespace Enum.Extensions
{
	/// <summary>
	/// Flag tests on enum values, as in `e.State.Has(DrawItemState.ComboBoxEdit)`.
	/// </summary>
	public static class EnumerationExtensions
	{
		/// <summary>
		/// True when every bit of flag is set in value.
		/// </summary>
		public static bool Has(this System.Enum value, System.Enum flag)
		{
			return value.HasFlag(flag);
		}
	}
}
