/*
 * Lets any Renderer call GetSharedMaterial as an instance method, which forwards to Utils.
 */
using UnityEngine;

public static class RendererExtensions
{
	public static Material GetSharedMaterial(this Renderer renderer)
	{
		return Utils.GetSharedMaterial(renderer);
	}
}
