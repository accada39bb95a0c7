// Stand-in for the Unity engine: Transform (hierarchy, local/world position, rotation, scale, directions), plain state the game's code runs on.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal Transform parentT;
		internal readonly List<Transform> children = new List<Transform>();
		public Vector3 localPosition;
		Quaternion _localRotation = Quaternion.identity;
		public Vector3 localScale = Vector3.one;

		public Quaternion localRotation { get => _localRotation; set => _localRotation = Quaternion.Normalize(value); }
		public Transform parent { get => parentT; set => SetParent(value, true); }
		public int childCount => children.Count;
		public Transform GetChild(int i) => children[i];
		public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
		public bool IsChildOf(Transform p) { for (Transform t = this; t != null; t = t.parentT) if (t == p) return true; return false; }
		public Transform Find(string n)
		{
			Transform t = this;
			foreach (string part in n.Split('/'))
			{
				Transform next = null;
				foreach (Transform c in t.children) if (c.go.name == part) { next = c; break; }
				if (next == null) return null;
				t = next;
			}
			return t;
		}
		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (p == parentT) return;
			Vector3 pos = position, scale = lossyScale; Quaternion rot = rotation;
			bool was = go.activeInHierarchy;
			parentT?.children.Remove(this);
			parentT = p;
			p?.children.Add(this);
			if (worldPositionStays)
			{
				position = pos; rotation = rot;
				if (p != null) { Vector3 ps = p.lossyScale; localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z)); }
				else localScale = scale;
			}
			bool now = go.activeInHierarchy;
			if (was != now) { if (now) EngineHost.Activate(go); else EngineHost.Deactivate(go); }
		}
		static float Div(float a, float b) => b == 0 ? 0 : a / b;

		public Vector3 position
		{
			get => parentT is null ? localPosition : parentT.TransformPoint(localPosition);
			set => localPosition = parentT == null ? value : parentT.InverseTransformPoint(value);
		}
		public Quaternion rotation
		{
			get => parentT is null ? _localRotation : parentT.rotation * _localRotation;
			set => localRotation = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value;
		}
		public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
		public Vector3 localEulerAngles { get => _localRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }
		/// <summary>
		/// Here lossyScale is the component-wise product of the local scales and ignores rotation.
		/// Unity derives it from the world matrix, so the two differ under a rotated parent with
		/// non-uniform scale.
		/// </summary>
		public Vector3 lossyScale { get { Vector3 s = localScale; return parentT == null ? s : Vector3.Scale(parentT.lossyScale, s); } }
		public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
		public Vector3 right => rotation * Vector3.right;
		public Vector3 up => rotation * Vector3.up;

		public Vector3 TransformPoint(Vector3 p)
		{
			Vector3 v = _localRotation * Vector3.Scale(localScale, p) + localPosition;
			return parentT is null ? v : parentT.TransformPoint(v);
		}
		public Vector3 InverseTransformPoint(Vector3 p)
		{
			if (!(parentT is null)) p = parentT.InverseTransformPoint(p);
			Vector3 v = Quaternion.Inverse(_localRotation) * (p - localPosition);
			return new Vector3(Div(v.x, localScale.x), Div(v.y, localScale.y), Div(v.z, localScale.z));
		}
		public Vector3 TransformDirection(Vector3 d) => rotation * d;
		internal Vector3 InverseTransformVector(Vector3 v) => InverseTransformPoint(v) - InverseTransformPoint(Vector3.zero);

		public void LookAt(Transform target) => LookAt(target.position, Vector3.up);
		public void LookAt(Vector3 target) => LookAt(target, Vector3.up);
		public void LookAt(Vector3 target, Vector3 worldUp) { Vector3 d = target - position; if (d != Vector3.zero) rotation = Quaternion.LookRotation(d, worldUp); }
	}
}
