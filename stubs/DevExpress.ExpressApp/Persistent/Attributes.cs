// Stand-in for the DevExpress.Persistent.Base class and member attributes and enums (plain replacement, see README).
using System;

namespace DevExpress.Persistent.Base
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface)]
    public sealed class DefaultClassOptionsAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface)]
    public sealed class NavigationItemAttribute : Attribute
    {
        public NavigationItemAttribute() : this(true) { }
        public NavigationItemAttribute(bool isNavigationItem) { IsNavigationItem = isNavigationItem; }
        public NavigationItemAttribute(string groupName) { GroupName = groupName; IsNavigationItem = true; }
        public string GroupName { get; }
        public bool IsNavigationItem { get; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class ImageNameAttribute : Attribute
    {
        public ImageNameAttribute(string imageName) { ImageName = imageName; }
        public string ImageName { get; }
    }

    public abstract class VisibilityAttributeBase : Attribute
    {
        protected VisibilityAttributeBase(bool value) { Value = value; }
        public bool Value { get; }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class VisibleInListViewAttribute : VisibilityAttributeBase { public VisibleInListViewAttribute(bool value) : base(value) { } }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class VisibleInDetailViewAttribute : VisibilityAttributeBase { public VisibleInDetailViewAttribute(bool value) : base(value) { } }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class VisibleInLookupListViewAttribute : VisibilityAttributeBase { public VisibleInLookupListViewAttribute(bool value) : base(value) { } }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class ImmediatePostDataAttribute : Attribute
    {
        public ImmediatePostDataAttribute() : this(true) { }
        public ImmediatePostDataAttribute(bool value) { Value = value; }
        public bool Value { get; }
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class ToolTipAttribute : Attribute
    {
        public ToolTipAttribute(string toolTip) { ToolTip = toolTip; }
        public string ToolTip { get; }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class IndexAttribute : Attribute
    {
        public IndexAttribute(int value) { Value = value; }
        public int Value { get; }
    }

    public enum ExpandObjectMembers { Always, InDetailView, InListView, Never }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class ExpandObjectMembersAttribute : Attribute
    {
        public ExpandObjectMembersAttribute(ExpandObjectMembers value) { Value = value; }
        public ExpandObjectMembers Value { get; }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class DataSourcePropertyAttribute : Attribute
    {
        public DataSourcePropertyAttribute(string dataSourceProperty) { DataSourceProperty = dataSourceProperty; }
        public string DataSourceProperty { get; }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class DataSourceCriteriaAttribute : Attribute
    {
        public DataSourceCriteriaAttribute(string dataSourceCriteria) { DataSourceCriteria = dataSourceCriteria; }
        public string DataSourceCriteria { get; }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class CaptionsForBoolValuesAttribute : Attribute
    {
        public CaptionsForBoolValuesAttribute(string trueCaption, string falseCaption) { TrueCaption = trueCaption; FalseCaption = falseCaption; }
        public string TrueCaption { get; }
        public string FalseCaption { get; }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class ImageEditorAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface)]
    public sealed class MediaDataObjectAttribute : Attribute
    {
        public MediaDataObjectAttribute(string mediaDataDataViewBindingProperty) { MediaDataDataViewBindingProperty = mediaDataDataViewBindingProperty; }
        public string MediaDataDataViewBindingProperty { get; }
    }

    /// <summary>
    /// Only five categories exist here, while XAF's PredefinedCategory has many more. Any other
    /// category name will not compile against this stub, and the numeric values need not match the
    /// library's.
    /// </summary>
    public enum PredefinedCategory { Unspecified, Edit, View, Tools, PopupActions }

    public enum SecurityPermissionState { Allow, Deny }

    public static class SecurityOperations
    {
        public const string Read = "Read";
        public const string Write = "Write";
        public const string Create = "Create";
        public const string Delete = "Delete";
        public const string Navigate = "Navigate";
        public const string ReadWriteAccess = Read + ";" + Write;
    }
}
