/*
 * Three chart element kinds: None, DataPoint and DataPointLabel, numbered 0 to 2.
 */
namespace cysafen
{
    public enum SimpleChartElement
	{
		None,
		DataPoint,
		DataPointLabel,
	}
}
