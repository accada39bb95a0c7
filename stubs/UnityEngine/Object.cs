// Stand-in for the Unity engine: Object, GameObject, Component, Behaviour and the inspector attributes, plain state the game's code runs on.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		static int nextId;
		internal bool destroyed;
		int id;
		string _name;
		public virtual string name { get => _name ?? ""; set => _name = value; }
		public int GetInstanceID() => id != 0 ? id : (id = ++nextId);
		/// <summary>
		/// Prints the short type name, as in "Crate (GameObject)", while Unity prints the full one,
		/// as in "Crate (UnityEngine.GameObject)".
		/// </summary>
		public override string ToString() => name + " (" + GetType().Name + ")";
		public override int GetHashCode() => GetInstanceID();
		public override bool Equals(object o) => o is Object x ? this == x : o == null && destroyed;
		public static bool operator ==(Object a, Object b)
		{
			bool an = ReferenceEquals(a, null) || a.destroyed, bn = ReferenceEquals(b, null) || b.destroyed;
			if (an || bn) return an && bn;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) => !(a == b);
		public static implicit operator bool(Object o) => !ReferenceEquals(o, null) && !o.destroyed;

		public static void Destroy(Object obj) => Destroy(obj, 0f);
		public static void Destroy(Object obj, float t) { if (obj) EngineHost.QueueDestroy(obj, t); }
		public static void DestroyImmediate(Object obj) => EngineHost.DestroyNow(obj);
		public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Clone(original, null, null);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Cloner.Clone(original, position, rotation);
	}

	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool _activeSelf = true;
		public int layer;
		string _tag = "Untagged";
		/// <summary>
		/// This stub takes any string as a tag and turns null into "Untagged", unlike Unity, which
		/// throws for a tag that is not defined in the project.
		/// </summary>
		public string tag { get => _tag; set => _tag = value ?? "Untagged"; }

		public GameObject(string name) : this(name, true) { }
		internal GameObject(string name, bool register)
		{
			this.name = name;
			components.Add(new Transform { go = this });
			if (register) EngineHost.Objects.Add(this);
		}
		public Transform transform => (Transform)components[0];
		public GameObject gameObject => this;
		public bool activeSelf => _activeSelf;
		public bool activeInHierarchy
		{
			get
			{
				for (Transform t = transform; t != null; t = t.parentT) if (!t.go._activeSelf) return false;
				return !destroyed;
			}
		}
		public void SetActive(bool value)
		{
			if (_activeSelf == value || destroyed) return;
			bool was = activeInHierarchy;
			_activeSelf = value;
			bool now = activeInHierarchy;
			if (was != now) { if (now) EngineHost.Activate(this); else EngineHost.Deactivate(this); }
		}
		public bool CompareTag(string t) => tag == t;
		public static GameObject Find(string name)
		{
			if (name.Contains("/"))
			{
				string[] parts = name.TrimStart('/').Split('/', 2);
				foreach (GameObject g in EngineHost.Objects)
					if (!g.destroyed && g.transform.parentT == null && g.name == parts[0] && g.activeInHierarchy)
					{
						Transform t = g.transform.Find(parts[1]);
						if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
					}
				return null;
			}
			foreach (GameObject g in EngineHost.Objects) if (!g.destroyed && g.name == name && g.activeInHierarchy) return g;
			return null;
		}
		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		public Component AddComponent(Type type)
		{
			Component c = (Component)Activator.CreateInstance(type, true);
			c.go = this;
			components.Add(c);
			if (activeInHierarchy) EngineHost.Awaken(c);
			return c;
		}
		public T GetComponent<T>() { foreach (Component c in components) if (c is T t && !c.destroyed) return t; return default; }
		public T[] GetComponents<T>() { var l = new List<T>(); foreach (Component c in components) if (c is T t && !c.destroyed) l.Add(t); return l.ToArray(); }
		public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
		public T GetComponentInChildren<T>(bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy) return default;
			T t = GetComponent<T>();
			if (t != null) return t;
			foreach (Transform c in transform.children)
			{
				if (!includeInactive && !c.go._activeSelf) continue;
				t = c.go.GetComponentInChildren<T>(includeInactive);
				if (t != null) return t;
			}
			return default;
		}
		public T[] GetComponentsInChildren<T>(bool includeInactive) { var l = new List<T>(); if (includeInactive || activeInHierarchy) Collect(l, includeInactive); return l.ToArray(); }
		void Collect<T>(List<T> l, bool includeInactive)
		{
			l.AddRange(GetComponents<T>());
			foreach (Transform c in transform.children) if (includeInactive || c.go._activeSelf) c.go.Collect(l, includeInactive);
		}
		public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
		public T GetComponentInParent<T>(bool includeInactive)
		{
			for (Transform p = transform; p != null; p = p.parentT)
			{
				if (!includeInactive && !p.go.activeInHierarchy) continue;
				T t = p.go.GetComponent<T>();
				if (t != null) return t;
			}
			return default;
		}
		public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
		public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
		public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool any = false;
			foreach (Component c in components.ToArray())
				if (c is MonoBehaviour m && !m.destroyed) any |= EngineHost.CallMessage(m, methodName, value);
			if (!any && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}
	}

	public class Component : Object
	{
		internal GameObject go;
		public GameObject gameObject => go;
		public Transform transform => go?.transform;
		internal virtual void Activated() { }
		public override string name { get => go != null ? go.name : base.name; set { if (go != null) go.name = value; else base.name = value; } }
		public bool CompareTag(string t) => go.CompareTag(t);
		public T GetComponent<T>() => go.GetComponent<T>();
		public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>(false);
		public T[] GetComponentsInChildren<T>() => go.GetComponentsInChildren<T>(false);
		public T[] GetComponentsInChildren<T>(bool includeInactive) => go.GetComponentsInChildren<T>(includeInactive);
		public T GetComponentInParent<T>() => go.GetComponentInParent<T>();
	}

	public class Behaviour : Component
	{
		internal bool _enabled = true;
		public bool enabled
		{
			get => _enabled;
			set
			{
				if (_enabled == value) return;
				_enabled = value;
				if (this is MonoBehaviour m && !destroyed) EngineHost.EnabledChanged(m);
			}
		}
	}

	/// <summary>
	/// These attributes drop their text here, while Unity's keep it in a public field (header,
	/// tooltip, menuItem).
	/// </summary>
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
	[AttributeUsage(AttributeTargets.Field)] public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
	[AttributeUsage(AttributeTargets.Method)] public class ContextMenu : Attribute { public ContextMenu(string itemName) { } }
}
