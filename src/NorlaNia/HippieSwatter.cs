/*
 * Plays a slap sound chosen by whether the slap killed anything, which is tracked in a static flag
 * shared with HippieSpawnBehavior.
 */
using UnityEngine;

namespace NorlaNia
{
  public class HippieSwatter : MonoBehaviour
  {
    [SerializeField]
    private CircleCollider2D circleCollider;

    [SerializeField]
    private AudioSource audioSource;

    [SerializeField]
    private AudioClip[] drySlaps;

    [SerializeField]
    private AudioClip[] wetSlaps;

    /// <summary>
    /// Static, so one flag covers every swatter. SlapStart clears it, and a kill or an Obstacle hit
    /// sets it.
    /// </summary>
    public static bool KilledThisSlap { get; set; }

    private void OnEnable()
    {
    }

    public void OnTriggerEnter2D(Collider2D collider)
    {
      if (collider.gameObject.layer == LayerMask.NameToLayer("Obstacle"))
      {
        HippieSwatter.KilledThisSlap = true;
      }
    }

    public void SlapStart()
    {
      HippieSwatter.KilledThisSlap = false;
    }

    public void SlapDone()
    {
      this.PlayRandomFrom(KilledThisSlap ? this.wetSlaps : this.drySlaps);
      HippieSwatter.KilledThisSlap = false;
    }

    private void PlayRandomFrom(AudioClip[] clips)
    {
      // Integer Random.Range excludes its upper bound, so any clip in the array can be picked.
      this.audioSource.PlayOneShot(clips[Random.Range(0, clips.Length)]);
    }
  }
}
