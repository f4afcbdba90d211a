/// <summary>
/// Guide events, from wheel rotation and building activation to attack-tab changes and skipping.
/// </summary>
public enum GuideEvent
{
	WheelRotating,
	BuildActive,
	BuildActiveComplete,
	AttackTabChanged,
	AttackTabChanging,
	AttackSelectShow,
	AttackSelectHide,
	SkipGuide,
}
