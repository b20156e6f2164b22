// Stand-in for Fungus's Character: a speaker's name, colour, sound and preferred say dialog.
using System.Collections.Generic;
using UnityEngine;

namespace Fungus
{
    public class Character : MonoBehaviour
    {
        [SerializeField] protected string nameText;
        [SerializeField] protected Color nameColor = Color.white;
        [SerializeField] protected AudioClip soundEffect;
        [SerializeField] protected SayDialog setSayDialog;

        protected static List<Character> activeCharacters = new List<Character>();

        internal static void ResetActiveCharacters()
        {
            activeCharacters.Clear();
        }

        public virtual string NameText { get { return nameText; } }

        public virtual Color NameColor { get { return nameColor; } }

        public virtual AudioClip SoundEffect { get { return soundEffect; } }

        public virtual SayDialog SetSayDialog { get { return setSayDialog; } }

        protected virtual void OnEnable()
        {
            if (!activeCharacters.Contains(this))
            {
                activeCharacters.Add(this);
            }
        }

        protected virtual void OnDisable()
        {
            activeCharacters.Remove(this);
        }
    }
}
