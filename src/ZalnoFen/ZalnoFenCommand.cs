using UnityEngine;
using Fungus;
using Localization;

namespace ZalnoFen {
/// <summary>
/// Base for project-specific flowchart commands; it adds only an overridable editor validation
/// hook.
/// </summary>
public abstract class ZalnoFenCommand : Command {


// Called automatically by the Unity editor whenever the script field is updated) {
protected virtual void OnValidate() {
}


}


}
