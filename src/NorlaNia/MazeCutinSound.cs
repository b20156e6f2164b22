/*
 * Plays a scare's sound effect after a short delay. CueForSFX maps a scare name to one of the
 * serialized clips. If one is assigned, it starts a coroutine that waits 0.7 seconds and plays the
 * clip as a one-shot, so cues close together overlap rather than cut each other off.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace NorlaNia
{
  public class MazeCutinSound : MonoBehaviour
  {
    [SerializeField]
    private AudioSource audioSource;

    [SerializeField]
    private AudioClip gooClip;
    [SerializeField]
    private AudioClip clockClip;
    [SerializeField]
    private AudioClip mirrorClip;
    [SerializeField]
    private AudioClip paintingClip;
    [SerializeField]
    private AudioClip armoireClip;
    [SerializeField]
    private AudioClip crobbyClip;
    [SerializeField]
    private AudioClip wallguyClip;
    [SerializeField]
    private AudioClip smoochClip;
    [SerializeField]
    private AudioClip martyClip;
    [SerializeField]
    private AudioClip mandyClip;

    public void CueForSFX(string scareName)
    {
      var clip = GetClipFor(scareName);
      // Unknown names and unassigned clip fields both end in the warning.
      if(clip)
      {
        this.StartCoroutine(this.DelaySFX(clip));
      }
      else
      {
        Debug.LogWarning("Can't resolve clip for " + scareName);
      }
    }

    private IEnumerator DelaySFX(AudioClip clip)
    {
      // The coroutine stops if this object is deactivated first, and the sound is then dropped.
      yield return new WaitForSeconds(0.7f);
      audioSource.PlayOneShot(clip);
    }

    private AudioClip GetClipFor(string scareName)
    {
      // Matching is exact and case-sensitive; "Smoochies" is the name that selects smoochClip.
      switch (scareName)
      {
        case "Goo":
          return this.gooClip;
        case "Clock":
          return this.clockClip;
        case "Mirror":
          return this.mirrorClip;
        case "Painting":
          return this.paintingClip;
        case "Armoire":
          return this.armoireClip;
        case "Crobby":
          return this.crobbyClip;
        case "Wallguy":
          return this.wallguyClip;
        case "Smoochies":
          return this.smoochClip;
        case "Marty":
          return this.martyClip;
        case "Mandy":
          return this.mandyClip;
      }
      return null;
    }
  }
}
