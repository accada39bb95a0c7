using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// One cargo place on a trailer: spawns a random item of ItemPrefabs here, moving as the trailer
/// moves, and removes it again.
/// </summary>
public class RandomItemSpawner : MonoBehaviour
{
	public List<GameObject> ItemPrefabs = new List<GameObject>();

	GameObject SpawnedItem;

	public void SpawnItems(Vector3 Velocity, Vector3 AngularVelocity)
	{
		CleanupItems();

		SpawnedItem = Instantiate(ItemPrefabs[Random.Range(0, ItemPrefabs.Count)], transform.position, transform.rotation);
		SpawnedItem.SetActive(true);

		Rigidbody ItemBody = SpawnedItem.GetComponent<Rigidbody>();
		if (ItemBody != null)
		{
			ItemBody.velocity = Velocity;
			ItemBody.angularVelocity = AngularVelocity;
		}
	}

	public void CleanupItems()
	{
		if (SpawnedItem != null)
			Destroy(SpawnedItem);

		SpawnedItem = null;
	}
}
