/*
 * Stores player cash in PlayerPrefs behind a static cache and sets a saved flag once cash exceeds
 * 300.
 */
using UnityEngine;

public class CashManager : MonoBehaviour {
  public static float cachedVal;    

  public static float playerCash {
    get {
      if (cacheDirty) {
        cacheDirty = false;
        cachedVal = PlayerPrefs.GetFloat("playerCash", 0.0f);
      }
      return cachedVal;
    }

    set {
      cachedVal = value;
      PlayerPrefs.SetFloat("playerCash", cachedVal);
      PlayerPrefs.Save();
      // Marking dirty makes the next read reload from PlayerPrefs.
      cacheDirty = true;

      if (cachedVal > 300.0f) {
        hasHadEnoughCash = true;
      }
    }
  }

  public static bool hasHadEnoughCash {
    get { return PlayerPrefs.GetInt("hashadenoughcash", 0) > 0; }
    // Any assignment stores 1, so this flag can't be cleared here.
    set { PlayerPrefs.SetInt("hashadenoughcash", 1); }
  }

  public static bool cacheDirty = true;
}
