/// <summary>
/// Serializable slot entry: id string, update time, active flag, and ad and image URLs.
/// </summary>
[System.Serializable]
public class JsonSlotData
{
    public string slotid;
    public long updatetime;
    public bool active;
    public string adurl;
    public string imgurl;
}
