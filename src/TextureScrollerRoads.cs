/*
 * Scrolls a material's main texture vertically at yCoeff per second while the X offset stays at
 * zero. Only a negative coefficient can push the offset below zero, and at that point it jumps to
 * 0.25.
 */
using UnityEngine;

public class TextureScrollerRoads : MonoBehaviour
{

	public bool clampY = true;
	public float xCoeff = 10;
	public float yCoeff = 10;
	public bool clampX = true;
	public Material targMaterial;
	float xVal = 0;
	float yVal = 0;

	void Update ()
	{
		yVal += Time.deltaTime * yCoeff;
		if(yVal < 0)
		{
			yVal = 0.25f;
		}
		targMaterial.mainTextureOffset = new Vector2(xVal,yVal);
	}
}
