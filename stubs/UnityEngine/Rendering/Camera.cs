// Part of a stand-in for the Unity engine: cameras. A camera renders nothing, but it sends its render messages and
// does the real projection maths from its transform: it looks along its +Z, screen y grows from the bottom and the
// z of a screen or viewport point is the distance along the view axis.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Camera : Behaviour
	{
		float _aspect = -1f;
		bool _rendering;

		public float fieldOfView { get; set; } = 60f;
		public float fov { get { return fieldOfView; } set { fieldOfView = value; } }
		internal bool orthographic { get; set; }
		internal float orthographicSize { get; set; } = 5f;
		internal int cullingMask { get; set; } = -1;

		/// <summary>The whole screen: a camera draws to all of it.</summary>
		internal Rect pixelRect
		{
			get { return new Rect(0f, 0f, Screen.width, Screen.height); }
		}
		internal float pixelWidth { get { return pixelRect.width; } }
		internal float pixelHeight { get { return pixelRect.height; } }

		/// <summary>Width over height: the screen's until it is set.</summary>
		public float aspect { get { return _aspect > 0f ? _aspect : pixelWidth / pixelHeight; } set { _aspect = value; } }

		/// <summary>The camera rendering now, while it sends its render messages.</summary>
		public static Camera current { get; private set; }

		/// <summary>The first enabled camera tagged "MainCamera", else the first enabled camera.</summary>
		public static Camera main
		{
			get
			{
				Camera[] cameras = allCameras;
				foreach (Camera c in cameras) if (c.tag == "MainCamera") return c;
				return cameras.Length > 0 ? cameras[0] : null;
			}
		}

		internal static Camera[] allCameras
		{
			get
			{
				List<Camera> cameras = new List<Camera>();
				foreach (GameObject o in Engine.SceneObjects())
					foreach (Component c in o._components)
						if (c is Camera && c.Running) cameras.Add((Camera)c);
				return cameras.ToArray();
			}
		}

		/// <summary>The engine's render pass: every enabled camera renders.</summary>
		internal static void RenderAll()
		{
			foreach (Camera c in allCameras) if (c.Running) c.Render();
		}

		/// <summary>
		/// Renders nothing: renderers that come into (or leave) view get OnBecameVisible (OnBecameInvisible), and the
		/// scripts on the camera get OnPreRender, then OnPostRender.
		/// </summary>
		public void Render()
		{
			if (_rendering) return;
			_rendering = true;
			Camera previous = current;
			current = this;
			try
			{
				foreach (GameObject o in Engine.SceneObjects())
					foreach (Component c in o._components.ToArray())
					{
						Renderer r = c as Renderer;
						if (r == null) continue;
						bool visible = r.isVisible && (cullingMask & (1 << o.layer)) != 0;
						if (visible == r._seen) continue;
						r._seen = visible;
						Notify(o, visible ? "OnBecameVisible" : "OnBecameInvisible");
					}
				Notify(gameObject, "OnPreRender");
				Notify(gameObject, "OnPostRender");
			}
			finally
			{
				current = previous;
				_rendering = false;
			}
		}

		static void Notify(GameObject o, string message)
		{
			foreach (Component c in o._components.ToArray())
				if (c is MonoBehaviour && c.Running) Engine.Call(c, message, null);
		}

		Vector3 ToCamera(Vector3 world) { return Quaternion.Inverse(transform.rotation) * (world - transform.position); }
		Vector3 ToWorld(Vector3 local) { return transform.position + transform.rotation * local; }

		/// <summary>Half the view's height at a distance of 1 (perspective) or in all (orthographic).</summary>
		float HalfHeight(float distance) { return orthographic ? orthographicSize : distance * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad); }

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 p = ToCamera(position);
			float half = HalfHeight(p.z);
			return new Vector3(0.5f + 0.5f * p.x / (half * aspect), 0.5f + 0.5f * p.y / half, p.z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			float half = HalfHeight(position.z);
			return ToWorld(new Vector3((position.x - 0.5f) * 2f * half * aspect, (position.y - 0.5f) * 2f * half, position.z));
		}

		public Vector3 WorldToScreenPoint(Vector3 position) { return ViewportToScreenPoint(WorldToViewportPoint(position)); }

		internal Vector3 ViewportToScreenPoint(Vector3 position)
		{
			Rect r = pixelRect;
			return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z);
		}
	}
}
