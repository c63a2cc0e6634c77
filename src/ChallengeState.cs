/// <summary>
/// Lists challenge phases: None is zero, Start one, the rest follow consecutively.
/// </summary>
public enum ChallengeState
{
	None = 0,
	Start = 1,
	Normal,
	FirstDay,
	NewDay,
	EndDay,
	PeopleLeaving,
	DailyReward,
}
