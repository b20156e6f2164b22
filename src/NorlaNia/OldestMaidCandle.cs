/*
 * Clicking the candle, a press and release over its collider, sends GAMESTARTED to the assigned
 * game FSM.
 */
using UnityEngine;

namespace NorlaNia
{
  public class OldestMaidCandle : MonoBehaviour
  {
    [SerializeField]
    private PlayMakerFSM gameFSM;

    void OnMouseEnter()
    {
    }

    void OnDisable()
    {

    }

    void OnMouseUpAsButton()
    {
      this.gameFSM.SendEvent("GAMESTARTED");
    }
  }
}
