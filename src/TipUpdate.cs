/*
 * Drives the tip HUD. Static setters write the cash label or the addition label and value; setting
 * either addition text raises a shared alpha to full, which Update fades out over 2.6 s. Every
 * static setter does nothing until an instance has run Awake.
 */
using UnityEngine;

public class TipUpdate : MonoBehaviour {

    static public TipUpdate Instance = null;
    public UILabel cashLabel;
    public UILabel additionLabel;
    public UILabel additionValue;
    /// <summary>
    /// Being static, this one alpha is shared by both addition labels.
    /// </summary>
    public static float labelAlpha = 0.0f;

    public void Awake()
    {
        Instance = this;
    }
    public static void clear()
    {
        if (Instance != null)
        {
            labelAlpha = 0.0f;
        }
    }
    public void Update()
    {
        labelAlpha -= Time.deltaTime/2.6f;

        if (labelAlpha < 0.0f) {
            labelAlpha = 0.0f;
        }
        additionLabel.alpha = labelAlpha;
        additionValue.alpha = labelAlpha;
    }
    public static void setAdditionLabel(string inString)
    {
        if (Instance != null)
        {
            Instance.additionLabel.text = inString;
            labelAlpha = 1.0f;
        }
    }
    public static void setAdditionValue(string inString)
    {
        if (Instance != null)
        {
            Instance.additionValue.text = inString;
            labelAlpha = 1.0f;
        }
    }
    public static void setLabelValue(string inString)
    {
        if (Instance != null)
        {
            Instance.cashLabel.text = inString;
        }
    }	
}
