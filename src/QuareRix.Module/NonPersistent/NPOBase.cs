/*
 * Base for non-persistent objects. It raises PropertyChanged only when a value really changes and
 * keeps the object space XAF assigns through IObjectSpaceLink.
 */
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.DC;
using System.Collections.Generic;
using System.ComponentModel;

namespace QuareRix.Module.NonPersistent
{
    public abstract class NPOBase : INotifyPropertyChanged, IObjectSpaceLink
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected IObjectSpace ObjectSpace { get; private set; }
        IObjectSpace IObjectSpaceLink.ObjectSpace
        {
            get { return ObjectSpace; }
            // XAF assigns the object space through this explicit interface member, and subclasses
            // read it through the protected property.
            set { ObjectSpace = value; }
        }

        /// <summary>
        /// Looks up type metadata for the runtime subclass, not for NPOBase itself.
        /// </summary>
        public ITypeInfo GetTypeInfo() => XafTypesInfo.Instance.FindTypeInfo(GetType());

        protected bool SetPropertyValue<T>(string propertyName, ref T field, T value)
        {
            // Uses the default equality comparer, so setting a string from "a" to "a" changes
            // nothing, raises no event and returns false.
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
