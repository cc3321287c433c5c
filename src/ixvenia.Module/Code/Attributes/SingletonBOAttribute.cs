using System;

namespace ixvenia.Module.Code.Attributes
{
    /// <summary>
    /// Marker with no members, placed on classes; only its presence carries meaning.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class SingletonBOAttribute : Attribute
    {
    }
}
