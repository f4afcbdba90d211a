// Stands in for UnityGifTexture: reads a GIF's header and returns a blank texture of its size (nothing is drawn).
using UnityEngine;

public static class UnityGifTexture
{
	public static Texture2D GetTexture(byte[] bytes, FilterMode filterMode, TextureWrapMode wrapMode, bool debugLog)
	{
		if (bytes == null || bytes.Length < 10 || bytes[0] != 'G' || bytes[1] != 'I' || bytes[2] != 'F') return null;
		return new Texture2D(bytes[6] | bytes[7] << 8, bytes[8] | bytes[9] << 8);
	}
}
