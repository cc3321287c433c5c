// Stand-in for XAF validation: [RuleRequiredField] checked when an object space saves, and the ValidationModule (plain replacement, see README).
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Xpo;
using DevExpress.Persistent.Validation;
using DevExpress.Xpo;

namespace DevExpress.Persistent.Validation
{
    public enum DefaultContexts { Save, Delete }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class RuleRequiredFieldAttribute : Attribute
    {
        public RuleRequiredFieldAttribute() : this(DefaultContexts.Save) { }
        public RuleRequiredFieldAttribute(DefaultContexts targetContexts) { TargetContexts = targetContexts; }
        public DefaultContexts TargetContexts { get; }
    }

    public class ValidationException : UserFriendlyException
    {
        public ValidationException(string message) : base(message) { }
    }

    public static class Validator
    {
        static readonly ConcurrentDictionary<Type, (PropertyInfo Property, string Caption)[]> requiredMembers = new ConcurrentDictionary<Type, (PropertyInfo, string)[]>();

        public static void CheckSaving(IEnumerable objects)
        {
            var messages = new List<string>();
            foreach (var obj in objects)
            {
                if (obj == null || obj is PersistentBase persistent && persistent.IsDeleted) continue;
                foreach (var (property, caption) in requiredMembers.GetOrAdd(obj.GetType(), FindRequiredMembers))
                    if (IsEmpty(property.GetValue(obj, null))) messages.Add($"\"{caption}\" muss ausgefüllt sein.");
            }
            if (messages.Count > 0) throw new ValidationException(string.Join(Environment.NewLine, messages.Distinct()));
        }

        /// <summary>
        /// Only RuleRequiredField rules aimed at the Save context are collected, so rules for the
        /// Delete context never run in this stub, while XAF checks the Delete context when objects
        /// are deleted.
        /// </summary>
        static (PropertyInfo, string)[] FindRequiredMembers(Type type) => type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
            .Where(p => p.GetIndexParameters().Length == 0 && p.GetCustomAttributes<RuleRequiredFieldAttribute>(true).Any(a => a.TargetContexts == DefaultContexts.Save))
            .Select(p => (p, p.GetCustomAttribute<XafDisplayNameAttribute>(true)?.DisplayName ?? p.Name))
            .ToArray();

        static bool IsEmpty(object value) => value == null || value is string text && string.IsNullOrWhiteSpace(text) || value is DateTime date && date == DateTime.MinValue;
    }
}

namespace DevExpress.ExpressApp.Validation
{
    public sealed class ValidationModule : ModuleBase
    {
        public bool AllowValidationDetailsAccess { get; set; } = true;

        public override void Setup(XafApplication application)
        {
            base.Setup(application);
            application.ObjectSpaceCreated += (s, e) =>
            {
                var objectSpace = e.ObjectSpace;
                objectSpace.Committing += (sender, args) =>
                    Validator.CheckSaving(objectSpace is XPObjectSpace xpObjectSpace ? xpObjectSpace.Session.GetObjectsToSave() : objectSpace.ModifiedObjects);
            };
        }
    }
}
