// Stand-in for the NGUI UI plugin: UICamera's list of touches, filled by the host while it drags.
using UnityEngine;
using System.Collections.Generic;

public class UICamera : MonoBehaviour
{
	public class MouseOrTouch
	{
		public Vector2 pos;
		public GameObject current;
		public bool dragStarted;
	}

	public static List<MouseOrTouch> activeTouches = new List<MouseOrTouch>();
}
