/*
 * Fungus command that asks the notepad singleton to restore its earlier parameters. It logs an
 * error if there is no notepad and continues immediately either way.
 */
using Fungus;
using ZalnoFen;
using UnityEngine;

namespace NorlaNia
{
	[CommandInfo("_NorlaNia",
				 "Restore Notepad",
				 "Once you've shown the notepad at the top, you can use this to restore the old parameters super quickly")]
	[AddComponentMenu("")]
	[ExecuteInEditMode]
	public class RestoreNotepadCommand : ZalnoFenCommand {
		public override void OnEnter()
		{
			if (!NotepadBehaviour.Instance)
			{
				Debug.LogError("No notepad behaviour found!");
				Continue();
				return;
			}
			
			NotepadBehaviour.Instance.Restore();
			Continue();
		}
	}
}
