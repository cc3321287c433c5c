/*
 * Holds the search criteria for deleted objects and turns them into the rows a user picks from for
 * restore or preview. Each search setter raises a change for DeletedItems, so a bound list
 * re-reads the getter. The getter queries Storage for ObjectDeleted records, keeps one row per
 * audited object, and marks rows whose object is no longer deleted as Restored. Storage must be
 * assigned before the getter runs with an active filter. RestoreItemDetails is the row type and
 * keeps its source record for the restore step.
 */
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.ConditionalAppearance;
using DevExpress.ExpressApp.DC;
using DevExpress.Persistent.Base;
using QuareRix.AuditTrail.Interfaces;
using QuareRix.AuditTrail.Utils;
using QuareRix.Module.NonPersistent;
using System;
using System.ComponentModel;
using DevExpress.ExpressApp.Utils;
using System.Linq;
using QuareRix.Module;
using DevExpress.ExpressApp.Model;

namespace QuareRix.AuditTrail.NonPersistent
{
    [ImageName("Action_RestoreDataFromAuditTrail")]
    [XafDisplayName("Restore Data")]
    [DomainComponent]
    public class RestoreDataParameters : NPOBase
    {
        /// <summary>
        /// Hidden from the UI; it is the query source for DeletedItems.
        /// </summary>
        private IAuditTrailStorage? _Storage;
        [Browsable(false)]
        public IAuditTrailStorage? Storage
        {
            get { return _Storage; }
            set { SetPropertyValue(nameof(Storage), ref _Storage, value); }
        }

        private DateTime _SearchFrom;
        /// <summary>
        /// Posts the value at once so the list refreshes as soon as the date changes.
        /// </summary>
        [ImmediatePostData]
        public DateTime SearchFrom
        {
            get { return _SearchFrom; }
            set { SetPropertyValue(nameof(SearchFrom), ref _SearchFrom, value); OnPropertyChanged(nameof(DeletedItems)); }
        }
        private DateTime _SearchTo;
        [ImmediatePostData]
        public DateTime SearchTo
        {
            get { return _SearchTo; }
            set { SetPropertyValue(nameof(SearchTo), ref _SearchTo, value); OnPropertyChanged(nameof(DeletedItems)); }
        }
        private string? _SearchDisplayName;
        public string? SearchDisplayName
        {
            get { return _SearchDisplayName; }
            set { SetPropertyValue(nameof(SearchDisplayName), ref _SearchDisplayName, value); OnPropertyChanged(nameof(DeletedItems)); }
        }

        /// <summary>
        /// The same list instance is returned every time, so bindings to it stay valid across
        /// searches.
        /// </summary>
        private BindingList<RestoreItemDetails> details = new ();
        public BindingList<RestoreItemDetails> DeletedItems
        {
            get
            {
                // A search runs when a display name is given, or when both dates have been set;
                // otherwise the last results are returned unchanged. For example, with only
                // SearchFrom set and no name, nothing is queried.
                if (!String.IsNullOrEmpty(SearchDisplayName) || (SearchFrom != DateTime.MinValue && SearchTo != DateTime.MinValue))
                {
                    // Rebuilt from scratch on each read with an active filter, so results never
                    // pile up across searches.
                    details.Clear();
                    foreach (var item in Storage!.SearchAuditTrail(SearchFrom, SearchTo, SearchDisplayName, AuditTrailRestoreHelper.ObjectDeletedOperationTypeName))
                    {
                        // Reference comparison of AuditedObject keeps only the first record seen
                        // for each object, so an object deleted twice in range appears once.
                        if (!details.Any(x => x.AuditTrailItem!.AuditedObject == item.AuditedObject))
                        {
                            object? source = item.GetAuditedObject();
                            // Records whose audited object no longer resolves are skipped and
                            // produce no row.
                            if (source != null)
                            {
                                IObjectSpace objectSpace = ObjectSpace.ForType(source.GetType());
                                // Checks the object's current state in its own type's object
                                // space; a row whose object is no longer deleted gets Restored
                                // set.
                                bool isDeleted = objectSpace.IsDeletedObject(source);
                                Type type = objectSpace.GetObjectType(source);
                                details.Add(new RestoreItemDetails
                                {
                                    AuditTrailItem = item,
                                    Name = CaptionHelper.GetDisplayText(source),
                                    TypeName = CaptionHelper.GetClassCaption(type.FullName!),
                                    DeletedOn = item.ModifiedOn,
                                    DeletedBy = item.UserName,
                                    Restored = !isDeleted
                                });
                            }
                        }
                    }
                }
                return details;
            }
        }
    }

    [DomainComponent]
    [Appearance("Restored", "[Restored] = True", TargetItems = "*", FontStyle = DevExpress.Drawing.DXFontStyle.Italic)]
    public class RestoreItemDetails : NPOBase
    {
        private string? _TypeName;
        public string? TypeName
        {
            get { return _TypeName; }
            set { SetPropertyValue(nameof(TypeName), ref _TypeName, value); }
        }
        private string? _Name;
        public string? Name
        {
            get { return _Name; }
            set { SetPropertyValue(nameof(Name), ref _Name, value); }
        }
        private DateTime _DeletedOn;
        public DateTime DeletedOn
        {
            get { return _DeletedOn; }
            set { SetPropertyValue(nameof(DeletedOn), ref _DeletedOn, value); }
        }
        private string? _DeletedBy;
        public string? DeletedBy
        {
            get { return _DeletedBy; }
            set { SetPropertyValue(nameof(DeletedBy), ref _DeletedBy, value); }
        }
        private bool _Restored;
        public bool Restored
        {
            get { return _Restored; }
            set { SetPropertyValue(nameof(Restored), ref _Restored, value); }
        }
        /// <summary>
        /// Hidden from the UI; the preview and restore steps hand this record to
        /// AuditTrailRestoreHelper.RestoreObject.
        /// </summary>
        private AuditDataRecord? _AuditTrailItem;
        [Browsable(false)]
        public AuditDataRecord? AuditTrailItem
        {
            get { return _AuditTrailItem; }
            set { SetPropertyValue(nameof(AuditTrailItem), ref _AuditTrailItem, value); }
        }
    }
}
