/*
 * Fills {$Name} placeholders in Fungus text from the variables of the PlayMaker FSM on the same
 * GameObject. The component joins the StringSubstituter handler list while enabled and leaves it
 * when disabled, so only enabled instances substitute.
 */
using System.Text;
using System.Text.RegularExpressions;
using Fungus;
using HutongGames.PlayMaker;
using UnityEngine;

namespace NorlaNia
{
    [RequireComponent(typeof(PlayMakerFSM))]
    public class FSMStringSubstituter : MonoBehaviour, ISubstitutionHandler 
    {
        private PlayMakerFSM PlayMakerFSM => GetComponent<PlayMakerFSM>();

        protected virtual void OnEnable()
        {
            StringSubstituter.RegisterHandler(this);
        }
        
        protected virtual void OnDisable()
        {
            StringSubstituter.UnregisterHandler(this);
        }
        
        /// <summary>
        /// Replace {$VarName} with the variable's value within the input string.
        /// </summary>
        public virtual bool SubstituteStrings(StringBuilder input)
        {
	        FsmVariables fsmVars = PlayMakerFSM.FsmVariables;
	        
            // The lazy .*? stops at the first closing brace, so "{$a} and {$b}" gives two matches,
            // not one that spans both.
            var regex = new Regex("{\\$.*?}");
            var changed = false;
            var matches = regex.Matches(input.ToString());
            for (var i = 0; i < matches.Count; i++)
            {
                var match = matches[i];
                // Strips the leading "{$" and the trailing "}". For "{$Score}" (length 8),
                // Substring(2, 5) gives "Score".
                var key = match.Value.Substring(2, match.Value.Length - 3);

                NamedVariable v = fsmVars.GetVariable(key);
                // A placeholder that names no FSM variable stays in the text unchanged.
                if (v != null)
                {
                    var value = v.ToString();
                    input.Replace(match.Value, value);
                    changed = true;
                }
            }

            return changed;
        }
    }
}
