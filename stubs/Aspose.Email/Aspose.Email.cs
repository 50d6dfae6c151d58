// Stand-in for Aspose.Email, a paid library whose package needs a paid licence key and is not used
// here. It holds only the types and members that src/ calls. License.SetLicense always refuses, so
// every call of the library ends at that licence check; the members that would reach an Exchange
// server or write an Outlook or iCalendar file are not rebuilt and throw NotSupportedException.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using Aspose.Email.Mime;

namespace Aspose.Email
{
    public class License
    {
        /// <summary>
        /// Always refuses: no licence key is made for the stand-in.
        /// </summary>
        public void SetLicense(string licenseName)
        {
            throw new InvalidOperationException($"The licence '{licenseName}' is refused: the Aspose.Email stand-in accepts no licence.");
        }
    }

    public enum MailPriority
    {
        Low,
        Normal,
        High
    }

    public class MailAddress
    {
        public MailAddress(string address) : this(address, null)
        {
        }

        public MailAddress(string address, string displayName)
        {
            Address = address;
            DisplayName = displayName;
        }

        public string Address { get; }
        public string DisplayName { get; }

        public static implicit operator MailAddress(string address) => new MailAddress(address);
    }

    public class MailAddressCollection : List<MailAddress>
    {
        public void Add(string address) => Add(new MailAddress(address));
    }

    public class Attachment
    {
        public Attachment(Stream contentStream, string name)
        {
            ContentStream = contentStream;
            Name = name;
        }

        public Stream ContentStream { get; }
        public string Name { get; }
        public ContentType ContentType { get; } = new ContentType();
        public ContentDisposition ContentDisposition { get; } = new ContentDisposition();
        public string ContentId { get; set; }
    }

    public class LinkedResource
    {
        /// <summary>
        /// The constructor here ignores both the stream and the content type, whereas the Aspose
        /// class keeps them as the resource's content.
        /// </summary>
        public LinkedResource(Stream contentStream, ContentType contentType)
        {
        }

        public string ContentId { get; set; }
        public TransferEncoding TransferEncoding { get; set; }
        public Uri ContentLink { get; set; }
    }

    public class AlternateView : IDisposable
    {
        /// <summary>
        /// Returns an empty view that ignores the content, encoding and media type, unlike Aspose,
        /// which builds the view from the given string.
        /// </summary>
        public static AlternateView CreateAlternateViewFromString(string content, Encoding contentEncoding, string mediaType)
        {
            return new AlternateView();
        }

        public List<LinkedResource> LinkedResources { get; } = new List<LinkedResource>();

        public void Dispose()
        {
        }
    }

    public class MailMessage : IDisposable
    {
        public string Subject { get; set; }
        public string Body { get; set; }
        public string HtmlBody { get; set; }
        public bool IsBodyHtml { get; set; }
        public string MessageId { get; set; }
        public DateTime Date { get; set; }
        public MailAddress From { get; set; }
        public MailAddressCollection To { get; } = new MailAddressCollection();
        public MailAddressCollection CC { get; } = new MailAddressCollection();
        public MailAddressCollection Bcc { get; } = new MailAddressCollection();
        public MailPriority Priority { get; set; }
        public Encoding SubjectEncoding { get; set; }
        public List<Attachment> Attachments { get; } = new List<Attachment>();
        public List<AlternateView> AlternateViews { get; } = new List<AlternateView>();

        public void AddAttachment(Attachment attachment) => Attachments.Add(attachment);

        public void AddAlternateView(AlternateView alternateView) => AlternateViews.Add(alternateView);

        public void Dispose()
        {
        }
    }
}

namespace Aspose.Email.Mime
{
    public class ContentType
    {
        public string Name { get; set; }
        public string MediaType { get; set; }
    }

    public class ContentDisposition
    {
        public long Size { get; set; }
        public bool Inline { get; set; }
        public DateTime CreationDate { get; set; }
        public DateTime ModificationDate { get; set; }
    }

    public enum TransferEncoding
    {
        Base64
    }
}

namespace Aspose.Email.Mapi
{
    public class MapiConversionOptions
    {
        public static MapiConversionOptions UnicodeFormat { get; } = new MapiConversionOptions();
    }

    public class MapiMessage
    {
        /// <summary>
        /// Ignores the message and the options and returns an empty MapiMessage, whereas Aspose
        /// converts the message's fields.
        /// </summary>
        public static MapiMessage FromMailMessage(MailMessage message, MapiConversionOptions options) => new MapiMessage();

        public void Save(string fileName)
        {
            throw new NotSupportedException("The Aspose.Email stand-in does not rebuild the Outlook file writer.");
        }
    }
}

namespace Aspose.Email.Calendar
{
    public enum AppointmentSaveFormat
    {
        Ics
    }

    public class Appointment
    {
        /// <summary>
        /// Every argument is dropped here, whereas the Aspose appointment keeps the location,
        /// summary, description, dates, organizer and attendees.
        /// </summary>
        public Appointment(string location, string summary, string description, DateTime startDate, DateTime endDate, MailAddress organizer, MailAddressCollection attendees)
        {
        }

        public List<Attachment> Attachments { get; } = new List<Attachment>();

        public void Save(string path, AppointmentSaveFormat format)
        {
            throw new NotSupportedException("The Aspose.Email stand-in does not rebuild the iCalendar writer.");
        }
    }
}

namespace Aspose.Email.Clients.Exchange
{
    public class ExchangeFolderInfo
    {
        public string Uri { get; set; }
        public string DisplayName { get; set; }
        public int TotalCount { get; set; }
        public int ChildFolderCount { get; set; }
    }

    public class ExchangeMessageInfo
    {
        public string MessageId { get; set; }
        public string UniqueUri { get; set; }
        public DateTime Date { get; set; }
    }

    public enum DeletionOptions
    {
        MoveToDeletedItems
    }
}

namespace Aspose.Email.Clients.Exchange.WebService
{
    public interface IEWSClient : IDisposable
    {
        ExchangeFolderInfo GetFolderInfo(string folderUri);
        List<ExchangeFolderInfo> ListSubFolders(ExchangeFolderInfo parentFolder);
        List<ExchangeMessageInfo> ListMessages(string folderUri);
        MailMessage FetchMessage(string messageUri);
        void DeleteItem(string itemUri, DeletionOptions deletionOptions);
        void Send(MailMessage message);
    }

    public static class EWSClient
    {
        public static IEWSClient GetEWSClient(string mailboxUri, ICredentials credentials)
        {
            throw new NotSupportedException("The Aspose.Email stand-in does not rebuild the EWS client.");
        }
    }
}
