using UnityEngine;

/// <summary>
/// Replays the particle system named "Explosion" every two seconds; Start finds it once, so
/// renaming that object silences it.
/// </summary>
public class ResetExplosion : MonoBehaviour
{

	private ParticleSystem Explosion = null;
	private float TimeElapsed = 0;

	// Use this for initialization
	void Start()
	{
		Explosion = GameObject.Find("Explosion").GetComponent<ParticleSystem>();
	}

	private void PlayExplosion()
	{
		if(Explosion != null)
		{
			Explosion.Play();
		}
	}

	// Update is called once per frame
	void Update()
	{
		TimeElapsed += Time.deltaTime;
		if(TimeElapsed > 2f)
		{
			TimeElapsed = 0f;
			PlayExplosion();
		}
	}
}
