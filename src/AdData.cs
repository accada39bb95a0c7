/// <summary>
/// Serializable record for one advert: its slot character, a texture id starting at -1, image and
/// target URLs, package name, update times and status flags.
/// </summary>
[System.Serializable]
public class AdData
{
    public char slotChar;
    public int adTextureId = -1;
    public string fileName;

    public bool isTextureFileCached;
    public bool isTextureReady;
    public bool isInstalled;
    public bool isSelf;
    public bool isActive;
    public bool isDownloading;
    
    public long lastUpdated;
    public long newUpdateTime;

    public string imgUrl;
    public string adUrl;
    public string packageName;

    public AdData(char inSlotChar = '\0')
    {
        slotChar = inSlotChar;
    }
}
