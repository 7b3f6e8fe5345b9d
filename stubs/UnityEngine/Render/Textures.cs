// Stand-in for the engine's texture assets: UnityEngine.Texture, Texture2D, RenderTexture, MovieTexture, Sprite, Font
// and their format enums (they hold sizes and pixels; nothing is drawn or decoded).
namespace UnityEngine
{
	public enum FilterMode { Point, Bilinear, Trilinear }
	public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
	public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Default = 7, R8 = 16 }

	public class Texture : Object
	{
		public int width { get; set; }
		public int height { get; set; }
	}

	public class Texture2D : Texture
	{
		readonly Color32[] m_pixels;

		public Texture2D(int width, int height, TextureFormat format, bool mipChain)
		{
			this.width = width;
			this.height = height;
			m_pixels = new Color32[width * height];
		}

		public void SetPixels32(Color32[] colors)
		{
			System.Array.Copy(colors, m_pixels, System.Math.Min(colors.Length, m_pixels.Length));
		}

		// There is no GPU to upload the pixels to.
		public void Apply() { }
	}

	public class RenderTexture : Texture
	{
		public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }

		public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
		{
			this.width = width;
			this.height = height;
		}

		public bool Create() { return true; }
		public void Release() { }
	}

	// A movie that never advances: ready at once, playing from Play until Stop.
	public class MovieTexture : Texture
	{
		public AudioClip audioClip { get; }
		public bool loop { get; set; }
		public bool isPlaying { get; private set; }
		public bool isReadyToPlay { get { return true; } }
		public void Play() { isPlaying = true; }
		public void Stop() { isPlaying = false; }
	}

	public class Sprite : Object
	{
		public Texture2D texture { get; }
		public Rect rect { get; }
		public Rect textureRect { get; }
		public Vector2 pivot { get; }
	}

	public class Font : Object { }
}
