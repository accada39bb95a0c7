/*
 * Each frame places this object at FollowObject plus Offset, shifted one unit to FollowObject's
 * right.
 */
using UnityEngine;

public class FollowTransform : MonoBehaviour
{
    public Transform FollowObject;
    public Vector3   Offset;

	void Update()
	{
		transform.position = FollowObject.position + Offset + FollowObject.right*1.0f;
	}

}
