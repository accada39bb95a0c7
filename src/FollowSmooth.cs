/*
 * Each frame moves myBody to targetBody's position through Rigidbody.MovePosition.
 */
using UnityEngine;

public class FollowSmooth : MonoBehaviour {
    public Rigidbody    targetBody;
    public Rigidbody    myBody;
    void Update()
    {
        myBody.MovePosition(targetBody.position);
    }
}
