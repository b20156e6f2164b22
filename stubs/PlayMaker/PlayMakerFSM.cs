// Stand-in for PlayMaker's PlayMakerFSM component: owns one code-built Fsm and runs it in the frame loop.
using HutongGames.PlayMaker;
using UnityEngine;

/// <summary>
/// Build the machine through <see cref="Fsm"/> (states, transitions) and <see cref="FsmVariables"/> after
/// AddComponent; it starts at its start state on Start. Disabling the component stops it and enabling restarts it
/// (Fsm.RestartOnEnable).
/// </summary>
public class PlayMakerFSM : MonoBehaviour
{
    Fsm fsm;
    bool stoppedByDisable;

    public Fsm Fsm
    {
        get
        {
            // A copy made by Instantiate still points at the original's Fsm: it gets its own.
            if (fsm == null)
            {
                fsm = new Fsm(this);
            }
            else if (!ReferenceEquals(fsm.Owner, this))
            {
                fsm = fsm.CloneFor(this);
            }
            return fsm;
        }
    }

    public string FsmName
    {
        get => Fsm.Name;
        set => Fsm.Name = value;
    }

    public FsmVariables FsmVariables => Fsm.Variables;

    public string ActiveStateName => Fsm.ActiveStateName;

    public void SendEvent(string eventName)
    {
        Fsm.SendEvent(eventName);
    }

    void Start()
    {
        if (!Fsm.Started)
        {
            Fsm.Start();
        }
    }

    void OnEnable()
    {
        if (stoppedByDisable)
        {
            stoppedByDisable = false;
            Fsm.Start();
        }
    }

    void OnDisable()
    {
        if (Fsm.Started && Fsm.RestartOnEnable)
        {
            Fsm.Stop();
            stoppedByDisable = true;
        }
    }

    void Update()
    {
        Fsm.Update(false);
    }

    void FixedUpdate()
    {
        if (Fsm.HandleFixedUpdate)
        {
            Fsm.Update(true);
        }
    }
}
