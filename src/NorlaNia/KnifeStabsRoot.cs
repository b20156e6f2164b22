/*
 * Maps slot letters A to D to four GameObjects and plays stab animations on them in sequence.
 * RunString walks a letter string, triggers each slot's Animator, and waits for it to reach Hold
 * before moving on. The char, string and KnifeGameSlot overloads all resolve through the char
 * switch.
 */
using System.Collections;
using System.Collections.Generic;
using NaughtyAttributes;
using UnityEngine;

namespace NorlaNia
{
  public class KnifeStabsRoot : MonoBehaviour
  {
    [SerializeField]
    private GameObject aRoot;

    [SerializeField]
    private GameObject bRoot;

    [SerializeField]
    private GameObject cRoot;

    [SerializeField]
    private GameObject dRoot;

    [Button("Run a Test")]
    public void TestThis()
    {
      // Editor button that plays a fixed sequence, visiting every slot forward and then back.
      this.StartCoroutine(this.RunString("ABCDCBA"));
    }

    public IEnumerator RunString(string sequence)
    {
      if (string.IsNullOrEmpty(sequence))
      {
        // A null or empty sequence ends at once.
        yield break;
      }

      for (int i = 0; i < sequence.Length; i++)
      {
        char c = sequence[i];
        var animator = this.GetSlotAnimator(c);
        animator.SetTrigger("Stab");

        // Together with the yield inside the loop below, this gives the animator two frames before
        // Hold is first checked, so a slot still in Hold from an earlier stab has time to leave
        // it.
        yield return null;

        AnimatorStateInfo asi;
        do
        {
          yield return null;
          asi = animator.GetCurrentAnimatorStateInfo(0);
        }
        while (!asi.IsName("Hold"));

        // Waits one more frame after Hold before the next letter.
        yield return null;
      }

      yield break;
    }

    public SpriteRenderer GetSlotSpriteRenderer(char slot)
    {
      return this.GetSlotComponent<SpriteRenderer>(slot);
    }

    public SpriteRenderer GetSlotSpriteRenderer(string slot)
    {
      return this.GetSlotComponent<SpriteRenderer>(slot);
    }

    public SpriteRenderer GetSlotSpriteRenderer(KnifeGameSlot slot)
    {
      return this.GetSlotComponent<SpriteRenderer>(slot);
    }

    public Animator GetSlotAnimator(char slot)
    {
      return this.GetSlotComponent<Animator>(slot);
    }

    public Animator GetSlotAnimator(string slot)
    {
      return this.GetSlotComponent<Animator>(slot);
    }

    public Animator GetSlotAnimator(KnifeGameSlot slot)
    {
      return this.GetSlotComponent<Animator>(slot);
    }

    public GameObject GetSlot(char slot)
    {
      switch (slot)
      {
        case 'A':
          return this.aRoot;
        case 'B':
          return this.bRoot;
        case 'C':
          return this.cRoot;
        case 'D':
          return this.dRoot;
        default:
          // The match is case-sensitive, so lowercase letters land here and give null.
          Debug.LogWarningFormat("{0} failed to resolve slot {1}",  this.name, slot);
          return null;
      }
    }

    public GameObject GetSlot(string slot)
    {
      if (string.IsNullOrEmpty(slot))
      {
        return null;
      }
      // Only the first character counts after uppercasing, so "b" and "Bx" both resolve to bRoot.
      slot = slot.ToUpperInvariant();
      return this.GetSlot(slot[0]);
    }

    public GameObject GetSlot(KnifeGameSlot slot)
    {
      // Resolves through the enum value's name, so that name must start with the slot's letter.
      return this.GetSlot(slot.ToString());
    }

    private TComponent GetSlotComponent<TComponent>(KnifeGameSlot slot)
      where TComponent : Component
    {
      return this.GetSlotComponent<TComponent>(slot.ToString());
    }

    private TComponent GetSlotComponent<TComponent>(string slot)
      where TComponent : Component
    {
      var root = this.GetSlot(slot);
      if (root == null)
      {
        return null;
      }
      return root.GetComponent<TComponent>();
    }

    private TComponent GetSlotComponent<TComponent>(char slot)
      where TComponent : Component
    {
      var root = this.GetSlot(slot);
      if (root == null)
      {
        return null;
      }
      return root.GetComponent<TComponent>();
    }
  }
}
