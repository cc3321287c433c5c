/*
 * Custom criteria function GetEnumCaption that turns an enum value into its display caption.
 * Register hands a single static instance to the criteria engine, and that instance keeps a
 * thread-safe cache of EnumDescriptor objects per enum type. RegisterEnums fills the cache for the
 * visible enum-typed members of a business type, and Evaluate adds descriptors lazily for any
 * other type it meets.
 */
using System;
using System.Collections.Concurrent;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.SystemModule;
using DevExpress.ExpressApp.Utils;
namespace DevExpress.ExpressApp.Dashboards {
    public class GetEnumCaptionOperator : ICustomFunctionOperator {
        private static readonly GetEnumCaptionOperator instance = new GetEnumCaptionOperator();
        public const string OperatorName = "GetEnumCaption";
        public static void Register() {
            CustomFunctionOperatorHelper.Register(instance);
        }
        public static void RegisterEnums(ITypeInfo typeInfo) {
            foreach(var member in typeInfo.Members) {
                if (member.IsVisible) {
                    // GetEnumType gives null for member types it does not map to an enum, so those
                    // members are skipped.
                    Type enumType = EnumDescriptor.GetEnumType(member.MemberType);
                    if (enumType != null) {
                        // Replaces any cached descriptor with a new one on every call.
                        instance.enumDescriptors[enumType] = new EnumDescriptor(enumType);
                    }
                }
            }
        }
        readonly ConcurrentDictionary<Type, EnumDescriptor> enumDescriptors = new ConcurrentDictionary<Type, EnumDescriptor>();
        #region ICustomFunctionOperator Members
        public object Evaluate(params object[] operands) {
            // Only the first operand is read; a null value yields null rather than a caption.
            object operand = operands[0];
            if (operand == null) {
                return null;
            }
            Type type = operand.GetType();
            EnumDescriptor enumDescriptor;
            // A cache miss builds a descriptor from the value's runtime type, which for a boxed
            // enum is the enum type itself.
            if (!enumDescriptors.TryGetValue(type, out enumDescriptor)) {
                enumDescriptor = new EnumDescriptor(type);
                enumDescriptors[type] = enumDescriptor;
            }
            return enumDescriptor.GetCaption(operand);
        }
        public string Name {
            get { return OperatorName; }
        }
        public Type ResultType(params Type[] operands) {
            return typeof(string);
        }
        #endregion
    }
}
