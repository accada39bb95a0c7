/*
 * Serializable slot with its number (-1 by default), a last id and its adverts; a null advert list
 * becomes an empty one.
 */
using System.Collections.Generic;

[System.Serializable]
public class AdSlotData
{
    public int slotInt;
    public int lastSlotId;
    public List<AdData> advert = new List<AdData>();

    public AdSlotData(int newSlotInt = -1, List<AdData> newAdvert = null)
    {
        slotInt = newSlotInt;
        advert = newAdvert == null ? new List<AdData>() : newAdvert;
    }
}
