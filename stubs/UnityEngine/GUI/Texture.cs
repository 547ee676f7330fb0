// Part of a stand-in for the Unity engine: textures. A texture keeps its size, settings and the pixels set on it.
namespace UnityEngine
{
	public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }

	public enum TextureWrapMode { Repeat = 0, Clamp = 1 }

	public class Texture : Object
	{
		internal int _width, _height;

		public virtual int width { get { return _width; } }
		public virtual int height { get { return _height; } }
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
		public TextureWrapMode wrapMode { get; set; }
	}

	public sealed class Texture2D : Texture
	{
		Color[] _pixels;

		/// <summary>A placeholder image: a blank 64×64 texture.</summary>
		internal Texture2D() : this(64, 64) { }

		public Texture2D(int width, int height)
		{
			_width = width;
			_height = height;
		}

		/// <summary>A coordinate outside the texture repeats or clamps by the wrap mode, as the engine does.</summary>
		int Index(int x, int y)
		{
			if (wrapMode == TextureWrapMode.Clamp)
			{
				x = Mathf.Clamp(x, 0, _width - 1);
				y = Mathf.Clamp(y, 0, _height - 1);
			}
			else
			{
				x = (x % _width + _width) % _width;
				y = (y % _height + _height) % _height;
			}
			return y * _width + x;
		}

		public void SetPixel(int x, int y, Color color)
		{
			if (_pixels == null) _pixels = new Color[_width * _height];
			_pixels[Index(x, y)] = color;
		}

		public void Apply() { }

		internal override Object CloneAsset()
		{
			Texture2D copy = (Texture2D)base.CloneAsset();
			if (_pixels != null) copy._pixels = (Color[])_pixels.Clone();
			return copy;
		}
	}
}
