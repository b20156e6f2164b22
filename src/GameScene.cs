/*
 * Holds the single active scene controller. Awake registers it as the static instance only if none
 * is set, and OnDestroy clears the instance only when this object holds it, logging an error
 * otherwise. The Flowchart property finds the scene's top-level flowchart on demand and caches it.
 * Run starts the story by sending a message to that flowchart, GetDescription builds a save label
 * stamped with the current time, and quitting a built game saves through the save depot.
 */
using System;
using AllIn1SpriteShader;
using Elringus.SpriteDicing;
using Fungus;
using ZalnoFen.Serialization;
using ZalnoFen.StateMachine;
using ZalnoFen.StateMachine.Autobattle;
using ZalnoFen.StateMachine.VN;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;


public class GameScene : MonoBehaviour {
    public static GameScene Instance { get; protected set; } = null;

    [SerializeField]
    protected Flowchart flowchart;
    public virtual Flowchart Flowchart {
        get {
            if (flowchart) {
                return flowchart;
            } else {
                // Falls back to the first parentless Flowchart found and caches it in the field,
                // skipping nested flowcharts. If none exists, it returns null and searches again
                // on the next call.
                foreach (var o in GameObject.FindObjectsOfType<Flowchart>()) {

                    if (!flowchart && o.transform.parent == null) {
                        flowchart = o;
                    }
                }
                return flowchart;
            }
        }
    }

    [SerializeField] private Canvas gameUICanvas = null;
    [SerializeField] private CanvasGroup gameUICanvasGroup = null;

    [SerializeField] private string saveDescription = null;
    public virtual string GetDescription() {
        // "g" is the current culture's general short date and time pattern.
        var dateString = System.DateTime.Now.ToString("g");
        // A null or empty description gives only the time stamp. Otherwise the description comes
        // first, then a newline, then the time stamp.
        return string.IsNullOrEmpty(saveDescription) 
            ? dateString : $"{saveDescription}\n{dateString}";
    }

    
    /// <summary>
    /// Returns false when no flowchart can be found, so a caller can tell whether anything was
    /// started.
    /// </summary>
    public virtual bool Run()
    {
        if (Flowchart) {
            Flowchart.SendFungusMessage("StartZalnofenGraph");
            return true;
        }
        return false;
    }

    protected virtual void Awake() {
        if (Instance == null)
            Instance = this;
        else
            Debug.LogError(
                "Cannot load multiple GameScenes!!!",
                gameObject);
    }
    // Start is called before the first frame update
    protected virtual void Start() {
    }

    protected virtual void OnDestroy() {
        if (Instance == this) {
            Instance = null;
        } else {
            Debug.LogError("GameScene is not instance on Destroy; passing!!!", gameObject);
        }
    }

    protected virtual void OnApplicationFocus(bool hasFocus) {
    }

    protected virtual void OnApplicationPause(bool isPaused) {
    }

    protected virtual void OnApplicationQuit() {
        // Saves on quit only in a built player, never in editor play mode.
        if (!Application.isEditor) {
            SaveDepot.Instance.Save("");
        }
    }
}
