using System;
using System.Collections.Generic;

namespace ixvenia.Module.Services.Models
{
    /// <summary>
    /// Zahtjev za slanje e-poruke.
    /// </summary>
    public class EmailMessageRequest
    {
        /// <summary>
        /// Lista glavnih primatelja.
        /// </summary>
        public List<String> ToRecipients { get; set; } = new List<String>();

        /// <summary>
        /// Lista primatelja kopije.
        /// </summary>
        public List<String> CcRecipients { get; set; } = new List<String>();

        /// <summary>
        /// Lista skrivenih primatelja.
        /// </summary>
        public List<String> BccRecipients { get; set; } = new List<String>();

        /// <summary>
        /// Predmet poruke.
        /// </summary>
        public String Subject { get; set; }

        /// <summary>
        /// Sadržaj poruke, kao tekst ili HTML.
        /// </summary>
        public String Body { get; set; }

        /// <summary>
        /// Označava je li sadržaj poruke HTML.
        /// </summary>
        public Boolean IsHtml { get; set; } = true;

        /// <summary>
        /// Lista priloga.
        /// </summary>
        public List<EmailAttachment> Attachments { get; set; } = new List<EmailAttachment>();
    }
}
