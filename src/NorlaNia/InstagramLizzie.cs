/*
 * Tells the game helper that the presentation finished, so it shows the selected screen.
 */
using UnityEngine;

namespace NorlaNia
{
  public class InstagramLizzie : MonoBehaviour
  {
    [SerializeField]
    private InstagramGameHelper gameHelper;

    public void PresentComplete()
    {
      this.gameHelper.LizziePresentComplete();
    }
  }
}
