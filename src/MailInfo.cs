using System.Collections.Generic;
using System;
using System.Net.Mail;

namespace Ixtevo.Objectif.Components.DocumentComposerComponent.VelroRia
{
    /// <summary>
    /// Represents a server side mail object.
    /// </summary>
    public class MailInfo
    {
        /// <summary>
        /// The unique id across all folders on the server
        /// </summary>
        public string Uid { get; set; }

        /// <summary>
        /// The senders of the mail
        /// </summary>
        public string From { get; set; }

        /// <summary>
        /// The recipients of the mail
        /// </summary>
        public IEnumerable<string> To { get; set; }

        /// <summary>
        /// The day the mail was arrived on the mail server
        /// </summary>
        public DateTime Date { get; set; }

        /// <summary>
        /// The blind carbon copy recipients
        /// </summary>
        public IEnumerable<string> Bcc { get; set; }

        /// <summary>
        /// The carbon copy recipients
        /// </summary>
        public IEnumerable<string> Cc { get; set; }

        /// <summary>
        /// The mail topic
        /// </summary>
        public string Topic { get; set; }

        /// <summary>
        /// The priority of the mail.
        /// Low,Normal,High
        /// </summary>
        public string Priority { get; set; }

        /// <summary>
        /// The mail subject
        /// </summary>
        public string Subject { get; set; }

        /// <summary>
        /// The mail payload. Can be plain text or HTML.
        /// </summary>
        public string Body { get; set; }

        /// <summary>
        /// A list of attachments, but this might be empty.
        /// </summary>
        public virtual List<System.Net.Mail.Attachment> Attachments { get; set; }
    }
}
