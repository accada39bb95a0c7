/*
 * Subclass adding nothing, so it behaves exactly like CObject.
 */
using UnityEngine;

public class CobjectBuilding : CObject
{
}
