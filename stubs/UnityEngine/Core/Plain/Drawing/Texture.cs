// Part of the engine stand-in: textures (plain: no image work; sizes, settings and set pixels are kept).
using System.Collections.Generic;

namespace UnityEngine
{
	public enum FilterMode { Point, Trilinear = 2 }
	public enum TextureWrapMode { Clamp = 1 }
	public enum TextureFormat { RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
	public enum RenderTextureFormat { ARGB32 = 0, ARGBHalf = 2, Default = 7, ARGBFloat = 11, RGHalf = 13, DefaultHDR = 9 }
	public enum RenderTextureReadWrite { Default, Linear }

	public class Texture : Object
	{
		internal int m_width, m_height;

		public int width => m_width;
		public int height => m_height;
		public FilterMode filterMode { get; set; }
		public TextureWrapMode wrapMode { get; set; }
	}

	public sealed class Texture2D : Texture
	{
		Color[] m_pixels;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap, bool linear) : this(width, height, format, mipmap) { }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			m_width = width;
			m_height = height;
			this.format = format;
			m_pixels = new Color[width * height];
		}

		public TextureFormat format { get; private set; }

		public Color[] GetPixels() => (Color[])m_pixels.Clone();
		public void SetPixels(Color[] colors) => m_pixels = (Color[])colors.Clone();
		// Nothing is drawn, so there is nothing to read back from the screen.
		public void ReadPixels(Rect source, int destX, int destY) { }
		public void Apply() { }
		public void Apply(bool updateMipmaps) { }
		public void Compress(bool highQuality) { }
		/// <summary>
		/// Gives an empty array here, where Unity returns the texture's pixels encoded as a PNG or
		/// JPG file.
		/// </summary>
		public byte[] EncodeToPNG() => new byte[0];
		public byte[] EncodeToJPG() => new byte[0];
		// No image decoder in the stand-in.
		public bool LoadImage(byte[] data) => false;

		internal override Object CloneObject(Dictionary<Object, Object> map)
		{
			Texture2D copy = (Texture2D)base.CloneObject(map);
			copy.m_pixels = (Color[])m_pixels.Clone();
			return copy;
		}
	}

	public struct RenderBuffer { }

	public class RenderTexture : Texture
	{
		bool m_created;

		public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth, format, RenderTextureReadWrite.Default) { }
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite)
		{
			m_width = width;
			m_height = height;
			this.depth = depth;
			this.format = format;
		}

		public static RenderTexture active { get; set; }
		public int depth { get; set; }
		public RenderTextureFormat format { get; set; }
		public bool useMipMap { get; set; }
		public bool generateMips { get; set; } = true;
		public RenderBuffer colorBuffer => new RenderBuffer();
		public RenderBuffer depthBuffer => new RenderBuffer();

		public bool Create() => m_created = true;
		public bool IsCreated() => m_created;

		// A temporary texture is handed out created.
		public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format) => new RenderTexture(width, height, depthBuffer, format) { m_created = true };
		/// <summary>
		/// Empty: Unity puts the texture back in a pool that later GetTemporary calls may reuse,
		/// while here each GetTemporary call makes a new texture.
		/// </summary>
		public static void ReleaseTemporary(RenderTexture temp) { }
	}

	public sealed class Cubemap : Texture { }

	public sealed class MovieTexture : Texture
	{
		public bool loop { get; set; }
		// The stand-in has no movie to play.
		public void Play() { }
	}
}
