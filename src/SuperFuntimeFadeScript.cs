/*
 * Fades a UI sprite in and out with a small state machine. startFadeIn activates the sprite and
 * raises its alpha from 0 to 1. startFadeOut lowers the alpha from its current value to 0 and then
 * deactivates the sprite. Instance is only assigned in Update, so it stays null until this
 * component has updated once.
 */
using UnityEngine;

public class SuperFuntimeFadeScript : MonoBehaviour {


    public static SuperFuntimeFadeScript Instance;
    public const int STATE_NOTHING = 0;
    public const int STATE_FADEIN = 1;
    public const int STATE_FADED = 2;
    public const int STATE_FADEOUT = 3;
    public UISprite targetSprite;
    public int state = STATE_NOTHING;
    public float fadeInSpeed = 1.0f;
    float fadeCounter = 0.0f;
    bool flippedMode = false;
	// Update is called once per frame
	void Update () {
        Instance = this;
        if (state == STATE_FADEIN) {
            if (flippedMode) {
                fadeCounter -= Time.deltaTime * fadeInSpeed;
            } else {
                // Normal mode is 2.6 times slower than flipped mode: with fadeInSpeed 1, a full
                // fade takes 2.6 s, against 1 s in flipped mode.
                fadeCounter -= Time.deltaTime * (fadeInSpeed / 2.6f);
            }
            if (fadeCounter <= 0.0f) {
                fadeCounter = 0.0f;
                state = STATE_FADED;
            }
            // fadeCounter counts down from 1, so the fade-in alpha is its complement.
            targetSprite.alpha = 1.0f - fadeCounter;
        }
        if (state == STATE_FADEOUT) {
            if (flippedMode) {
                fadeCounter -= Time.deltaTime * fadeInSpeed;
            } else {
                fadeCounter -= Time.deltaTime * (fadeInSpeed / 2.6f);
            }
            if (fadeCounter <= 0.0f) {
                fadeCounter = 0.0f;
                state = STATE_NOTHING;
                targetSprite.gameObject.SetActive(false);
            }
            targetSprite.alpha = fadeCounter;
        }
	}
    public void startFadeIn(bool inFlippedMode = false) {
        flippedMode = inFlippedMode;
        fadeCounter = 1.0f;
        state = STATE_FADEIN;
        targetSprite.gameObject.SetActive(true);
    }
    public void startFadeOut() {
        // Starting from the current alpha lets an interrupted fade-in fade out without a jump.
        fadeCounter = targetSprite.alpha;
        state = STATE_FADEOUT;
    }
}
