// Stand-in for the Unity engine's rendering, physics and editor-attribute types that the phone app names
// (Color32, Camera, Material, Renderer, Mesh, MeshFilter, RenderTexture, GUIStyle, Ray, Physics, Collider,
// ExecuteInEditMode, AddComponentMenu) and for the members it calls on the existing stand-ins
// (Color arithmetic, Texture2D.SetPixels/Apply, Component.camera), as extensions.
using System;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditModeAttribute : Attribute { }
	[AttributeUsage(AttributeTargets.Class)] public sealed class AddComponentMenuAttribute : Attribute
	{
		public AddComponentMenuAttribute(string menuName) { }
	}

	[Serializable]
	public struct Color32
	{
		public byte r, g, b, a;
		public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }
		private static byte ToByte(float f) { return (byte)Math.Round(Mathf.Clamp01(f) * 255f); }
		public static implicit operator Color32(Color c) { return new Color32(ToByte(c.r), ToByte(c.g), ToByte(c.b), ToByte(c.a)); }
		public static implicit operator Color(Color32 c) { return new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f); }
	}

	public static class RenderingExtensions
	{
		extension(Color)
		{
			public static Color operator +(Color x, Color y) { return new Color(x.r + y.r, x.g + y.g, x.b + y.b, x.a + y.a); }
			public static Color operator -(Color x, Color y) { return new Color(x.r - y.r, x.g - y.g, x.b - y.b, x.a - y.a); }
			public static Color operator *(Color x, float d) { return new Color(x.r * d, x.g * d, x.b * d, x.a * d); }
		}

		// Unity's shortcut to a sibling Camera.
		extension(Component c)
		{
			public Camera camera { get { return c.GetComponent<Camera>(); } }
		}

		// Nothing is drawn here, so a texture's pixels are not kept.
		public static void SetPixels(this Texture2D texture, Color[] colors) { }
		public static void Apply(this Texture2D texture) { }
	}

	public class Shader : Object
	{
		private Shader() { }
		public static Shader Find(string name) { return new Shader { name = name }; }
	}

	public class Material : Object
	{
		public Material(Shader shader) { }
	}

	public class RenderTexture : Texture
	{
		public RenderTexture(int width, int height, int depth) { mWidth = width; mHeight = height; }
		public void Release() { }
	}

	public class GUIStyle { }

	public class Renderer : Component
	{
		public int sortingOrder;
	}

	public class MeshRenderer : Renderer { }

	public enum MeshTopology { Triangles = 0, Lines = 3, LineStrip = 4 }

	public class Mesh : Object
	{
		private int[] mIndices = new int[0];
		private MeshTopology mTopology = MeshTopology.Triangles;
		public int[] GetIndices(int submesh) { return (int[])mIndices.Clone(); }
		public MeshTopology GetTopology(int submesh) { return mTopology; }
		public void SetIndices(int[] indices, MeshTopology topology, int submesh)
		{
			mIndices = (int[])indices.Clone();
			mTopology = topology;
		}
	}

	public class MeshFilter : Component
	{
		private Mesh mMesh;
		public Mesh mesh
		{
			get { if (mMesh == null) mMesh = new Mesh { name = name }; return mMesh; }
			set { mMesh = value; }
		}
	}

	/// <summary>A camera at its transform, looking along its forward axis over the whole screen.</summary>
	public class Camera : Behaviour
	{
		public int cullingMask = -1;
		public bool orthographic;
		public float orthographicSize = 5f;
		public float fieldOfView = 60f;

		public Ray ScreenPointToRay(Vector3 position)
		{
			float aspect = (float)Screen.width / Screen.height;
			float x = position.x / Screen.width * 2f - 1f, y = position.y / Screen.height * 2f - 1f;
			Quaternion rot = transform.rotation;
			if (orthographic)
				return new Ray(transform.position + rot * new Vector3(x * orthographicSize * aspect, y * orthographicSize, 0), rot * Vector3.forward);
			float h = (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2);
			return new Ray(transform.position, rot * new Vector3(x * h * aspect, y * h, 1));
		}
	}

	public struct Ray
	{
		public Vector3 origin;
		public Vector3 direction;
		public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
		public Vector3 GetPoint(float distance) { return origin + direction * distance; }
	}

	public struct RaycastHit
	{
		public float distance;
		public Collider collider;
	}

	public class Collider : Component
	{
		public bool enabled = true;
		// The distance along the ray at which it enters this collider, or null.
		internal virtual float? Hit(Ray ray) { return null; }
	}

	/// <summary>A box of the given size around center, in its transform's space (rotated and scaled with it).</summary>
	public class BoxCollider : Collider
	{
		public Vector3 center = Vector3.zero;
		public Vector3 size = Vector3.one;

		internal override float? Hit(Ray ray)
		{
			// The ray in the box's own space: points map affinely, so distances along it are kept.
			Vector3 o = transform.InverseTransformPoint(ray.origin) - center;
			Vector3 d = transform.InverseTransformPoint(ray.origin + ray.direction) - center - o;
			float near = float.NegativeInfinity, far = float.PositiveInfinity;
			float[] os = { o.x, o.y, o.z }, ds = { d.x, d.y, d.z }, hs = { size.x / 2, size.y / 2, size.z / 2 };
			for (int i = 0; i < 3; i++)
			{
				if (Math.Abs(ds[i]) < 1e-9f) { if (Math.Abs(os[i]) > hs[i]) return null; continue; }
				float t1 = (-hs[i] - os[i]) / ds[i], t2 = (hs[i] - os[i]) / ds[i];
				near = Math.Max(near, Math.Min(t1, t2));
				far = Math.Min(far, Math.Max(t1, t2));
			}
			if (near > far || far < 0) return null;
			return Math.Max(near, 0);
		}
	}

	/// <summary>
	/// Rays against the active colliders of the objects that carry a script (the ones the player loop knows).
	/// GameObjects have no layers here, so every layer mask matches.
	/// </summary>
	public static class Physics
	{
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			hitInfo = new RaycastHit { distance = float.PositiveInfinity };
			foreach (GameObject go in PlayerLoop.AllGameObjects())
			{
				if (!go.activeInHierarchy) continue;
				foreach (Collider c in go.GetComponents<Collider>())
				{
					if (!c.enabled) continue;
					float? t = c.Hit(ray);
					if (t.HasValue && t.Value <= maxDistance && t.Value < hitInfo.distance)
						hitInfo = new RaycastHit { distance = t.Value, collider = c };
				}
			}
			return hitInfo.collider != null;
		}
	}
}
