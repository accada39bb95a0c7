using UnityEngine;

// This moves the texture's offset, and
// allows you to frameSkip, so you can even limit the framerate on the texture's offset.
// This is a good tool for producing cascading effects all in one material, and the framerate limiting lets
// you do it even better.

public class TextureAnimatorCascade : MonoBehaviour 
{
	public Vector2 Speed;
	public int frameSkip;
	private int frameCounter;
	
	private Material _material;
	
	private Vector2 curPos = Vector2.zero;
	
	void Start () 
	{
		// Zero the shared asset's offset before cloning, so the per-renderer copy starts
		// unscrolled.
		GetComponent<Renderer>().sharedMaterial.mainTextureOffset = Vector2.zero;
		_material = GetComponent<Renderer>().material;
		
	}
	
	void Update () 
	{
		frameCounter ++;
		
		if ( frameSkip > 0 )
		{
			// With frameSkip 3, frames one and two return and the third advances. Only that
			// frame's deltaTime is added.
			if ( frameCounter < frameSkip)
			{
				return;
			}
			else
			{
				frameCounter = 0;
			}	
		}
			
		curPos.y += Time.deltaTime * Speed.y;
		
		if ( curPos.y > 1)
			curPos.y = 0;
			
		_material.mainTextureOffset = curPos;
	}
}
