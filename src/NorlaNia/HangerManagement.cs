/*
 * Every frame, raises the PlayMaker FSM float "score" by hangerPerSecond times the elapsed time
 * and clamps it to 0–1. It sends "GAME_LOST" on every frame that the score sits at 1.
 */
using UnityEngine;

namespace NorlaNia {
public class HangerManagement : MonoBehaviour {
    [SerializeField]
    private float hangerPerSecond;
    [SerializeField]
    private PlayMakerFSM gameFSM;
    public float Score {
        get {
            return gameFSM.FsmVariables.GetFsmFloat("score").Value;
        }
        set {
            gameFSM.FsmVariables.GetFsmFloat("score").Value = value;
        }
    }

    void Update() {
        var t = Time.deltaTime;
        var s = Score;
        s += t * hangerPerSecond;
        s = Mathf.Clamp(s, 0, 1);
        Score = s;
        if (s >= 1) {
            gameFSM.SendEvent("GAME_LOST");
        }
    }
}
}
