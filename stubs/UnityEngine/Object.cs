// Stand-in for the Unity engine's object model (UnityEngine.Object, GameObject, Component, Transform,
// Behaviour, MonoBehaviour, ScriptableObject): the hierarchy, components, SetActive, SendMessage,
// Instantiate and Destroy, with the lifecycle calls made by PlayerLoop.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public enum SendMessageOptions { DontRequireReceiver }

	[AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }

	public class Object
	{
		internal bool mDestroyed;
		public virtual string name { get; set; }

		public static bool operator ==(Object a, Object b)
		{
			if (IsNull(a) || IsNull(b)) return IsNull(a) && IsNull(b);
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public override bool Equals(object o) { return ReferenceEquals(this, o); }
		public override int GetHashCode() { return base.GetHashCode(); }
		private static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.mDestroyed; }

		public static void Destroy(Object obj) { PlayerLoop.Destroy(obj); }

		public static Object Instantiate(Object original) { return Clone(original); }
		public static T Instantiate<T>(T original) where T : Object { return (T)Clone(original); }

		private static Object Clone(Object original)
		{
			// Unity copies a ScriptableObject's serialized fields by value when instantiating it.
			// This stub's memberwise copy shares any referenced list or object between the
			// original and the copy.
			if (!(original is GameObject) && !(original is Component)) return (Object)original.MemberwiseClone();
			GameObject go = original as GameObject ?? ((Component)original).gameObject;
			var map = new Dictionary<Object, Object>();
			GameObject copy = go.CloneHierarchy(map, null);
			copy.name = go.name + "(Clone)";
			copy.mActiveSelf |= Resources.IsTemplate(go);
			foreach (var pair in map)
				if (pair.Value is Component && !(pair.Value is Transform)) Remap((Component)pair.Value, map);
			copy.transform.Activated();
			return map[original];
		}

		// Points the references of a cloned component at the clones of the objects they name.
		private static void Remap(Component c, Dictionary<Object, Object> map)
		{
			// Only fields holding an Object, or an array of them, are remapped, and fields
			// declared on MonoBehaviour or its bases are skipped. Unity also remaps references
			// held in a List of objects.
			for (Type t = c.GetType(); t != typeof(MonoBehaviour) && t != null; t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					object v = f.GetValue(c);
					Object o = v as Object;
					if (o != null && map.ContainsKey(o)) f.SetValue(c, map[o]);
					else if (v is Array && typeof(Object).IsAssignableFrom(f.FieldType.GetElementType()))
					{
						Array src = (Array)v, dst = Array.CreateInstance(f.FieldType.GetElementType(), src.Length);
						for (int i = 0; i < src.Length; i++) { Object e = src.GetValue(i) as Object; dst.SetValue(e != null && map.ContainsKey(e) ? map[e] : e, i); }
						f.SetValue(c, dst);
					}
				}
			}
		}
	}

	public class ScriptableObject : Object
	{
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> mComponents = new List<Component>();
		internal bool mActiveSelf = true;
		private readonly Transform mTransform;

		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			mTransform = (Transform)AddComponent(typeof(Transform));
			PlayerLoop.Track(this);
			foreach (Type t in components) AddComponent(t);
		}

		public Transform transform { get { return mTransform; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return mActiveSelf; } }
		public bool activeInHierarchy
		{
			get { return mActiveSelf && (mTransform.parent == null || mTransform.parent.gameObject.activeInHierarchy); }
		}

		public void SetActive(bool value)
		{
			if (mActiveSelf == value) return;
			bool was = activeInHierarchy;
			mActiveSelf = value;
			if (!was && activeInHierarchy) mTransform.Activated();
			else if (was && !activeInHierarchy) mTransform.Deactivated();
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type type)
		{
			Component c = (Component)Activator.CreateInstance(type, true);
			c.mGameObject = this;
			mComponents.Add(c);
			MonoBehaviour b = c as MonoBehaviour;
			if (b != null) PlayerLoop.Register(b);
			return c;
		}

		public T GetComponent<T>() { return mComponents.OfType<T>().FirstOrDefault(); }
		public T[] GetComponents<T>() { return mComponents.OfType<T>().ToArray(); }
		public T GetComponentInChildren<T>() { return GetComponentsInChildren<T>().FirstOrDefault(); }
		public T[] GetComponentsInChildren<T>()
		{
			var found = new List<T>();
			Collect(found);
			return found.ToArray();
		}
		private void Collect<T>(List<T> found)
		{
			if (!activeInHierarchy) return;
			found.AddRange(mComponents.OfType<T>());
			foreach (Transform child in mTransform.mChildren.ToArray()) child.gameObject.Collect(found);
		}

		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			foreach (MonoBehaviour b in mComponents.OfType<MonoBehaviour>().ToArray())
				PlayerLoop.Call(b, methodName, value == null ? new object[0] : new[] { value });
		}

		public static GameObject Find(string name)
		{
			return PlayerLoop.AllGameObjects().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
		}

		internal GameObject CloneHierarchy(Dictionary<Object, Object> map, Transform parent)
		{
			GameObject copy = new GameObject(name);
			copy.mActiveSelf = mActiveSelf;
			map[this] = copy;
			map[mTransform] = copy.mTransform;
			copy.mTransform.localPosition = mTransform.localPosition;
			copy.mTransform.localRotation = mTransform.localRotation;
			copy.mTransform.localScale = mTransform.localScale;
			copy.mTransform.mParent = parent;
			if (parent != null) parent.mChildren.Add(copy.mTransform);
			foreach (Component c in mComponents)
			{
				if (c is Transform) continue;
				Component cc = c.ShallowCopy();
				cc.mGameObject = copy;
				copy.mComponents.Add(cc);
				map[c] = cc;
				if (cc is MonoBehaviour) PlayerLoop.Track((MonoBehaviour)cc);
			}
			foreach (Transform child in mTransform.mChildren) child.gameObject.CloneHierarchy(map, copy.mTransform);
			return copy;
		}
	}

	public class Component : Object
	{
		internal GameObject mGameObject;
		public GameObject gameObject { get { return mGameObject; } }
		public Transform transform { get { return mGameObject.transform; } }
		public override string name { get { return mGameObject.name; } set { mGameObject.name = value; } }
		public Renderer renderer { get { return mGameObject.GetComponent<Renderer>(); } }

		public T GetComponent<T>() { return mGameObject.GetComponent<T>(); }
		public T GetComponentInChildren<T>() { return mGameObject.GetComponentInChildren<T>(); }
		/// <summary>
		/// The memberwise copy keeps every field, private unserialized ones included, and shares
		/// referenced lists and objects with the original. Unity's Instantiate copies only
		/// serialized fields, each by value, and leaves the rest as the constructor sets them.
		/// </summary>
		internal Component ShallowCopy()
		{
			Component c = (Component)MemberwiseClone();
			MonoBehaviour b = c as MonoBehaviour;
			if (b != null) b.ResetLifecycle();
			return c;
		}
	}

	public class Behaviour : Component
	{
		internal bool mEnabled = true;
		public bool enabled
		{
			get { return mEnabled; }
			set
			{
				if (mEnabled == value) return;
				mEnabled = value;
				MonoBehaviour b = this as MonoBehaviour;
				if (b != null && b.mAwoken && gameObject.activeInHierarchy) PlayerLoop.Call(b, value ? "OnEnable" : "OnDisable");
			}
		}
		public bool isActiveAndEnabled { get { return mEnabled && gameObject.activeInHierarchy; } }
	}

	public class Transform : Component
	{
		internal Transform mParent;
		internal readonly List<Transform> mChildren = new List<Transform>();
		public Vector3 localPosition = Vector3.zero;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = Vector3.one;

		public Transform parent
		{
			get { return mParent; }
			set { SetParent(value, true); }
		}
		public void SetParent(Transform p, bool worldPositionStays)
		{
			Vector3 pos = position; Quaternion rot = rotation; Vector3 scale = lossyScale;
			bool was = gameObject.activeInHierarchy;
			if (mParent != null) mParent.mChildren.Remove(this);
			mParent = p;
			if (p != null) p.mChildren.Add(this);
			if (worldPositionStays)
			{
				position = pos; rotation = rot;
				Vector3 ps = p == null ? Vector3.one : p.lossyScale;
				localScale = new Vector3(scale.x / ps.x, scale.y / ps.y, scale.z / ps.z);
			}
			if (!was && gameObject.activeInHierarchy) Activated();
			else if (was && !gameObject.activeInHierarchy) Deactivated();
		}

		public Vector3 lossyScale { get { return mParent == null ? localScale : Vector3.Scale(mParent.lossyScale, localScale); } }
		public Vector3 position
		{
			get { return mParent == null ? localPosition : mParent.TransformPoint(localPosition); }
			set { localPosition = mParent == null ? value : mParent.InverseTransformPoint(value); }
		}
		public Quaternion rotation
		{
			get { return mParent == null ? localRotation : mParent.rotation * localRotation; }
			set { localRotation = mParent == null ? value : Quaternion.Inverse(mParent.rotation) * value; }
		}

		public Vector3 TransformPoint(Vector3 p) { return position + rotation * Vector3.Scale(lossyScale, p); }
		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 s = lossyScale, l = Quaternion.Inverse(rotation) * (p - position);
			return new Vector3(l.x / s.x, l.y / s.y, l.z / s.z);
		}
		public void Rotate(Vector3 eulers) { localRotation = localRotation * Quaternion.Euler(eulers); }
		public void Rotate(float x, float y, float z) { Rotate(new Vector3(x, y, z)); }

		public int childCount { get { return mChildren.Count; } }
		public Transform GetChild(int index) { return mChildren[index]; }

		// Hierarchy activation: Awake on first activation, then OnEnable; OnDisable when it goes inactive.
		internal void Activated()
		{
			if (!gameObject.activeInHierarchy) return;
			foreach (MonoBehaviour b in gameObject.mComponents.OfType<MonoBehaviour>().ToArray()) PlayerLoop.Activate(b);
			foreach (Transform c in mChildren.ToArray()) c.Activated();
		}
		internal void Deactivated()
		{
			foreach (MonoBehaviour b in gameObject.mComponents.OfType<MonoBehaviour>().ToArray()) PlayerLoop.Deactivate(b);
			foreach (Transform c in mChildren.ToArray()) c.Deactivated();
		}
	}
}
