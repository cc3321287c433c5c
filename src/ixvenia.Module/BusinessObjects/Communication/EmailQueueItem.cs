/*
 * Represents one outgoing email waiting in a queue. It holds subject, body, three comma-separated
 * recipient lists, aggregated attachments and processing state: status, retry count, error message
 * and send time. New items start as Pending, HTML and zero retries. After construction this class
 * never changes Status, RetryCount, ErrorMessage or DateSent itself; whatever processes the queue
 * sets them.
 */
using DevExpress.ExpressApp.DC;
using DevExpress.Persistent.Base;
using DevExpress.Xpo;
using ixvenia.Module.Code.Common;
using ixvenia.Module.Code.Communication;
using System;

namespace ixvenia.Module.BusinessObjects.Communication
{
    [DefaultClassOptions]
    [NavigationItem("Kommunikation")]
    [ImageName("Glyph_Mail")]
    [Persistent("Communication_EmailQueueItem")]
    [XafDisplayName("E-Mail Warteschlange")]
    public class EmailQueueItem : ixveniaBaseObject
    {
        public EmailQueueItem(Session session) : base(session) { }

        public override void AfterConstruction()
        {
            base.AfterConstruction();
            // AfterConstruction runs only for new objects, so loaded items keep their stored
            // state. Pending and 0 are also the type defaults, but setting them explicitly makes
            // the starting state plain.
            Status = EmailQueueStatus.Pending;
            IsHtml = true;
            RetryCount = 0;
        }

        private string _subject;
        [Size(255)]
        [XafDisplayName("Betreff")]
        public string Subject
        {
            get => _subject;
            set => SetPropertyValue(nameof(Subject), ref _subject, value);
        }

        private string _body;
        /// <summary>
        /// Unlimited size maps to a large text column, since HTML bodies can exceed fixed string
        /// lengths.
        /// </summary>
        [Size(SizeAttribute.Unlimited)]
        [XafDisplayName("Inhalt")]
        public string Body
        {
            get => _body;
            set => SetPropertyValue(nameof(Body), ref _body, value);
        }

        private bool _isHtml;
        [XafDisplayName("HTML-Format")]
        public bool IsHtml
        {
            get => _isHtml;
            set => SetPropertyValue(nameof(IsHtml), ref _isHtml, value);
        }

        /// <summary>
        /// All addresses sit in one string; this class neither splits nor validates them.
        /// </summary>
        private string _toRecipients;
        [Size(SizeAttribute.Unlimited)]
        [XafDisplayName("An-Empfänger")]
        [ToolTip("Comma-separated email addresses.")]
        public string ToRecipients
        {
            get => _toRecipients;
            set => SetPropertyValue(nameof(ToRecipients), ref _toRecipients, value);
        }

        private string _ccRecipients;
        [XafDisplayName("Cc-Empfänger")]
        [Size(SizeAttribute.Unlimited)]
        [ToolTip("Comma-separated email addresses.")]
        public string CcRecipients
        {
            get => _ccRecipients;
            set => SetPropertyValue(nameof(CcRecipients), ref _ccRecipients, value);
        }

        private string _bccRecipients;
        [XafDisplayName("Bcc-Empfänger")]
        [Size(SizeAttribute.Unlimited)]
        [ToolTip("Comma-separated email addresses.")]
        public string BccRecipients
        {
            get => _bccRecipients;
            set => SetPropertyValue(nameof(BccRecipients), ref _bccRecipients, value);
        }


        private EmailQueueStatus _status;

        [XafDisplayName("Status")]
        public EmailQueueStatus Status
        {
            get => _status;
            set => SetPropertyValue(nameof(Status), ref _status, value);
        }

        private int _retryCount;
        [XafDisplayName("Anzahl Versuche")]
        public int RetryCount
        {
            get => _retryCount;
            set => SetPropertyValue(nameof(RetryCount), ref _retryCount, value);
        }

        private string _errorMessage;
        [Size(SizeAttribute.Unlimited)]
        [XafDisplayName("Fehlermeldung")]
        public string ErrorMessage
        {
            get => _errorMessage;
            set => SetPropertyValue(nameof(ErrorMessage), ref _errorMessage, value);
        }

        /// <summary>
        /// Null as long as the email has not been sent.
        /// </summary>
        private DateTime? _dateSent;
        [XafDisplayName("Gesendet am")]
        public DateTime? DateSent
        {
            get => _dateSent;
            set => SetPropertyValue(nameof(DateSent), ref _dateSent, value);
        }

        /// <summary>
        /// Aggregated makes attachments part of the item: they are saved with it and deleted when
        /// it is deleted.
        /// </summary>
        [Association("Email-Attachments")]
        [Aggregated]
        [XafDisplayName("Anhänge")]
        public XPCollection<EmailQueueAttachment> Attachments
        {
            get => GetCollection<EmailQueueAttachment>(nameof(Attachments));
        }
    }
}
