/*
 * Fungus command that shows the round indicator for the chosen phase. A None phase or a missing
 * indicator logs a warning and continues.
 */
using Fungus;
using UnityEngine;

namespace NorlaNia
{
	[CommandInfo("_NorlaNia",
				 "Show Round Indicator",
				 "Show Round indicator for a given phase (round one, two, etc)")]
	[AddComponentMenu("")]
	[ExecuteInEditMode]
	public class ShowRoundIndicatorCommand : Command
	{
		[SerializeField]
		private RoundIndicatorPhase phase;
		
		[SerializeField]
		private bool waitForComplete = true;
		
		public override void OnEnter()
		{
			// warn about nulls
			if (phase == RoundIndicatorPhase.None)
			{
				Debug.LogWarning("Bad indicator phase: " + phase);
				Continue();
				return;
			}
			
			if (RoundIndicator.Instance == null)
			{
				Debug.LogWarning("No round indicator found!");
				Continue();
				return;
			}
			
			// The completion callback continues only when waiting. Otherwise the flowchart
			// continues right after the start, so Continue runs once either way.
			RoundIndicator.Instance.ShowAsync(phase, () => { if (waitForComplete) Continue(); });
			if (!waitForComplete)
			{
				Continue();
			}
		}
		
		public override string GetSummary() {
			return phase.ToString();
		}
	}
}
