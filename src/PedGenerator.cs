/*
 * Holds a scene-wide Instance and spawns a copy of a randomly chosen pedestrian prefab with
 * freshly rolled skin and hair materials.
 */
using UnityEngine;
using System.Collections.Generic;

public class PedGenerator : MonoBehaviour
{
    public List<Pedestrian> pedestrians;

    public static PedGenerator Instance;

    public void Awake()
    {
        Instance = this;
    }

    public GameObject GeneratePedUncached()
    {
        Pedestrian ped = GameObject.Instantiate(pedestrians[Random.Range(0, pedestrians.Count)]);
        // Rolls skin and hair on the new copy.
        ped.RandomiseVisuals();
        return ped.gameObject;
    }
}
