/*
 * Drives one pedestrian character. A one-time init caches the child renderer, animator and
 * rigidbody, and most action methods call init first, so they also work when called before Awake,
 * as on an inactive object. The actions switch animator states, show or hide the GameObject, swap
 * between animated and physics-driven ragdoll, and rebuild the material array from a random skin
 * and optional hair.
 */
using UnityEngine;
using System.Collections.Generic;


public class Pedestrian : MonoBehaviour
{
    [Header("Public Members")]
    public List<Material> availableSkins;
    public List<Material> availableHair;

    [Header("Debug (ReadOnly)")]
    public SkinnedMeshRenderer myRenderer;
    public Animator myAnimator;
    public Rigidbody myRigidBody;
    /// <summary>
    /// Guards init, so caching, the optional idle start and the visual roll happen once.
    /// </summary>
    public bool initialised;
    public bool autoplayIdle;
    public bool isFemale = true;

    public void Awake()
    {
        init();
    }

    public void init()
    {
        if (!initialised)
        {
            initialised = true;

            myRenderer = gameObject.GetComponentInChildren<SkinnedMeshRenderer>();
            myAnimator = gameObject.GetComponentInChildren<Animator>();
            myRigidBody = gameObject.GetComponentInChildren<Rigidbody>();

            if (autoplayIdle)
            {
                // Picks idle1 or idle2 with roughly even odds.
                myAnimator.Play(Random.value > 0.5f ? "idle1" : "idle2");
            }

            if (availableSkins.Count > 0)
            {
                RandomiseVisuals();
            }
        }
    }

    public void disableCollision()
    {
        // Only active colliders are found; those on inactive children keep their state.
        foreach (Collider c in this.GetComponentsInChildren<Collider>())
        {
            c.enabled = false;
        }
    }

    public void enableCollision()
    {
        // The true argument includes inactive children, which cleanup needs because it calls this
        // after deactivating the GameObject.
        foreach (Collider c in this.GetComponentsInChildren<Collider>(true))
        {
            c.enabled = true;
        }
    }

    public void doRagdoll()
    {
		init();
        // Turning off the animator and making the rigidbody non-kinematic with gravity hands the
        // body to physics; unRagdoll reverses all three. Only the first Rigidbody found in the
        // children is affected.
        myAnimator.enabled = false;
        myRigidBody.useGravity = true;
        myRigidBody.isKinematic = false;
    }

    public void unRagdoll()
    {
		init();
        myAnimator.enabled = true;
        myRigidBody.useGravity = false;
        myRigidBody.isKinematic = true;
    }

    public void RandomiseVisuals()
    {
		init();
        if (availableSkins.Count > 0)
        {
            if (availableHair.Count > 0)
            {
                // Slot 0 takes a random skin and slot 1 a random hair; with no hair entries, the
                // array holds only the skin.
                myRenderer.materials = new Material[]
                {
                availableSkins[Random.Range(0,availableSkins.Count)],
                availableHair[Random.Range(0,availableHair.Count)]
                };
            }
            else
            {
                myRenderer.materials = new Material[]
                {
                availableSkins[Random.Range(0,availableSkins.Count)]
                };
            }
        }
    }

    public void cleanup()
    {
		init();
        myAnimator.enabled = true;

        // Deactivates before restoring colliders, leaving a hidden pedestrian with collision on,
        // ready for reuse.
        gameObject.SetActive(false);
        enableCollision();
    }

    public void setNewParent(Transform inTransform)
    {
        Debug.Log("Setting parent: " + inTransform);
        transform.parent = inTransform;
        transform.localPosition = Vector3.zero;
        transform.localEulerAngles = new Vector3(0f, 0f, 0f);
    }

    public void sit()
    {
		init();
        myAnimator.CrossFadeInFixedTime("sitting", 0.1f);
        myAnimator.Play("sitting");
        // Collision is turned off while seated; cleanup turns it back on.
        this.disableCollision();
    }

    public void hide()
    {
		init();
        this.gameObject.SetActive(false);
    }

    public void Idle()
    {
		init();
        this.gameObject.SetActive(true);
        myAnimator.CrossFadeInFixedTime(Random.value > 0.5f ? "idle1" : "idle2", 1f);
    }

    public void Emote()
    {
		init();
        this.gameObject.SetActive(true);
        myAnimator.CrossFadeInFixedTime(Random.value > 0.5f ? "cheer" : "claphands", 1f);
    }

    public void Walk()
    {
		init();
        this.gameObject.SetActive(true);
        myAnimator.CrossFadeInFixedTime("walk", 0.01f);
    }

    public void WalkAway()
    {
		init();
        this.gameObject.SetActive(true);
        myAnimator.CrossFadeInFixedTime("walk", 0.1f);
        // Snaps to the parent's origin and turns 180 degrees about Y, so the walk leads the other
        // way.
        transform.localPosition = Vector3.zero;
        transform.localEulerAngles = new Vector3(0f, 180f, 0f);
    }
}
