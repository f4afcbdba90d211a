// Stands in for Unity's textures and sprites: sizes and pixels stored, LoadImage reads the PNG/JPEG size, EncodeToPNG writes a real PNG.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
	public enum FilterMode { Point, Bilinear, Trilinear }
	public enum TextureWrapMode { Repeat, Clamp }

	public class Texture : Object
	{
		protected int mWidth, mHeight;
		public int width { get { return mWidth; } }
		public int height { get { return mHeight; } }
	}

	public class Texture2D : Texture
	{
		Color32[] mPixels;
		public Texture2D(int width, int height) { mWidth = width; mHeight = height; }
		Color32[] pixels { get { if (mPixels == null || mPixels.Length != mWidth * mHeight) mPixels = new Color32[mWidth * mHeight]; return mPixels; } }
		public Color32[] GetPixels32() { return (Color32[])pixels.Clone(); }
		/// <summary>
		/// Only as many colors as fit are copied, and a short array leaves the remaining pixels
		/// unchanged; Unity rejects an array smaller than width times height.
		/// </summary>
		public void SetPixels32(Color32[] colors) { Array.Copy(colors, pixels, Math.Min(colors.Length, pixels.Length)); }
		public void Apply() { }

		// Only the size is read from the header (PNG IHDR or JPEG SOFn); the pixels stay blank.
		public bool LoadImage(byte[] data)
		{
			int w = 0, h = 0;
			if (data != null && data.Length >= 24 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
			{
				w = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
				h = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
			}
			else if (data != null && data.Length >= 4 && data[0] == 0xFF && data[1] == 0xD8)
			{
				for (int i = 2; i + 9 < data.Length; )
				{
					int marker = data[i + 1];
					if (data[i] != 0xFF || marker == 0xFF) { i++; continue; }
					if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
					{
						h = (data[i + 5] << 8) | data[i + 6];
						w = (data[i + 7] << 8) | data[i + 8];
						break;
					}
					i += marker == 0x01 || (marker >= 0xD0 && marker <= 0xD8) ? 2 : 2 + ((data[i + 2] << 8) | data[i + 3]);
				}
			}
			bool ok = w > 0 && h > 0;
			mWidth = ok ? w : 8; mHeight = ok ? h : 8; mPixels = null;
			return ok;
		}

		public byte[] EncodeToPNG()
		{
			MemoryStream raw = new MemoryStream();
			using (ZLibStream z = new ZLibStream(raw, CompressionLevel.Fastest, true))
			{
				Color32[] p = pixels;
				byte[] row = new byte[1 + mWidth * 4];
				for (int y = mHeight - 1; y >= 0; y--)
				{
					for (int x = 0; x < mWidth; x++) { Color32 c = p[y * mWidth + x]; row[1 + x * 4] = c.r; row[2 + x * 4] = c.g; row[3 + x * 4] = c.b; row[4 + x * 4] = c.a; }
					z.Write(row, 0, row.Length);
				}
			}
			MemoryStream png = new MemoryStream();
			png.Write(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10 }, 0, 8);
			byte[] ihdr = new byte[13];
			PutInt(ihdr, 0, mWidth); PutInt(ihdr, 4, mHeight); ihdr[8] = 8; ihdr[9] = 6;
			Chunk(png, "IHDR", ihdr); Chunk(png, "IDAT", raw.ToArray()); Chunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		static void PutInt(byte[] b, int at, int v) { b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v; }

		static void Chunk(Stream s, string type, byte[] data)
		{
			byte[] b = new byte[data.Length + 12];
			PutInt(b, 0, data.Length);
			for (int i = 0; i < 4; i++) b[4 + i] = (byte)type[i];
			Array.Copy(data, 0, b, 8, data.Length);
			uint crc = 0xFFFFFFFF;
			for (int i = 4; i < data.Length + 8; i++)
			{
				crc ^= b[i];
				for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
			}
			PutInt(b, data.Length + 8, (int)~crc);
			s.Write(b, 0, b.Length);
		}
	}

	public class RenderTexture : Texture
	{
		public int depth, antiAliasing = 1;
		public RenderTexture(int width, int height, int depth) { mWidth = width; mHeight = height; this.depth = depth; }
	}

	public class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		public Rect textureRect { get { return rect; } }
		/// <summary>
		/// Border is always zero, so sliced drawing sees no borders; Unity gives the sprite's
		/// authored borders.
		/// </summary>
		public Vector4 border { get { return new Vector4(); } }
		public Texture2D associatedAlphaSplitTexture { get { return null; } }
		public Vector2[] uv
		{
			get
			{
				float w = texture != null && texture.width > 0 ? texture.width : 1f, h = texture != null && texture.height > 0 ? texture.height : 1f;
				return new Vector2[] { new Vector2(rect.xMin / w, rect.yMax / h), new Vector2(rect.xMax / w, rect.yMax / h), new Vector2(rect.xMax / w, rect.yMin / h), new Vector2(rect.xMin / w, rect.yMin / h) };
			}
		}
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
		{
			// The pivot is dropped and no pixels-per-unit is kept; Unity stores both on the
			// sprite.
			return new Sprite { texture = texture, rect = rect };
		}
	}
}
