/*
 * Serializable root holding a list of ad slots; a null list given to the constructor becomes
 * empty.
 */
using System.Collections.Generic;

[System.Serializable]
public class AdJsonFileData
{
    public List<AdSlotData> slotInts = new List<AdSlotData>();

    public AdJsonFileData(List<AdSlotData> newSlotIntsData = null)
    {
        slotInts = newSlotIntsData == null ? new List<AdSlotData>() : newSlotIntsData;
    }
}
