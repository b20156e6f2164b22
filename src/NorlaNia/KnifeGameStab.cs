/*
 * Plays the attached AudioSource's clip when the knife drop is cued.
 */
using UnityEngine;

namespace NorlaNia
{
  [RequireComponent(typeof(AudioSource))]
  public class KnifeGameStab : MonoBehaviour
  {
    public void CueKnifeDrop()
    {
      this.GetComponent<AudioSource>().Play();
    }
  }
}
