// Stand-in for the Unity engine: renderers, materials, meshes, camera, animator, particles and curves, plain state the game's code runs on.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Shader : Object
	{
		/// <summary>
		/// Any name yields a new Shader here, while Unity returns null for a shader it cannot find.
		/// </summary>
		public static Shader Find(string name) => new Shader { name = name };
	}

	public class Material : Object
	{
		public Shader shader;
		readonly Dictionary<string, object> props = new Dictionary<string, object>();
		public Material(Shader shader) { this.shader = shader; name = shader?.name ?? ""; }
		public Material(Material source) { name = source.name; shader = source.shader; props = new Dictionary<string, object>(source.props); }
		T Get<T>(string p, T d) => props.TryGetValue(p, out object v) && v is T t ? t : d;
		public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
		public Vector2 mainTextureOffset { get => GetTextureOffset("_MainTex"); set => SetTextureOffset("_MainTex", value); }
		public Color GetColor(string p) => Get(p, Color.white);
		public void SetColor(string p, Color c) => props[p] = c;
		public Vector2 GetTextureOffset(string p) => Get(p + "_ST_offset", Vector2.zero);
		public void SetTextureOffset(string p, Vector2 v) => props[p + "_ST_offset"] = v;
	}

	public class MeshFilter : Component { }

	public class Renderer : Component
	{
		public bool enabled = true;
		public bool isVisible { get; internal set; }
		Material[] sharedMaterials = new Material[0];
		bool instanced;
		public Material sharedMaterial
		{
			get => sharedMaterials.Length > 0 ? sharedMaterials[0] : null;
			set { if (sharedMaterials.Length == 0) sharedMaterials = new Material[1]; sharedMaterials[0] = value; instanced = false; }
		}
		public Material material
		{
			get { Instance(); return sharedMaterial; }
			set { sharedMaterial = value; instanced = true; }
		}
		public Material[] materials
		{
			get { Instance(); return (Material[])sharedMaterials.Clone(); }
			set { sharedMaterials = (Material[])value.Clone(); instanced = true; }
		}
		void Instance()
		{
			if (instanced) return;
			instanced = true;
			for (int i = 0; i < sharedMaterials.Length; i++) if (sharedMaterials[i] != null) sharedMaterials[i] = new Material(sharedMaterials[i]) { name = sharedMaterials[i].name + " (Instance)" };
		}
		/// <summary>
		/// Uses the transform position and lossy scale as the box, not the mesh extents Unity uses.
		/// </summary>
		public Bounds bounds => new Bounds(transform.position, transform.lossyScale);
	}
	public class MeshRenderer : Renderer { }
	public class SkinnedMeshRenderer : Renderer { }

	public class Camera : Behaviour
	{
		public float fieldOfView = 60f, nearClipPlane = 0.3f, farClipPlane = 1000f;
		float[] cull = new float[32];
		public float[] layerCullDistances { get => (float[])cull.Clone(); set { cull = new float[32]; Array.Copy(value, cull, Math.Min(32, value.Length)); } }
		public float aspect => Screen.height > 0 ? (float)Screen.width / Screen.height : 1f;

		public static Camera main
		{
			get
			{
				foreach (GameObject g in EngineHost.Objects)
					if (!g.destroyed && g.tag == "MainCamera" && g.activeInHierarchy && g.GetComponent<Camera>() is Camera c && c.enabled) return c;
				return null;
			}
		}

		// A plain view cone from fieldOfView, nearClipPlane, farClipPlane and the per-layer cull distances.
		internal bool Sees(Bounds b)
		{
			if (!enabled || !go.activeInHierarchy) return false;
			Transform t = transform;
			Vector3 d = b.center - t.position;
			float r = b.extents.magnitude, z = Vector3.Dot(d, t.forward);
			if (z + r < nearClipPlane || z - r > farClipPlane) return false;
			float hv = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad), hh = hv * aspect;
			if (Mathf.Abs(Vector3.Dot(d, t.right)) > z * hh + r * 1.5f || Mathf.Abs(Vector3.Dot(d, t.up)) > z * hv + r * 1.5f) return false;
			return true;
		}
		internal bool Sees(Renderer rd)
		{
			Bounds b = rd.bounds;
			float lim = cull[rd.gameObject.layer];
			if (lim > 0 && Vector3.Dot(b.center - transform.position, transform.forward) > lim) return false;
			return Sees(b);
		}
	}

	public class Animator : Behaviour
	{
		public string CurrentState { get; private set; } = "";
		/// <summary>
		/// Only records the state name: no states, layers or transitions play, and the fade
		/// duration below is ignored.
		/// </summary>
		public void Play(string stateName, int layer = -1, float normalizedTime = 0f) => CurrentState = stateName;
		public void CrossFadeInFixedTime(string stateName, float duration, int layer = -1, float fixedTime = 0f) => CurrentState = stateName;
	}

	public class ParticleSystem : Component
	{
		public struct MinMaxCurve
		{
			public float constant;
			public MinMaxCurve(float constant) { this.constant = constant; }
			public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
		}
		public struct EmissionModule
		{
			internal ParticleSystem ps;
			public bool enabled { get => ps.emissionEnabled; set => ps.emissionEnabled = value; }
			public MinMaxCurve rateOverTime { get => ps.rate; set => ps.rate = value; }
		}
		public struct MainModule
		{
			internal ParticleSystem ps;
			public MinMaxCurve gravityModifier { get => ps.gravity; set => ps.gravity = value; }
		}
		internal bool emissionEnabled = true;
		internal MinMaxCurve rate = 10f, gravity = 0f;
		bool playing;
		public EmissionModule emission => new EmissionModule { ps = this };
		public MainModule main => new MainModule { ps = this };
		public bool isPlaying => playing;
		/// <summary>
		/// Only sets a flag, so no particles are emitted or simulated.
		/// </summary>
		public void Play(bool withChildren = true) { playing = true; Children(withChildren, p => p.Play(false)); }
		public void Stop(bool withChildren = true) { playing = false; Children(withChildren, p => p.Stop(false)); }
		void Children(bool with, Action<ParticleSystem> a) { if (with) foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>(true)) if (p != this) a(p); }
		internal override void Activated() => Play(false);
	}

	public struct Keyframe
	{
		public float time, value;
		public Keyframe(float time, float value) { this.time = time; this.value = value; }
	}

	[Serializable]
	public class AnimationCurve
	{
		Keyframe[] k;
		public AnimationCurve(params Keyframe[] keys) { k = (Keyframe[])keys.Clone(); Array.Sort(k, (a, b) => a.time.CompareTo(b.time)); }
		// Linear between keys, held flat outside them.
		public float Evaluate(float t)
		{
			// Unity's curves follow each key's tangents, so its values between keys can differ
			// from this straight line.
			if (k.Length == 0) return 0f;
			if (t <= k[0].time) return k[0].value;
			for (int i = 1; i < k.Length; i++)
				if (t <= k[i].time) return Mathf.LerpUnclamped(k[i - 1].value, k[i].value, (t - k[i - 1].time) / (k[i].time - k[i - 1].time));
			return k[k.Length - 1].value;
		}
		public static AnimationCurve Linear(float t0, float v0, float t1, float v1) => new AnimationCurve(new Keyframe(t0, v0), new Keyframe(t1, v1));
	}
}
