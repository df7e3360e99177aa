/*
 * Chart shapes whose values are explicit and leave gaps, so casting an unlisted int such as 1
 * gives an unnamed value.
 */
namespace cysafen
{
    /// <summary>
    /// Chart shapes exposed to consumers.
    /// </summary>
    public enum SimpleChartType
	{
		Point = 0,
		Bubble = 2,
		Line = 3,
		StepLine = 5,
		Column = 10,
		StackedColumn = 11,
		StackedColumn100 = 12,
		Area = 13,
		StackedArea = 15,
		StackedArea100 = 16,
		Pie = 17,
		Doughnut = 18,
		Candlestick = 20,
		Radar = 25,
		Pyramid = 34
	}
}
