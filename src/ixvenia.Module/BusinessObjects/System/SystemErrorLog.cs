/*
 * Defines a persisted error log entry in the System_SystemErrorLog table. An entry records when
 * the error happened, its user or service source, an optional CRM employee, the message, technical
 * details and a short note. DefaultProperty makes Timestamp the text that represents an entry in
 * lookups and captions.
 */
using DevExpress.ExpressApp.Editors;
using DevExpress.Persistent.Base;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.DC;
using DevExpress.Xpo;
using System;
using System.ComponentModel;
using ixvenia.Module.BusinessObjects.CRM;
using ixvenia.Module.Code.Common;

namespace ixvenia.Module.BusinessObjects.System
{
    [NavigationItem("System")]
    [XafDisplayName("Systemfehlerprotokoll")]
    [Persistent("System_SystemErrorLog")]
    [ImageName("HighImportance")]
	[DefaultProperty(nameof(Timestamp))]
    public class SystemErrorLog : ixveniaBaseObject
    {
        public SystemErrorLog(Session session) : base(session)
        {
        }

        /// <summary>
        /// This value is not set automatically. A new entry holds DateTime.MinValue until the
        /// logging code assigns it, and that value then serves as the entry's caption.
        /// </summary>
        [XafDisplayName("Zeitstempel")]
        public DateTime Timestamp
        {
            get { return _timestamp; }
            set { SetPropertyValue(nameof(Timestamp), ref _timestamp, value); }
        }
        private DateTime _timestamp;

        [XafDisplayName("Quelle (Benutzer/Dienst)")]
        public string Source
        {
            get { return _source; }
            set { SetPropertyValue(nameof(Source), ref _source, value); }
        }
        private string _source;

        [XafDisplayName("Mitarbeiter")]
        public Employee Employee
        {
            get { return _employee; }
            // This is a plain reference to a CRM Employee with no association, so an employee has
            // no collection of its log entries. Nothing prevents it from staying null.
            set { SetPropertyValue(nameof(Employee), ref _employee, value); }
        }
        private Employee _employee;

        [XafDisplayName("Nachricht")]
        [Size(SizeAttribute.Unlimited)]
        public string Message
        {
            get { return _message; }
            set { SetPropertyValue(nameof(Message), ref _message, value); }
        }
        private string _message;

        [XafDisplayName("Technische Details")]
        [Size(SizeAttribute.Unlimited)]
        public string StackTrace
        {
            get { return _stackTrace; }
            set { SetPropertyValue(nameof(StackTrace), ref _stackTrace, value); }
        }
        private string _stackTrace;

        /// <summary>
        /// Size(500) caps the note column, while Message and StackTrace use unlimited text.
        /// </summary>
        [XafDisplayName("Notiz")]
        [Size(500)]
        public string Notes
        {
            get { return _notes; }
            set { SetPropertyValue(nameof(Notes), ref _notes, value); }
        }
        private string _notes;
    }
}
