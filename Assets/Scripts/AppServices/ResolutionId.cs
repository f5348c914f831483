/*
 * Outcomes of a delay resolution: defaults used, unchanged, reduced or increased toward a limit.
 */
namespace Assets.Scripts.AppServices
{
	public enum ResolutionId
	{
		DefaultValuesUsed,
		DelayNotChanged,
		DelayReducedToMinValue,
		DelayReducedToDefaultToMinValue,
		DelayIncreasedToMaxValue,
		DelayIncreasedToAvgToMaxValue
	}
}
