namespace cysafen
{
    /// <summary>
    /// X-axis date unit for charts.
    /// </summary>
    public enum SimpleChartDateUnit
	{
		/// <summary>
		/// None is 0, so an unset date unit reads None.
		/// </summary>
		None,
		Day,
		Week,
		Month,
		Quarter,
		Year
	}
}
