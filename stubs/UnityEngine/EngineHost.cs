// Stand-in for the Unity engine: the player loop (lifecycle, frames, coroutines, destroy, Instantiate), driven by the host program.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	public static class EngineHost
	{
		public static float FrameTime = 1f / 60f;
		public static Action<string> Log = Console.WriteLine;
		public static bool QuitRequested { get; internal set; }

		internal static readonly List<GameObject> Objects = new List<GameObject>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<KeyValuePair<Object, float>> pendingDestroy = new List<KeyValuePair<Object, float>>();
		static float fixedAccumulator;
		static bool quitDone;

		public static void Frames(int count) { for (int i = 0; i < count; i++) Frame(); }
		public static void Seconds(float seconds) { int n = Mathf.Max(1, (int)Math.Ceiling(seconds / FrameTime - 1e-4)); Frames(n); }

		[MethodImpl(MethodImplOptions.AggressiveOptimization)]
		public static void Frame()
		{
			Time.BeginFrame(FrameTime);
			var list = new List<MonoBehaviour>();
			foreach (GameObject g in Objects.ToArray())
				foreach (Component c in g.components) if (c is MonoBehaviour m) list.Add(m);
			foreach (MonoBehaviour m in list)
				if (m.enabledCalled && !m.started && !m.destroyed) { m.started = true; Run(m, "Start", null, true); }
			if (Time.timeScale > 0f)
			{
				fixedAccumulator = Mathf.Min(fixedAccumulator + Time.deltaTime, Time.maximumDeltaTime);
				while (fixedAccumulator >= Time.fixedDeltaTime - 1e-6f)
				{
					fixedAccumulator -= Time.fixedDeltaTime;
					Time.BeginFixed();
					foreach (MonoBehaviour m in list) if (Running(m)) Run(m, "FixedUpdate", null, false);
					Physics.Simulate(Time.fixedDeltaTime);
					Time.EndFixed();
				}
			}
			foreach (MonoBehaviour m in list) if (Running(m)) Run(m, "Update", null, false);
			RunCoroutines(false);
			foreach (MonoBehaviour m in list) if (Running(m)) Run(m, "LateUpdate", null, false);
			UpdateRenderersAndAudio();
			RunCoroutines(true);
			foreach (var p in pendingDestroy.ToArray())
				if (p.Value <= Time.time) { pendingDestroy.Remove(p); DestroyNow(p.Key); }
			Input.EndFrame();
		}

		static bool Running(MonoBehaviour m) => m.started && m.enabledCalled && !m.destroyed;

		public static void Reset()
		{
			foreach (GameObject g in Objects.ToArray()) if (g.transform.parentT == null) DestroyNow(g);
			foreach (GameObject g in Objects.ToArray()) DestroyNow(g);
			Objects.Clear(); coroutines.Clear(); pendingDestroy.Clear();
			fixedAccumulator = 0; quitDone = false; QuitRequested = false;
			Time.Reset(); Input.Reset(); Physics.Reset(); Application.Reset(); Screen.Reset(); PlayerPrefs.Forget();
			AudioListener.pause = false;
		}

		public static void Quit()
		{
			if (quitDone) return;
			quitDone = true;
			Broadcast("OnApplicationQuit", null);
			PlayerPrefs.Save();
		}

		static void Broadcast(string method, object arg)
		{
			foreach (GameObject g in Objects.ToArray())
				if (!g.destroyed && g.activeInHierarchy)
					foreach (Component c in g.components.ToArray()) if (c is MonoBehaviour m && !m.destroyed) CallMessage(m, method, arg);
		}

		// ---- lifecycle ----
		internal static void Activate(GameObject g)
		{
			foreach (Component c in g.components.ToArray()) if (!c.destroyed && g.activeInHierarchy) Awaken(c);
			foreach (Transform ch in g.transform.children.ToArray()) if (ch.go._activeSelf && g.activeInHierarchy) Activate(ch.go);
		}

		internal static void Awaken(Component c)
		{
			if (!(c is MonoBehaviour m)) { c.Activated(); return; }
			if (!m.awoken) { m.awoken = true; Run(m, "Awake", null, false); }
			if (m._enabled && !m.enabledCalled && !m.destroyed && m.go.activeInHierarchy) { m.enabledCalled = true; Run(m, "OnEnable", null, false); }
		}

		internal static void Deactivate(GameObject g)
		{
			foreach (Component c in g.components.ToArray())
				if (c is MonoBehaviour m)
				{
					StopCoroutines(m);
					if (m.enabledCalled) { m.enabledCalled = false; Run(m, "OnDisable", null, false); }
				}
			foreach (Transform ch in g.transform.children.ToArray()) if (ch.go._activeSelf) Deactivate(ch.go);
		}

		internal static void EnabledChanged(MonoBehaviour m)
		{
			if (m.go == null || !m.go.activeInHierarchy) return;
			if (m._enabled) { if (!m.awoken || !m.enabledCalled) Awaken(m); }
			else if (m.enabledCalled) { m.enabledCalled = false; Run(m, "OnDisable", null, false); }
		}

		// ---- destroy ----
		internal static void QueueDestroy(Object o, float t) => pendingDestroy.Add(new KeyValuePair<Object, float>(o, Time.time + t));

		internal static void DestroyNow(Object o)
		{
			if (!o) return;
			if (o is GameObject g)
			{
				if (g.activeInHierarchy) Deactivate(g);
				DestroyTree(g);
				g.transform.parentT?.children.Remove(g.transform);
			}
			else if (o is Component c)
			{
				// Destroying a Transform is silently ignored here. Unity does not destroy it
				// either, but it logs an error saying to destroy the GameObject instead.
				if (c is Transform) return;
				if (c is MonoBehaviour m)
				{
					StopCoroutines(m);
					if (m.enabledCalled) { m.enabledCalled = false; Run(m, "OnDisable", null, false); }
					if (m.awoken) Run(m, "OnDestroy", null, false);
				}
				c.destroyed = true;
				c.go.components.Remove(c);
			}
			else o.destroyed = true;
		}

		static void DestroyTree(GameObject g)
		{
			foreach (Transform ch in g.transform.children.ToArray()) DestroyTree(ch.go);
			foreach (Component c in g.components.ToArray())
			{
				if (c is MonoBehaviour m) { StopCoroutines(m); if (m.awoken && !m.destroyed) Run(m, "OnDestroy", null, false); }
				c.destroyed = true;
			}
			g.destroyed = true;
			Objects.Remove(g);
		}

		// ---- messages (lifecycle methods are found by name, private included; cached per type) ----
		sealed class Msg { public MethodInfo mi; public int n; public Type pt; }
		static readonly Dictionary<Type, Dictionary<string, Msg[]>> cache = new Dictionary<Type, Dictionary<string, Msg[]>>();

		static Msg[] Lookup(Type type, string name)
		{
			if (!cache.TryGetValue(type, out var d)) cache[type] = d = new Dictionary<string, Msg[]>();
			if (d.TryGetValue(name, out var r)) return r;
			var l = new List<Msg>();
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (MethodInfo mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (mi.Name == name && !mi.IsGenericMethodDefinition)
					{
						ParameterInfo[] ps = mi.GetParameters();
						if (ps.Length <= 1 && !l.Exists(x => x.n == ps.Length)) l.Add(new Msg { mi = mi, n = ps.Length, pt = ps.Length == 1 ? ps[0].ParameterType : null });
					}
			return d[name] = l.Count == 0 ? null : l.ToArray();
		}

		internal static bool CallMessage(MonoBehaviour m, string name, object arg)
		{
			CallMessageResult(m, name, arg, out bool found);
			return found;
		}

		internal static object CallMessageResult(MonoBehaviour m, string name, object arg, out bool found)
		{
			Msg[] ms = Lookup(m.GetType(), name);
			found = ms != null;
			if (ms == null) return null;
			Msg pick = null;
			foreach (Msg x in ms) if (x.n == 1 && arg != null && x.pt.IsInstanceOfType(arg)) pick = x;
			if (pick == null) foreach (Msg x in ms) if (x.n == 0) pick = x;
			if (pick == null) pick = ms[0];
			object[] args = pick.n == 0 ? null : new[] { arg ?? (pick.pt.IsValueType ? Activator.CreateInstance(pick.pt) : null) };
			try { return pick.mi.Invoke(m, args); }
			catch (TargetInvocationException e) { LogException(e.InnerException); }
			catch (ArgumentException e) { LogException(e); }
			return null;
		}

		static void Run(MonoBehaviour m, string name, object arg, bool coroutineOk)
		{
			object r = CallMessageResult(m, name, arg, out bool found);
			if (coroutineOk && r is IEnumerator e && m.go.activeInHierarchy) StartCoroutine(m, e);
		}

		internal static void LogException(Exception e) => Log(e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace);

		// ---- coroutines ----
		internal static Coroutine StartCoroutine(MonoBehaviour m, IEnumerator routine)
		{
			if (routine == null) return null;
			if (!m.go.activeInHierarchy) { Debug.LogError("Coroutine couldn't be started because the the game object '" + m.name + "' is inactive!"); return null; }
			var co = new Coroutine { owner = m };
			co.stack.Push(routine);
			coroutines.Add(co);
			Step(co);
			return co;
		}

		internal static void StopCoroutines(MonoBehaviour m) { foreach (Coroutine c in coroutines) if (c.owner == m) c.done = true; }

		static void Step(Coroutine co)
		{
			co.stepped = Time.frameCount;
			while (!co.done)
			{
				IEnumerator top = co.stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e) { LogException(e); co.done = true; return; }
				if (co.done) return;
				if (!more) { co.stack.Pop(); if (co.stack.Count == 0) co.done = true; continue; }
				switch (top.Current)
				{
					case WaitForSeconds w: co.kind = 1; co.until = Time.time + w.seconds; return;
					case WaitForSecondsRealtime r: co.kind = 2; co.until = Time.realtimeSinceStartup + r.waitTime; return;
					case WaitForEndOfFrame _: co.kind = 3; return;
					case Coroutine c: co.kind = c.done ? 0 : 4; co.waitFor = c; return;
					case IEnumerator e: co.stack.Push(e); continue;
					default: co.kind = 0; return;
				}
			}
		}

		[MethodImpl(MethodImplOptions.AggressiveOptimization)]
		static void RunCoroutines(bool endOfFrame)
		{
			foreach (Coroutine co in coroutines.ToArray())
			{
				if (co.done) continue;
				if (!co.owner || !co.owner.go.activeInHierarchy) { co.done = true; continue; }
				bool ready = endOfFrame ? co.kind == 3
					: co.stepped != Time.frameCount && (co.kind == 0 || (co.kind == 1 && Time.time >= co.until) || (co.kind == 2 && Time.realtimeSinceStartup >= co.until) || (co.kind == 4 && co.waitFor.done));
				if (ready) Step(co);
			}
			coroutines.RemoveAll(c => c.done);
		}

		// ---- renderer visibility and audio playback, once a frame ----
		[MethodImpl(MethodImplOptions.AggressiveOptimization)]
		static void UpdateRenderersAndAudio()
		{
			// Only Camera.main decides visibility here, while Unity sends OnBecameVisible and
			// OnBecameInvisible for any camera, the Editor's scene view included.
			Camera cam = Camera.main;
			foreach (GameObject g in Objects.ToArray())
			{
				if (g.destroyed) continue;
				bool active = g.activeInHierarchy;
				foreach (Component c in g.components.ToArray())
				{
					if (c is Renderer r)
					{
						bool vis = active && r.enabled && cam != null && cam.Sees(r);
						if (vis != r.isVisible && !r.destroyed)
						{
							r.isVisible = vis;
							g.SendMessage(vis ? "OnBecameVisible" : "OnBecameInvisible", SendMessageOptions.DontRequireReceiver);
						}
					}
					else if (c is AudioSource a) a.Advance(Time.unscaledDeltaTime);
				}
			}
		}
	}

	// Instantiate: clones a hierarchy, copying fields and pointing references inside it at the clones.
	static class Cloner
	{
		static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

		/// <summary>
		/// Gathers every instance field, private and non-serialized ones included. A clone
		/// therefore carries runtime state that Unity's Instantiate, which copies serialized fields
		/// only, would leave at its initial value.
		/// </summary>
		static FieldInfo[] Fields(Type type)
		{
			if (fieldCache.TryGetValue(type, out var f)) return f;
			var l = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo fi in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!fi.IsInitOnly || t.Assembly != typeof(Cloner).Assembly) l.Add(fi);
			return fieldCache[type] = l.ToArray();
		}

		internal static Object Clone(Object original, Vector3? pos, Quaternion? rot)
		{
			GameObject src = original as GameObject ?? (original as Component)?.gameObject;
			if (src == null)
			{
				// Fields are copied as they are, so the copy shares arrays, lists and other
				// referenced objects with the original. Unity's Instantiate gives such a copy its
				// own serialized arrays and lists.
				Object copy = (Object)RuntimeHelpers.GetUninitializedObject(original.GetType());
				foreach (FieldInfo fi in Fields(original.GetType())) fi.SetValue(copy, fi.GetValue(original));
				copy.name = original.name + "(Clone)";
				return copy;
			}
			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			var pairs = new List<KeyValuePair<Component, Component>>();
			var made = new List<GameObject>();
			GameObject root = CloneTree(src, map, pairs, made);
			foreach (var p in pairs)
			{
				foreach (FieldInfo fi in Fields(p.Key.GetType())) fi.SetValue(p.Value, Value(fi.GetValue(p.Key), map));
				if (p.Key is Behaviour b) ((Behaviour)p.Value)._enabled = b._enabled;
			}
			root.name = src.name + "(Clone)";
			Transform t = root.transform;
			if (pos.HasValue) { t.position = pos.Value; t.rotation = rot.Value; }
			else { t.position = src.transform.position; t.rotation = src.transform.rotation; t.localScale = src.transform.lossyScale; }
			EngineHost.Objects.AddRange(made);
			if (root.activeInHierarchy) EngineHost.Activate(root);
			return (Object)map[original];
		}

		static GameObject CloneTree(GameObject src, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs, List<GameObject> made)
		{
			var g = new GameObject(src.name, false) { layer = src.layer, tag = src.tag };
			g._activeSelf = src._activeSelf;
			made.Add(g);
			map[src] = g;
			Transform st = src.transform, t = g.transform;
			map[st] = t;
			t.localPosition = st.localPosition; t.localRotation = st.localRotation; t.localScale = st.localScale;
			foreach (Component c in src.components)
			{
				if (c is Transform || c.destroyed) continue;
				var n = (Component)Activator.CreateInstance(c.GetType(), true);
				n.go = g;
				g.components.Add(n);
				map[c] = n;
				pairs.Add(new KeyValuePair<Component, Component>(c, n));
			}
			foreach (Transform ch in st.children)
			{
				GameObject cg = CloneTree(ch.go, map, pairs, made);
				cg.transform.parentT = t;
				t.children.Add(cg.transform);
			}
			return g;
		}

		static object Value(object v, Dictionary<object, object> map)
		{
			if (v == null) return null;
			if (v is Object o) return map.TryGetValue(o, out object r) ? r : o;
			Type t = v.GetType();
			if (t.IsValueType || v is string || v is Delegate) return v;
			if (map.TryGetValue(v, out object done)) return done;
			if (v is Array a)
			{
				var na = (Array)a.Clone();
				map[v] = na;
				if (!t.GetElementType().IsValueType) for (int i = 0; i < na.Length; i++) na.SetValue(Value(a.GetValue(i), map), i);
				return na;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				var src = (IList)v;
				var nl = (IList)Activator.CreateInstance(t, src.Count);
				map[v] = nl;
				bool vt = t.GetGenericArguments()[0].IsValueType;
				foreach (object e in src) nl.Add(vt ? e : Value(e, map));
				return nl;
			}
			if (t.IsSerializable && t.Assembly != typeof(object).Assembly)
			{
				object n = RuntimeHelpers.GetUninitializedObject(t);
				map[v] = n;
				for (Type b = t; b != null && b != typeof(object); b = b.BaseType)
					foreach (FieldInfo fi in b.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						fi.SetValue(n, Value(fi.GetValue(v), map));
				return n;
			}
			// Anything else, such as a Dictionary or a type not marked serializable, comes back as
			// the same reference, so clone and original share it. Unity serializes neither of
			// these, so neither is copied into its clone.
			return v;
		}
	}
}
