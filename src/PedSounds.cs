/*
 * Picks and plays pedestrian voice lines through one shared AudioSource, reached via Instance.
 * PlayClip asks GetSource for a clip that matches the sound type and gender, moves this object to
 * the speaker's position so the sound comes from there, and plays it. GetSource re-rolls a pick
 * that equals the last played clip a few times, so the same line rarely repeats back to back.
 */
using System;
using UnityEngine;

public class PedSounds : MonoBehaviour
{
    [Header("Public Members")]
    public static PedSounds Instance;
    public AudioClip[] clips_female_greet;
    public AudioClip[] clips_male_greet;
    public AudioClip[] clips_female_letsgo;
    public AudioClip[] clips_male_letsgo;
    public AudioClip[] clips_female_ouch;
    public AudioClip[] clips_male_ouch;
    public AudioClip[] clips_female_thanks;
    public AudioClip[] clips_male_thanks;
    public AudioClip[] clips_female_woo;
    public AudioClip[] clips_male_woo;
    public AudioClip[] clips_female_fail;
    public AudioClip[] clips_male_fail;
    public AudioClip[] clips_female_police;
    public AudioClip[] clips_male_police;

    [Header("Debug (Readonly)")]
    public AudioClip lastSourcePlayed;
    public AudioSource mySource;

    /// <summary>
    /// Empty fallback, so allowedClips is never null before the switch assigns a set.
    /// </summary>
    AudioClip[] clips_null = new AudioClip[0];

    private void Awake()
    {
        Instance = this;
        // PlayClip relies on this cached AudioSource, which must sit on the same GameObject.
        mySource = GetComponent<AudioSource>();
    }

    public void PlayClip(Transform sourceTransform, SOUNDTYPE inSound, bool isFemale = false)
    {
        // A null result (unknown type, unset or empty array, null entry) plays nothing and leaves
        // lastSourcePlayed unchanged.
        AudioClip cachedSource = GetSource(inSound, isFemale);
        if (cachedSource != null)
        {
            if (mySource.clip != cachedSource)
            {
                mySource.clip = cachedSource;
            }
            // Moving this object, not the source transform, places the shared source at the
            // speaker for positional audio.
            transform.position = sourceTransform.position;
            lastSourcePlayed = cachedSource;
            // Play on a single source restarts it, so a new line cuts off the one before it.
            mySource.Play();
        }
    }

    public AudioClip GetSource(SOUNDTYPE inSound, bool isFemale = false)
    {
        // Allows up to 4 re-rolls when the pick equals lastSourcePlayed; after that the repeat is
        // returned. With two clips, a repeat survives all re-rolls with chance (1/2)^5 = 1/32.
        int maxreps = 4; //saves us from infinite reps
        AudioClip[] allowedClips = clips_null;
        // Each pass re-runs the switch, which selects the same array again; only the random index
        // changes.
        while (true)
        {
            if (isFemale)
            {
                switch (inSound)
                {
                    case SOUNDTYPE.GREET:
                        allowedClips = clips_female_greet;
                        break;
                    case SOUNDTYPE.LETSGO:
                        allowedClips = clips_female_letsgo;
                        break;
                    case SOUNDTYPE.OUCH:
                        allowedClips = clips_female_ouch;
                        break;
                    case SOUNDTYPE.THANKS:
                        allowedClips = clips_female_thanks;
                        break;
                    case SOUNDTYPE.WOO:
                        allowedClips = clips_female_woo;
                        break;
                    case SOUNDTYPE.FAIL:
                        allowedClips = clips_female_fail;
                        break;
                    case SOUNDTYPE.POLICE:
                        allowedClips = clips_female_police;
                        break;
                    default:
                        return null;
                }
            }
            else
            {
                switch (inSound)
                {
                    case SOUNDTYPE.GREET:
                        allowedClips = clips_male_greet;
                        break;
                    case SOUNDTYPE.LETSGO:
                        allowedClips = clips_male_letsgo;
                        break;
                    case SOUNDTYPE.OUCH:
                        allowedClips = clips_male_ouch;
                        break;
                    case SOUNDTYPE.THANKS:
                        allowedClips = clips_male_thanks;
                        break;
                    case SOUNDTYPE.WOO:
                        allowedClips = clips_male_woo;
                        break;
                    case SOUNDTYPE.FAIL:
                        allowedClips = clips_male_fail;
                        break;
                    case SOUNDTYPE.POLICE:
                        allowedClips = clips_male_police;
                        break;
                    default:
                        return null;
                }
            }

            // Missing or empty sets return null before Random.Range and the array index are
            // reached.
            if (allowedClips == null) { return null; }
            if (allowedClips.Length == 0) { return null; }

            // Integer Random.Range excludes the upper bound, so the index runs from 0 to Length -
            // 1.
            AudioClip newClip = allowedClips[UnityEngine.Random.Range(0, allowedClips.Length)];
            if (newClip == null) { return null; }

            //extra check to stop the same 2 being played over each other.
            if (lastSourcePlayed != null)
            {
                if (newClip == lastSourcePlayed)
                {
                    if (maxreps > 0)
                    {
                        maxreps--;
                        continue;
                    }
                }
            }

            return newClip;
        }
    }
}
