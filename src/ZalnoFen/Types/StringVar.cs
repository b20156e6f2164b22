using System;

namespace ZalnoFen.Types
{
    /// <summary>
    /// A serialized reference to a string variable.
    /// </summary>
    [Serializable]
    public class StringVar
    {
    }
}
