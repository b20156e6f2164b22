// Stand-in for InControl's player actions (PlayerActionSet, PlayerAction, Key): keyboard bindings read through
// UnityEngine.Input; no devices or controllers.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace InControl
{
    public enum Key
    {
        None,
        Escape,
        Return,
        Space,
        Backspace,
        Tab,
    }

    public abstract class PlayerActionSet
    {
        protected PlayerAction CreatePlayerAction(string name)
        {
            return new PlayerAction(name, this);
        }
    }

    public class PlayerAction
    {
        // Each binding is a key combination: all of its keys must be held.
        readonly List<KeyCode[]> bindings = new List<KeyCode[]>();

        public PlayerAction(string name, PlayerActionSet owner)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public void AddDefaultBinding(params Key[] keys)
        {
            bindings.Add(keys.Select(ToKeyCode).ToArray());
        }

        // Pressed this frame: the combination is held and one of its keys went down this frame.
        public bool WasPressed
        {
            get { return bindings.Any(combo => combo.Length > 0 && combo.All(Input.GetKey) && combo.Any(Input.GetKeyDown)); }
        }

        static KeyCode ToKeyCode(Key key)
        {
            switch (key)
            {
                case Key.Escape: return KeyCode.Escape;
                case Key.Return: return KeyCode.Return;
                case Key.Space: return KeyCode.Space;
                case Key.Backspace: return KeyCode.Backspace;
                case Key.Tab: return KeyCode.Tab;
            }
            return KeyCode.None;
        }
    }
}
