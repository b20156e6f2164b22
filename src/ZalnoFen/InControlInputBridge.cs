using InControl;
using UnityEngine;

namespace ZalnoFen
{
    /// <summary>
    /// Holds the player's input actions for the framework's screens.
    /// </summary>
    public class InControlInputBridge : MonoBehaviour
    {
        public static InControlInputBridge Instance { get; private set; }

        public ZalnoFenActions Actions { get; private set; }

        protected virtual void Awake()
        {
            Instance = this;
            Actions = new ZalnoFenActions();
        }

        protected virtual void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }
    }

    /// <summary>
    /// Command is the back / menu button.
    /// </summary>
    public class ZalnoFenActions : PlayerActionSet
    {
        public readonly PlayerAction Command;

        public ZalnoFenActions()
        {
            Command = CreatePlayerAction("Command");
            Command.AddDefaultBinding(Key.Escape);
        }
    }
}
