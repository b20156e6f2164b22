/*
 * Fungus command that sets a referenced boolean variable to true and records its key with the data
 * store. It does this only when the key starts with "Exhausted"; otherwise it just continues. The
 * summary repeats the same checks to flag bad setups in the editor.
 */
using System;
using Fungus;
using ZalnoFen.Types;
using UnityEngine;

namespace NorlaNia
{
    [CommandInfo("_NorlaNia", 
				 "Mark Exhausted",
				 "Marks a character as excusted")]
    [AddComponentMenu("")]
	[ExecuteInEditMode]
    public class SetExhaustedCommand : Command 
    {
	    [SerializeField]
	    private BooleanData boolData;
	    
        public override void OnEnter()
        {
	        // The prefix check is case-sensitive: "ExhaustedBob" passes, but "exhaustedBob" is
	        // silently skipped.
	        if (boolData.booleanRef != null && !string.IsNullOrEmpty(boolData.booleanRef.Key) && boolData.booleanRef.Key.StartsWith("Exhausted", StringComparison.InvariantCulture))
	        {
		        boolData.Value = true;
		        NorlaNiaDataStore.Instance.MarkExhausted(boolData.booleanRef.Key);
	        }
	        
            Continue();
        }

        public override string GetSummary() {
	        if (boolData.booleanRef == null || string.IsNullOrEmpty(boolData.booleanRef.Key))
	        {
		        return "Error: needs reference to fungus boolean variable"; 
	        }
	        
	        if (!boolData.booleanRef.Key.StartsWith("Exhausted", StringComparison.InvariantCulture))
	        {
		        return "Error: variable name must start with 'Exhausted'"; 
	        }
			return "Exhausted (" + boolData.booleanRef.Key + ")";
        }
    }
}
