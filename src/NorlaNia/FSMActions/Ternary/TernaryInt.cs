/*
 * Assigns store the trueValue int when booleanVar is true and the falseValue int otherwise.
 */
using HutongGames.PlayMaker;

namespace NorlaNia.FSMActions.Ternary
{
    [ActionCategory(ActionCategory.Logic)]
    [Tooltip("A ternary operation for integers!")]
    public class TernaryInt : TernaryOperation<FsmInt>
    {
        protected override void DoAssignment()
        {
            store.Value = booleanVar.Value ? trueValue.Value : falseValue.Value;
        }
    }
}
