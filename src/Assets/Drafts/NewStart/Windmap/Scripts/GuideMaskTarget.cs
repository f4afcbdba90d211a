/*
 * Describes a mask hole: the target RectTransform, a size multiplier per axis and a screen offset
 * for the hole's centre. GuideMask fills in canvas when the target is assigned.
 */
using UnityEngine;

public class GuideMaskTarget
{
	public RectTransform rectTransform;

	public Canvas canvas;

	public Vector2 scale;

	public Vector2 screenOffset;

	public GuideMaskTarget(RectTransform rectTransform, Vector2 scale)
	{
		this.rectTransform = rectTransform;

		this.scale = scale;
	}

	public GuideMaskTarget(RectTransform rectTransform, Vector2 scale, Vector2 screenOffset)
	{	
		this.rectTransform = rectTransform;

		this.scale = scale;

		this.screenOffset = screenOffset;
	}
}
