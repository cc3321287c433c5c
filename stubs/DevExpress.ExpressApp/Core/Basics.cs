// Stand-in for DevExpress XAF basics: BoolList, Guard, exceptions, settings, enums and event args (plain replacement, see README).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace DevExpress.ExpressApp.Utils
{
    public class BoolList
    {
        readonly Dictionary<string, bool> items = new Dictionary<string, bool>();
        public event EventHandler<EventArgs> Changed;

        public bool this[string key]
        {
            // A key that was never set reads as true here, and ResultValue always ANDs the stored
            // values, so an empty list is true. The library's BoolList can also be built with
            // another default value or with an Or operator, and this stub has no constructor for
            // either.
            get => !items.TryGetValue(key, out var v) || v;
            set => SetItemValue(key, value);
        }

        public bool ResultValue => items.Values.All(v => v);
        public bool Contains(string key) => items.ContainsKey(key);

        public void SetItemValue(string key, bool value)
        {
            bool old = ResultValue;
            items[key] = value;
            if (old != ResultValue) Changed?.Invoke(this, EventArgs.Empty);
        }

        public void RemoveItem(string key)
        {
            bool old = ResultValue;
            items.Remove(key);
            if (old != ResultValue) Changed?.Invoke(this, EventArgs.Empty);
        }

        public static implicit operator bool(BoolList list) => list != null && list.ResultValue;
        public override string ToString() => string.Join(", ", items.Select(p => p.Key + "=" + p.Value));
    }

    public static class Guard
    {
        public static void ArgumentNotNull(object value, string name)
        {
            if (value == null) throw new ArgumentNullException(name);
        }
    }
}

namespace DevExpress.Utils
{
    public static class SafeXml
    {
        public static XDocument CreateXDocument(string xml, Action<XmlReaderSettings> configure)
        {
            var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
            configure?.Invoke(settings);
            using (var reader = XmlReader.Create(new System.IO.StringReader(xml), settings))
                return XDocument.Load(reader);
        }
    }
}

namespace DevExpress.ExpressApp.Design
{
    public interface IDesignTimeApplicationFactory
    {
        XafApplication Create();
    }
}

namespace DevExpress.ExpressApp
{
    public class UserFriendlyException : Exception
    {
        public UserFriendlyException(string message) : base(message) { }
        public UserFriendlyException(string message, Exception inner) : base(message, inner) { }
        public UserFriendlyException(Exception inner) : base(inner.Message, inner) { }
    }

    public static class XafExceptions
    {
        public static class Authentication
        {
            public const string DefaultMessage = "Login failed. Make sure your user name and password are correct.";
            public static void ThrowAuthenticationFailedFromResponse(string message) =>
                throw new UserFriendlyException(string.IsNullOrWhiteSpace(message) ? DefaultMessage : message);
        }
    }

    public enum FrameworkSettingsCompatibilityMode { v20_1, v22_1, v23_1, v24_1, v24_2, Latest }

    public static class FrameworkSettings
    {
        public static FrameworkSettingsCompatibilityMode DefaultSettingsCompatibilityMode { get; set; } = FrameworkSettingsCompatibilityMode.Latest;
    }

    public enum WindowType { Any, Main, Child }
    public enum ViewType { Any, DetailView, ListView, DashboardView }
    public enum InformationType { Info, Success, Warning, Error }
    public enum InformationPosition { Top, Bottom, Left, Right }
    public enum TargetWindow { Default, Current, NewWindow, NewModalWindow }
    public enum CheckCompatibilityType { DatabaseSchema, ModuleInfo }
    public enum DatabaseUpdateMode { Never, UpdateDatabaseAlways, UpdateOldDatabase }

    public interface IObjectSpaceLink
    {
        IObjectSpace ObjectSpace { get; set; }
    }

    public class LogonEventArgs : EventArgs
    {
        public LogonEventArgs(object logonParameters) { LogonParameters = logonParameters; }
        public object LogonParameters { get; }
    }

    public class CustomizeLanguagesListEventArgs : EventArgs
    {
        public CustomizeLanguagesListEventArgs(IList<string> languages) { Languages = languages; }
        public IList<string> Languages { get; }
    }

    public class CreateCustomModelDifferenceStoreEventArgs : EventArgs
    {
        public ModelStoreBase Store { get; set; }
        public bool Handled { get; set; }
    }

    public abstract class CompatibilityError
    {
        public virtual string Message => "The application cannot connect to the specified database.";
    }

    public class CompatibilityDatabaseIsOldError : CompatibilityError
    {
        public CompatibilityDatabaseIsOldError(ModuleBase module) { Module = module; }
        public ModuleBase Module { get; }
        public override string Message => "The database is older than the application; module '" + Module?.Name + "' is missing there.";
    }

    public class DatabaseVersionMismatchEventArgs : HandledEventArgs
    {
        public DatabaseVersionMismatchEventArgs(CompatibilityError error) { CompatibilityError = error; }
        public CompatibilityError CompatibilityError { get; }
    }

    public class ObjectSpaceCreatedEventArgs : EventArgs
    {
        public ObjectSpaceCreatedEventArgs(IObjectSpace objectSpace) { ObjectSpace = objectSpace; }
        public IObjectSpace ObjectSpace { get; }
    }

    public class ObjectManipulatingEventArgs : EventArgs
    {
        public ObjectManipulatingEventArgs(object obj) { Object = obj; }
        public object Object { get; }
    }

    public class ObjectChangedEventArgs : EventArgs
    {
        public ObjectChangedEventArgs(object obj, string propertyName, object oldValue, object newValue)
        {
            Object = obj; PropertyName = propertyName; OldValue = oldValue; NewValue = newValue;
        }
        public object Object { get; }
        public string PropertyName { get; }
        public object OldValue { get; }
        public object NewValue { get; }
    }
}
