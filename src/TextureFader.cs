/*
 * Fades a shared material by the active vehicle's horizontal distance. Alpha rises from 0 at this
 * object's position to 1 at fadeRange and beyond, and it is 1 when there is no active vehicle.
 */
using UnityEngine;

public class TextureFader : MonoBehaviour
{

	public Material fadeMaterial;

	[Header("Debug (ReadOnly)")]
	public float opacity;
	[Header("Public Members")]
	public float fadeRange = 60f;

	void Update ()
	{
		if(VehicleManager.Instance.GetActiveVehicle() == null)
		{
			opacity = 1;
			SetAlpha(opacity);
			return;
		}
		Vector3 diffVec = VehicleManager.Instance.GetActiveVehicle().Container.transform.position - transform.position;
		// Zeroing Y ignores height; e.g. a vehicle 30 units away on the ground plane with
		// fadeRange 60 gives alpha 0.5.
		diffVec = Vector3.Scale(diffVec,new Vector3(1,0,1));
		float VecMag = diffVec.magnitude;
		opacity = Mathf.Clamp01(VecMag/fadeRange);
		
		SetAlpha(opacity);
	}

	void Reset ()
	{
		// Unity calls Reset in the editor, where it sets the material to half alpha.
		SetAlpha(0.5f);
	}

	public void SetAlpha (float inValue)
	{
		Color alphaedColor = fadeMaterial.color;
		alphaedColor.a = inValue;
		fadeMaterial.color = alphaedColor;
	}
}
