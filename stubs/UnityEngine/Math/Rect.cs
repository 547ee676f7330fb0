// Part of a stand-in for the Unity engine: Rect.
using System.Globalization;

namespace UnityEngine
{
	/// <summary>
	/// A rectangle from its top-left corner (x, y) with y growing downwards, as GUI uses it.
	/// Setting xMin/yMin moves that edge and keeps the opposite one.
	/// </summary>
	public struct Rect
	{
		float _xMin;
		float _yMin;
		float _width;
		float _height;

		public Rect(float left, float top, float width, float height)
		{
			_xMin = left;
			_yMin = top;
			_width = width;
			_height = height;
		}

		public float x { get { return _xMin; } set { _xMin = value; } }
		public float y { get { return _yMin; } set { _yMin = value; } }
		public float width { get { return _width; } set { _width = value; } }
		public float height { get { return _height; } set { _height = value; } }

		public float xMin
		{
			get { return _xMin; }
			set
			{
				float oldXMax = xMax;
				_xMin = value;
				_width = oldXMax - _xMin;
			}
		}

		public float yMin
		{
			get { return _yMin; }
			set
			{
				float oldYMax = yMax;
				_yMin = value;
				_height = oldYMax - _yMin;
			}
		}

		public float xMax
		{
			get { return _width + _xMin; }
			set { _width = value - _xMin; }
		}

		public float yMax
		{
			get { return _height + _yMin; }
			set { _height = value - _yMin; }
		}

		public Vector2 center
		{
			get { return new Vector2(_xMin + _width / 2f, _yMin + _height / 2f); }
			set
			{
				_xMin = value.x - _width / 2f;
				_yMin = value.y - _height / 2f;
			}
		}

		/// <summary>Left and top edges inside, right and bottom edges outside.</summary>
		public bool Contains(Vector2 point)
		{
			return point.x >= xMin && point.x < xMax && point.y >= yMin && point.y < yMax;
		}

		public bool Contains(Vector3 point)
		{
			return point.x >= xMin && point.x < xMax && point.y >= yMin && point.y < yMax;
		}

		public override bool Equals(object other)
		{
			if (!(other is Rect))
				return false;
			Rect r = (Rect)other;
			return x.Equals(r.x) && y.Equals(r.y) && width.Equals(r.width) && height.Equals(r.height);
		}

		public override int GetHashCode()
		{
			return x.GetHashCode() ^ (width.GetHashCode() << 2) ^ (y.GetHashCode() >> 2) ^ (height.GetHashCode() >> 1);
		}

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "(left:{0:F2}, top:{1:F2}, width:{2:F2}, height:{3:F2})", x, y, width, height);
		}
	}
}
