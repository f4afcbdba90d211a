/// <summary>
/// Picks the volume setting for a playback and lets StopAllSound spare Music.
/// </summary>
public enum AudioType
{
	Sound,
	Music,
}
