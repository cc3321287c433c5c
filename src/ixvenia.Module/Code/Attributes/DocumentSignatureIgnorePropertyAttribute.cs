using System;

namespace ixvenia.Module.Code.Attributes
{
    /// <summary>
    /// Marker only, with no data; only its presence on a property matters.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class DocumentSignatureIgnorePropertyAttribute : Attribute
    {
    }
}
