/*
 * Defines a persisted system alert in the System_SystemAlert table: a title, a message of
 * unlimited length, a resolved flag and a timestamp, built on ixveniaBaseObject. No defaults are
 * set here, so IsResolved starts false and Timestamp holds DateTime.MinValue until the creating
 * code assigns it.
 */
using DevExpress.ExpressApp.Editors;
using DevExpress.Persistent.Base;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.DC;
using DevExpress.Xpo;
using System;
using ixvenia.Module.Code.Common;

namespace ixvenia.Module.BusinessObjects.System
{
	[DefaultClassOptions]
	[NavigationItem("System")]
	[XafDisplayName("Systemwarnung")]
	[Persistent("System_SystemAlert")]
	[ImageName("Warning")]
	public class SystemAlert : ixveniaBaseObject
	{
		public SystemAlert(Session session) : base(session)
		{
		}

		[XafDisplayName("Titel")]
		public string Title
		{
			// Title has no Size attribute, so it uses XPO's default string length, unlike Message.
			get { return _title; }
			set { SetPropertyValue(nameof(Title), ref _title, value); }
		}
		private string _title;

		[XafDisplayName("Nachricht")]
		[Size(SizeAttribute.Unlimited)]
		public string Message
		{
			get { return _message; }
			set { SetPropertyValue(nameof(Message), ref _message, value); }
		}
		private string _message;

		[XafDisplayName("Gelöst")]
		public bool IsResolved
		{
			get { return _isResolved; }
			set { SetPropertyValue(nameof(IsResolved), ref _isResolved, value); }
		}
		private bool _isResolved;

		[XafDisplayName("Zeitstempel")]
		public DateTime Timestamp
		{
			get { return _timestamp; }
			set { SetPropertyValue(nameof(Timestamp), ref _timestamp, value); }
		}
		private DateTime _timestamp;
	}
}
