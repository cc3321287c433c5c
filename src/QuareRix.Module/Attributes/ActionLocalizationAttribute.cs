/*
 * Gives an action property the caption that ActionLocalizationController assigns to it.
 */
using System;

namespace QuareRix.Module.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class ActionLocalizationAttribute : Attribute
    {
        public string Caption { get; set; }
    }
}
