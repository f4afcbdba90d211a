/// <summary>
/// Animation styles for showing a popup: slide, fade, scale or drop.
/// </summary>
public enum PopupType
{
	Slider,
	Fade,
	Scale,
	Drop,
}
