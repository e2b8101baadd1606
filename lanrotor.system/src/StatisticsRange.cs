namespace LANROTOR
{
	/// <summary>
	/// Designates the period of time for which service usage will be displayed.
	/// </summary>
	public enum StatisticsRange
	{
		ThreeMonths,
		SixMonths,
		OneYear,
		FifteenMonths,
		TwoYears,
		ThreeYears,
		FiveYears,
		Forever
	}
}
