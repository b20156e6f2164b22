/*
 * Helpers for a knife minigame: random slot picks, a wait on the scene animator, and cursor flags
 * passed through to CursorManager's instance.
 */
using System.Collections;
using UnityEngine;

namespace NorlaNia
{
  public class KnifeGameHelper : MonoBehaviour
  {
    [SerializeField]
    private Animator sceneAnimator;

    public string GetRandomSlotName()
    {
      return this.GetRandomSlot().ToString();
    }

    public KnifeGameSlot GetRandomSlot()
    {
      // Integer Random.Range excludes its max, so this yields values 1 to 4.
      return (KnifeGameSlot) Random.Range(1, 5);
    }

    public IEnumerator WaitForAbrasionInputEnter()
    {
      // Polls once per frame until layer 0 of the scene animator is in that state.
      while (!sceneAnimator.GetCurrentAnimatorStateInfo(0).IsName("Bobby-AbrasionInputWait"))
      {
        yield return null;
      }
    }

    public bool CursorKnife
    {
      get => CursorManager.Instance.Knife;
      set => CursorManager.Instance.Knife = value;
    }

    public bool CursorKnifeValid
    {
      get => CursorManager.Instance.KnifeValid;
      set => CursorManager.Instance.KnifeValid = value;
    }

    public bool CursorKnifeBandaid
    {
      get => CursorManager.Instance.KnifeBandaid;
      set => CursorManager.Instance.KnifeBandaid = value;
    }

    public bool CursorVisible
    {
      get => CursorManager.Instance.Visible;
      set => CursorManager.Instance.Visible = value;
    }

    private void OnDisable()
    {
    }

    private void OnDestroy()
    {
      // Turns the cursor back on when this object is destroyed.
      this.CursorVisible = true;
    }
  }
}
