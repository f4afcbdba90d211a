/// <summary>
/// Two user image kinds: Facebook (0) and System (1).
/// </summary>
public enum UserImageType
{
	Facebook,
	System,
}
