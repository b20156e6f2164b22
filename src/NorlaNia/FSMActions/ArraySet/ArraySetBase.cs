/*
 * Gives all derived set actions one static HashSet to use as scratch space.
 */
using System.Collections.Generic;
using HutongGames.PlayMaker;

namespace NorlaNia.FSMActions.ArraySet
{
    public abstract class ArraySetBase : FsmStateAction
    {
        protected static HashSet<object> TemporarySet = new HashSet<object>();
    }
}
