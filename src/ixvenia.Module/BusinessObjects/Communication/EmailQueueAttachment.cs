/*
 * Holds one file attached to a queued email: raw bytes, file name and content type. It belongs to
 * an EmailQueueItem through the "Email-Attachments" association. The item's side of that
 * association is aggregated, so attachments are saved and deleted together with their message.
 */
using DevExpress.ExpressApp.DC;
using DevExpress.Xpo;
using ixvenia.Module.Code.Common;

namespace ixvenia.Module.BusinessObjects.Communication
{
    [Persistent("Communication_EmailQueueAttachment")]
    [XafDisplayName("E-Mail-Anhang")]
    public class EmailQueueAttachment : ixveniaBaseObject
    {
        public EmailQueueAttachment(Session session) : base(session) { }

        /// <summary>
        /// The single end of the association; assigning a message adds this attachment to that
        /// message's Attachments collection.
        /// </summary>
        private EmailQueueItem _emailMessage;
        [Association("Email-Attachments")]
        public EmailQueueItem EmailMessage
        {
            get => _emailMessage;
            set => SetPropertyValue(nameof(EmailMessage), ref _emailMessage, value);
        }

        private string _fileName;
        [Size(260)]
        [XafDisplayName("Dateiname")]
        public string FileName
        {
            get => _fileName;
            set => SetPropertyValue(nameof(FileName), ref _fileName, value);
        }

        private string _contentType;
        [Size(255)]
        [XafDisplayName("Content-Type")]
        public string ContentType
        {
            get => _contentType;
            set => SetPropertyValue(nameof(ContentType), ref _contentType, value);
        }

        /// <summary>
        /// Delayed loading reads the byte content only when FileData is first accessed, so loading
        /// an email's attachment list does not pull every file into memory.
        /// </summary>
        [Delayed(true)]
        [XafDisplayName("Dateidaten")]
        public byte[] FileData
        {
            get => GetDelayedPropertyValue<byte[]>(nameof(FileData));
            set => SetDelayedPropertyValue(nameof(FileData), value);
        }
    }
}
