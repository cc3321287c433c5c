namespace ixvenia.Module.Services.Models
{
    /// <summary>
    /// Prilog e-poruke.
    /// </summary>
    public class EmailAttachment
    {
        /// <summary>
        /// Naziv datoteke.
        /// </summary>
        public String FileName { get; set; }

        /// <summary>
        /// MIME tip datoteke.
        /// Zadana vrijednost: application/octet-stream
        /// </summary>
        public String ContentType { get; set; } = "application/octet-stream";

        /// <summary>
        /// Sadržaj datoteke.
        /// </summary>
        public byte[] FileBytes { get; set; }
    }
}
