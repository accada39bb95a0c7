/*
 * Serializable shape with two lists of slot entries: slots and containers.
 */
using System.Collections.Generic;

[System.Serializable]
public class JsonFileData
{
    public List<JsonSlotData> slots;
    public List<JsonSlotData> containers;
}
