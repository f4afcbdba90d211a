/// <summary>
/// Names two test button actions: Build (0) and Repair (1).
/// </summary>
public enum TestButtonType
{
	Build,
	Repair
}
