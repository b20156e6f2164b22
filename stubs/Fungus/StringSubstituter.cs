// Stand-in for Fungus's StringSubstituter: a static list of ISubstitutionHandlers run over a StringBuilder.
using System.Collections.Generic;
using System.Text;

namespace Fungus
{
    public interface ISubstitutionHandler
    {
        bool SubstituteStrings(StringBuilder input);
    }

    public class StringSubstituter
    {
        static readonly List<ISubstitutionHandler> handlers = new List<ISubstitutionHandler>();

        protected StringBuilder stringBuilder = new StringBuilder(1024);
        protected int recursionDepth;

        public StringSubstituter(int recursionDepth = 5)
        {
            this.recursionDepth = recursionDepth;
        }

        public StringBuilder _StringBuilder { get { return stringBuilder; } }

        public static void RegisterHandler(ISubstitutionHandler handler)
        {
            if (!handlers.Contains(handler))
            {
                handlers.Add(handler);
            }
        }

        public static void UnregisterHandler(ISubstitutionHandler handler)
        {
            handlers.Remove(handler);
        }

        internal static void ResetHandlers()
        {
            handlers.Clear();
        }

        public virtual string SubstituteStrings(string input)
        {
            stringBuilder.Length = 0;
            stringBuilder.Append(input);
            return SubstituteStrings(stringBuilder) ? stringBuilder.ToString() : input;
        }

        // Runs every live handler, again while something changed, up to recursionDepth passes.
        public virtual bool SubstituteStrings(StringBuilder input)
        {
            bool modified = false;
            for (int pass = 0; pass < recursionDepth; pass++)
            {
                bool changed = false;
                foreach (var handler in handlers.ToArray())
                {
                    var unityObject = handler as UnityEngine.Object;
                    if (handler == null || (!ReferenceEquals(unityObject, null) && unityObject == null))
                    {
                        continue;
                    }
                    changed |= handler.SubstituteStrings(input);
                }
                if (!changed)
                {
                    break;
                }
                modified = true;
            }
            return modified;
        }
    }
}
