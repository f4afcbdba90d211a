/// <summary>
/// Lists the four action kinds Attack, Destroy, Shield and Steal.
/// </summary>
public enum HandleType
{
	Attack,
	Destroy,
	Shield,
	Steal,
}
