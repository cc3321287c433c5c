// Stand-in for DevExpress XAF CaptionHelper and EnumDescriptor: captions from XafDisplayName/DisplayName or the split name, display text of objects (plain replacement, see README).
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text;
using DevExpress.ExpressApp.DC;

namespace DevExpress.ExpressApp.Utils
{
    public static class CaptionHelper
    {
        public static string ConvertCompoundName(string name)
        {
            if (string.IsNullOrEmpty(name)) return name;
            var sb = new StringBuilder();
            for (int i = 0; i < name.Length; i++)
            {
                char c = name[i];
                if (c == '_') { if (sb.Length > 0 && sb[sb.Length - 1] != ' ') sb.Append(' '); continue; }
                bool boundary = i > 0 && char.IsUpper(c) && (char.IsLower(name[i - 1]) || (i + 1 < name.Length && char.IsLower(name[i + 1]) && char.IsUpper(name[i - 1])));
                if (boundary && sb.Length > 0 && sb[sb.Length - 1] != ' ') sb.Append(' ');
                sb.Append(c);
            }
            return sb.ToString().Trim();
        }

        static string CaptionOf(System.Reflection.MemberInfo member, string name) =>
            member?.GetCustomAttribute<XafDisplayNameAttribute>(true)?.DisplayName
            ?? member?.GetCustomAttribute<DisplayNameAttribute>(true)?.DisplayName
            ?? ConvertCompoundName(name);

        public static string GetClassCaption(ITypeInfo typeInfo) =>
            typeInfo == null ? null : XafApplicationModel.Find(typeInfo.Type) ?? GetAttributeCaption(typeInfo);

        internal static string GetAttributeCaption(ITypeInfo typeInfo) => CaptionOf(typeInfo.Type, typeInfo.Name);

        public static string GetClassCaption(string classFullName)
        {
            var ti = XafTypesInfo.Instance.FindTypeInfo(classFullName);
            return ti == null ? classFullName : GetClassCaption(ti);
        }

        public static string GetClassCaption(Type type) => GetClassCaption(XafTypesInfo.Instance.FindTypeInfo(type));

        public static string GetMemberCaption(ITypeInfo typeInfo, string memberName) =>
            typeInfo?.FindMember(memberName)?.DisplayName ?? ConvertCompoundName(memberName);

        public static string GetMemberCaption(Type type, string memberName) => GetMemberCaption(XafTypesInfo.Instance.FindTypeInfo(type), memberName);

        // No localization store in the stand-in: null means "not localized" and the caller uses its own default text.
        public static string GetLocalizedText(string groupPath, string itemName) => null;

        public static string GetDisplayText(object obj)
        {
            if (obj == null) return string.Empty;
            if (obj is string s) return s;
            if (obj is Enum e) return new EnumDescriptor(e.GetType()).GetCaption(e);
            var ti = XafTypesInfo.Instance.FindTypeInfo(obj.GetType());
            var member = ti.DefaultMember;
            if (member != null) return Convert.ToString(member.GetValue(obj)) ?? string.Empty;
            return obj.ToString();
        }
    }

    // Captions set in the application model (e.g. changed by a module) win over the attributes.
    static class XafApplicationModel
    {
        internal static Model.IModelApplication Current;
        internal static string Find(Type type) => Current?.BOModel?.GetClass(type)?.Caption;
    }

    public class EnumDescriptor
    {
        public EnumDescriptor(Type enumType) { EnumType = enumType; }
        public Type EnumType { get; }

        public static Type GetEnumType(Type type)
        {
            if (type == null) return null;
            var t = Nullable.GetUnderlyingType(type) ?? type;
            return t.IsEnum ? t : null;
        }

        public string GetCaption(object value)
        {
            if (value == null) return string.Empty;
            string name = Enum.GetName(EnumType, value);
            if (name == null) return Convert.ToString(value);
            var field = EnumType.GetField(name, BindingFlags.Public | BindingFlags.Static);
            return CaptionOfField(field, name);
        }

        static string CaptionOfField(FieldInfo field, string name) =>
            field?.GetCustomAttribute<XafDisplayNameAttribute>()?.DisplayName
            ?? field?.GetCustomAttribute<DescriptionAttribute>()?.Description
            ?? CaptionHelper.ConvertCompoundName(name);

        public Array Values => Enum.GetValues(EnumType);
    }
}
