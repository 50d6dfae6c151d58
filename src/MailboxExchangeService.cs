/*
 * Wraps an Aspose EWS client to count, read and delete the messages in an Exchange mailbox. The
 * constructor builds the service URI and creates the client, which the other members use for all
 * server calls. Folder trees are walked recursively with GetFolderInfo and ListSubFolders. Reading
 * lists message summaries per folder and drops those whose stripped message id is in filterUids.
 * The Since variants also drop those that are not later than the start of the given day. Each
 * message left is then fetched and mapped to MailInfo. All public read methods except
 * GetMailsFromFolderSince run this eagerly with ToList.
 */
using System.Collections.Generic;
using Aspose.Email.Clients.Exchange.WebService;
using System.Linq;
using Aspose.Email.Clients.Exchange;
using System.Net;
using System;

namespace Ixtevo.Objectif.Components.DocumentComposerComponent.VelroRia
{
    public class MailboxExchangeService
    {
        /// <summary>
        /// Loads the license first, then creates the client once from the built URI. A null URI
        /// throws an exception carrying Mailbox_ConnectFailed; a malformed address throws earlier,
        /// inside UriBuilder.
        /// </summary>
        public MailboxExchangeService(string address, string username, string password, bool useSsl, int port)
        {
            LicenseLoader.EnsureLicenseIsLoaded();

            var EWSUri = CreateUri(address, useSsl, port);
            if (EWSUri == null)
            {
                throw new Exception("_MESSAGE_|Mailbox_ConnectFailed");
            }

            _service = EWSClient.GetEWSClient(EWSUri.AbsoluteUri, new NetworkCredential(username, password));
        }

        /// <summary>
        /// Keeps the host and path of address and sets the scheme from useSsl. A port inside
        /// address is always replaced. The port is set explicitly because an address without a
        /// scheme is parsed as http on port 80, and that port would survive the scheme change. Port
        /// 0 maps to -1, which UriBuilder leaves out, so the new scheme's default port applies.
        /// With useSsl true and port 0, a bare host and path become an https URI with no port; port
        /// 8443 adds :8443.
        /// </summary>
        private static Uri CreateUri(string address, bool useSsl, int port=0) {
            var builder = new UriBuilder(address)
            {
                Scheme = useSsl ? Uri.UriSchemeHttps : Uri.UriSchemeHttp
            };

            if (port == 0) {
                builder.Port = -1;
            } else {
                builder.Port = port;
            }

            return builder.Uri;
        }

        /// <summary>
        /// Counts only the items stored directly in Inbox; its subfolders are not added.
        /// </summary>
        public int GetMessageCountFromInbox()
        {
            return GetMessageCountFromFolder(KnownFolderTypes.Inbox, false);
        }

        /// <summary>
        /// Starts from the folder's TotalCount, or returns 0 when GetFolderInfo gives null. With
        /// includeSubfolders, it adds the own TotalCount of every descendant in the flattened list.
        /// Each descendant is counted with includeSubfolders false because the list already covers
        /// nested levels, and recursing again would count them twice. Example: Root 0, child A 3
        /// and grandchild B 2 give 0 + 3 + 2 = 5.
        /// </summary>
        private int GetMessageCountFromFolder(KnownFolderTypes folderType, bool includeSubfolders)
        {
            var count = 0;
            // The enum name, such as Inbox or Root, is passed as the folder identifier.
            var folderInfo = _service.GetFolderInfo(folderType.ToString());

            if (folderInfo == null)
            {
                return count;
            }
            count += folderInfo.TotalCount;

            if (!includeSubfolders)
            {
                return count;
            }

            GetAllSubfoldersFromFolder(folderType, true).ToList().ForEach(f =>
            {
                count += GetMessageCountFromFolder(f.Uri, false);
            });

            return count;
        }

        /// <summary>
        /// Returns every descendant of the folder but not the folder itself: first all direct
        /// children, then each child's descendants in child order. Root with children A and B,
        /// where A holds A1, gives A, B, A1. With includeSubfolders false or no child folders, the
        /// list is empty.
        /// </summary>
        private IEnumerable<ExchangeFolderInfo> GetAllSubfoldersFromFolder(KnownFolderTypes folderType, bool includeSubfolders)
        {
            var folderInfo = _service.GetFolderInfo(folderType.ToString());
            var subfolderList = new List<ExchangeFolderInfo>();

            // A ChildFolderCount of zero skips the ListSubFolders server call.
            if (folderInfo.ChildFolderCount != 0 && includeSubfolders)
            {
                var subfolders = _service.ListSubFolders(folderInfo);
                subfolderList.AddRange(subfolders);

                foreach (var subfolder in subfolders)
                {
                    if (subfolder.ChildFolderCount != 0)
                    {
                        // Below the start folder, the walk continues through the URI overload
                        // because children are known by Uri, not by a known folder type.
                        subfolderList.AddRange(GetAllSubfoldersFromFolder(subfolder.Uri, true));
                    }
                }
            }
            return subfolderList;
        }

        /// <summary>
        /// Same walk as the known-type overload, but starting from a folder URI; it also handles
        /// every level below the start folder.
        /// </summary>
        private IEnumerable<ExchangeFolderInfo> GetAllSubfoldersFromFolder(string uri, bool includeSubfolders)
        {
            var folderInfo = _service.GetFolderInfo(uri);
            var subfolderList = new List<ExchangeFolderInfo>();

            if (folderInfo.ChildFolderCount != 0 && includeSubfolders)
            {
                var subfolders = _service.ListSubFolders(folderInfo);
                subfolderList.AddRange(subfolders);

                foreach (var subfolder in subfolders)
                {
                    if (subfolder.ChildFolderCount != 0)
                    {
                        subfolderList.AddRange(GetAllSubfoldersFromFolder(subfolder.Uri, true));
                    }
                }
            }
            return subfolderList;
        }

        /// <summary>
        /// Resolves a slash-separated display-name path and counts only that folder's own messages.
        /// A path that matches no folder throws the Mailbox_FolderNotFound exception.
        /// </summary>
        public int GetMessageCountFromFolder(string folderName)
        {
            var folderInfo = SearchNamedFolder(folderName);

            return GetMessageCountFromFolder(folderInfo.Uri, false);
        }

        /// <summary>
        /// The path is split on '/' and its names are matched by nesting; see SearchFolderByPath.
        /// </summary>
        private ExchangeFolderInfo SearchNamedFolder(string folderPath)
        {
            // Null or empty input is rejected before any server call.
            if (string.IsNullOrEmpty(folderPath))
            {
                throw new ArgumentNullException(folderPath);
            }

            // RemoveEmptyEntries drops blank segments. "/Projects//2020/" gives Projects and 2020,
            // while "///" gives no segments and ends as FolderNotFound.
            var path = folderPath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            // The root info is only checked for null; the search below starts from GetAllFolders
            // instead.
            var RootFolderInfo = _service.GetFolderInfo(KnownFolderTypes.Root.ToString());

            if (RootFolderInfo == null)
            {
                throw new Exception("_MESSAGE_|Mailbox_FolderNotFound");
            }

            var folderInfo = SearchFolderByPath(path);
            if (folderInfo == null)
            {
                throw new Exception("_MESSAGE_|Mailbox_FolderNotFound");
            }

            return folderInfo;
        }

        /// <summary>
        /// URI counterpart of the known-type count. It returns the folder's TotalCount, or 0 when
        /// the folder is not found, plus each descendant's own count when includeSubfolders is set.
        /// </summary>
        private int GetMessageCountFromFolder(string uri, bool includeSubfolders)
        {
            var count = 0;

            var folderInfo = _service.GetFolderInfo(uri);

            if (folderInfo == null)
            {
                return count;
            }

            count += folderInfo.TotalCount;

            if (!includeSubfolders)
            {
                return count;
            }

            GetAllSubfoldersFromFolder(uri, true).ToList().ForEach(f =>
            {
                count += GetMessageCountFromFolder(f.Uri, false);
            });

            return count;
        }

        /// <summary>
        /// Finds the first folder anywhere in the mailbox named like the first path segment, then
        /// each further segment among the child folders of the one before. For "Projects/2020" the
        /// folder "2020" below "Projects" is returned. Matching is ordinal and case-sensitive.
        /// </summary>
        ExchangeFolderInfo SearchFolderByPath(string[] path)
        {
            var allfolders = GetAllFolders();
            ExchangeFolderInfo parent = null;

            foreach (var name in path)
            {
                ExchangeFolderInfo match = null;
                // The first segment searches the flattened list in its depth-first order, so among
                // duplicate names the first one reached wins, at any depth. Each later segment
                // searches only the direct children of the previous match, fetched again from the
                // server.
                foreach (var folder in parent == null ? allfolders : _service.ListSubFolders(parent))
                {
                    if (folder.DisplayName.Equals(name))
                    {
                        match = folder;
                        break;
                    }
                }
                // One unmatched segment ends the search with null, which SearchNamedFolder reports
                // as FolderNotFound.
                if (match == null)
                {
                    return null;
                }
                parent = match;
            }
            // An empty path skips the loop and returns null.
            return parent;
        }

        /// <summary>
        /// Every folder below Root, excluding Root itself, in the walk order of
        /// GetAllSubfoldersFromFolder.
        /// </summary>
        private IEnumerable<ExchangeFolderInfo> GetAllFolders()
        {
            return GetAllSubfoldersFromFolder(KnownFolderTypes.Root, true);
        }

        /// <summary>
        /// Root's own TotalCount plus that of every descendant, across the whole mailbox.
        /// </summary>
        public int GetMessageCount()
        {
            return GetMessageCountFromFolder(KnownFolderTypes.Root, true);
        }

        /// <summary>
        /// Reads every folder below Root, so messages stored directly in Root are not returned.
        /// ToList runs all listing and fetching before the method returns.
        /// </summary>
        public IEnumerable<MailInfo> GetMailsSince(DateTime date, IEnumerable<string> filterUids)
        {
            // A 14:30 argument becomes 00:00 of that day. With the strict comparison used later, a
            // message at 09:00 that day passes, and one at exactly 00:00 does not.
            date = date.Date;
            return GetAllFolders().SelectMany(folder => GetMailsFromFolderSince(folder.Uri, date, filterUids)).ToList();
        }

        /// <summary>
        /// path is handed to ListMessages as a folder URI, not as a display-name path. The result
        /// is lazy: nothing is listed until it is enumerated, and each enumeration lists and
        /// fetches again.
        /// </summary>
        public IEnumerable<MailInfo> GetMailsFromFolderSince(string path, DateTime date, IEnumerable<string> filterUids)
        {
            date = date.Date;
            var messageInfoCollection = GetMailMessageInfosFromFolderSince(path, date, filterUids);
            return GetMailObjectsFromMailMessageInfos(messageInfoCollection);
        }

        /// <summary>
        /// Iterator over the folder's summaries that keeps those dated strictly after date whose
        /// stripped id is not in filterUids. A null filterUids throws as soon as a summary passes
        /// the date test.
        /// </summary>
        private IEnumerable<ExchangeMessageInfo> GetMailMessageInfosFromFolderSince(string uri, DateTime date, IEnumerable<string> filterUids)
        {
            date = date.Date;
            var messageInfoCollection = _service.ListMessages(uri);
            foreach (var message in messageInfoCollection)
            {
                if (message.Date > date && !filterUids.Contains(GetMessageIdAsUuid(message.MessageId)))
                {
                    yield return message;
                }
            }
        }

        /// <summary>
        /// Chains the two lazy stages, so a full message is fetched only when its MailInfo is
        /// requested.
        /// </summary>
        private IEnumerable<MailInfo> GetMailObjectsFromMailMessageInfos(IEnumerable<ExchangeMessageInfo> messageInfoCollection)
        {
            return GetMailObjectsFromMailItems(GetMailItemsFromMailMessageInfos(messageInfoCollection));
        }

        /// <summary>
        /// Removes every angle bracket and keeps the text before the first '@'; null becomes an
        /// empty string. Example: "&lt;abc123@host&gt;" gives "abc123", and an id without '@' comes
        /// back whole. Ids that differ only after '@' map to the same value, which is what all
        /// filtering and deletion compare.
        /// </summary>
        static string GetMessageIdAsUuid(string messageId)
        {
            messageId = (messageId ?? string.Empty).Replace("<", "").Replace(">", "");
            return messageId.Split('@').First();
        }

        /// <summary>
        /// Makes one FetchMessage server call per summary, issued as the sequence is enumerated.
        /// </summary>
        private IEnumerable<Aspose.Email.MailMessage> GetMailItemsFromMailMessageInfos(IEnumerable<ExchangeMessageInfo> messageInfoCollection)
        {
            foreach (var message in messageInfoCollection)
            {
                yield return _service.FetchMessage(message.UniqueUri);
            }
        }

        /// <summary>
        /// Null fetched messages produce no entry. To, Cc and Bcc become "DisplayName (address)"
        /// strings through lazy Select calls over the message's collections, evaluated whenever
        /// they are read.
        /// </summary>
        static IEnumerable<MailInfo> GetMailObjectsFromMailItems(IEnumerable<Aspose.Email.MailMessage> messages)
        {
            foreach (var message in messages)
            {
                if (message != null)
                {
                    string body = string.Empty;
                    // A failure while reading the body is swallowed and leaves the body empty, so
                    // one unreadable body does not stop the whole sequence.
                    try
                    {
                        if (message.IsBodyHtml)
                        {
                            body = message.HtmlBody ?? string.Empty;
                        }
                        else
                        {
                            body = message.Body ?? string.Empty;
                        }
                    }
                    catch { }

                    // From joins the sender's string form and its address in parentheses, with a
                    // space between. Topic keeps a null subject as null, while Subject turns it
                    // into an empty string. Priority starts as "Low" for the switch below.
                    var mailInfo = new MailInfo()
                    {
                        Uid = GetMessageIdAsUuid(message.MessageId),
                        From = message.From == null ? string.Empty : string.Join(" ", message.From, "(" + message.From.Address + ")"),
                        To = message.To == null ? new List<string>() : message.To.Select(m => $"{m.DisplayName} ({m.Address})"),
                        Date = message.Date,
                        Bcc = message.Bcc == null ? new List<string>() : message.Bcc.Select(bcc => $"{bcc.DisplayName} ({bcc.Address})"),
                        Cc = message.CC == null ? new List<string>() : message.CC.Select(cc => $"{cc.DisplayName} ({cc.Address})"),
                        Priority = "Low",
                        Topic = message.Subject,
                        Subject = message.Subject ?? string.Empty,
                        Body = body,
                        Attachments = new List<System.Net.Mail.Attachment>()
                    };

                    // Maps the three library priorities to their names; any other value keeps
                    // "Low".
                    switch (message.Priority)
                    {
                        case Aspose.Email.MailPriority.Low:
                            mailInfo.Priority = "Low";
                            break;
                        case Aspose.Email.MailPriority.Normal:
                            mailInfo.Priority = "Normal";
                            break;
                        case Aspose.Email.MailPriority.High:
                            mailInfo.Priority = "High";
                            break;
                        default:
                            break;
                    }

                    // Each non-null attachment is rebuilt as a System.Net.Mail attachment over the
                    // source ContentStream. Name, content type, size, inline flag, dates and
                    // content id are carried over, and "-1" replaces a missing id.
                    foreach (var a in message.Attachments)
                    {
                        try
                        {
                            if (a != null)
                            {
                                var attachment = new System.Net.Mail.Attachment(a.ContentStream, a.Name);
                                attachment.ContentDisposition.FileName = a.Name;
                                // The content type is parsed from the source's string form, and
                                // then its MediaType is set again from the source.
                                attachment.ContentType = new System.Net.Mime.ContentType(a.ContentType.ToString()) { MediaType = a.ContentType.MediaType };

                                attachment.ContentDisposition.Size = a.ContentDisposition.Size;

                                attachment.ContentDisposition.Inline = a.ContentDisposition.Inline;
                                attachment.ContentDisposition.CreationDate = a.ContentDisposition.CreationDate;
                                attachment.ContentDisposition.ModificationDate = a.ContentDisposition.ModificationDate;
                                attachment.ContentId = a.ContentId ?? "-1";

                                mailInfo.Attachments.Add(attachment);
                            }
                        }
                        catch
                        {
                            // Could not fetch the attachment
                            var attachment = new System.Net.Mail.Attachment(new System.IO.MemoryStream(new byte[0]), (string)null) { ContentId = "-1" };
                            // A failure while copying adds a placeholder with an empty stream, a
                            // null name and content id "-1", so each non-null source attachment
                            // yields exactly one entry.
                            mailInfo.Attachments.Add(attachment);
                        }
                    }
                    yield return mailInfo;
                }
            }
        }

        /// <summary>
        /// Reads Inbox only, without its subfolders, keeps messages after the start of date and
        /// materializes them with ToList.
        /// </summary>
        public IEnumerable<MailInfo> GetMailsFromInboxSince(DateTime date, IEnumerable<string> filterUids)
        {
            date = date.Date;
            return GetMailsFromFolderSince(KnownFolderTypes.Inbox, date, filterUids).ToList();
        }

        /// <summary>
        /// Known-type counterpart of the URI version: it lists by folder type and stays lazy.
        /// </summary>
        private IEnumerable<MailInfo> GetMailsFromFolderSince(KnownFolderTypes foldertype, DateTime date, IEnumerable<string> filterUids)
        {
            date = date.Date;
            var messageInfoCollection = GetMailMessageInfosFromFolderSince(foldertype, date, filterUids);
            return GetMailObjectsFromMailMessageInfos(messageInfoCollection);
        }

        /// <summary>
        /// Same filter as the URI overload, with the enum name as the folder identifier.
        /// </summary>
        private IEnumerable<ExchangeMessageInfo> GetMailMessageInfosFromFolderSince(KnownFolderTypes folderType, DateTime date, IEnumerable<string> filterUids)
        {
            date = date.Date;
            var messageInfoCollection = _service.ListMessages(folderType.ToString());
            foreach (var message in messageInfoCollection)
            {
                if (message.Date > date && !filterUids.Contains(GetMessageIdAsUuid(message.MessageId)))
                {
                    yield return message;
                }
            }
        }

        /// <summary>
        /// Returns all Inbox messages not in filterUids, with no date limit, materialized before
        /// returning.
        /// </summary>
        public IEnumerable<MailInfo> GetMailsFromInbox(IEnumerable<string> filterUids)
        {
            return GetMailsFromFolder(KnownFolderTypes.Inbox, filterUids).ToList();
        }

        private IEnumerable<MailInfo> GetMailsFromFolder(KnownFolderTypes folderType, IEnumerable<string> filterUids)
        {
            var messageInfoCollection = GetMailMessageInfosFromFolder(folderType, filterUids);
            return GetMailObjectsFromMailMessageInfos(messageInfoCollection);
        }

        /// <summary>
        /// Applies only the lazy id filter; unlike the Since variants, it keeps messages of every
        /// date.
        /// </summary>
        private IEnumerable<ExchangeMessageInfo> GetMailMessageInfosFromFolder(KnownFolderTypes folderType, IEnumerable<string> filterUids)
        {
            var messageInfoCollection = _service.ListMessages(folderType.ToString());

            foreach (var message in messageInfoCollection.Where(message => !filterUids.Contains(GetMessageIdAsUuid(message.MessageId))))
            {
                yield return message;
            }
        }

        /// <summary>
        /// folderUri goes straight to ListMessages as a folder URI. The id filter runs lazily, and
        /// ToList then fetches every message left before returning.
        /// </summary>
        public IEnumerable<MailInfo> GetMailsFromFolder(string folderUri, IEnumerable<string> filterUids)
        {
            var messageInfoCollection = _service.ListMessages(folderUri).Where(message => !filterUids.Contains(GetMessageIdAsUuid(message.MessageId)));
            return GetMailObjectsFromMailMessageInfos(messageInfoCollection).ToList();
        }

        /// <summary>
        /// Reads every folder below Root, and each folder is fully fetched by the call above before
        /// the next one is listed. Messages stored directly in Root are not returned.
        /// </summary>
        public IEnumerable<MailInfo> GetMails(IEnumerable<string> filterUids)
        {
            return GetAllFolders().SelectMany(folder => GetMailsFromFolder(folder.Uri, filterUids)).ToList();
        }

        /// <summary>
        /// Scans the folders below Root in walk order and moves the first message whose stripped id
        /// equals mail.Uid to Deleted Items, returning true; later messages with the same id stay.
        /// Returns false when nothing matches, including messages stored directly in Root.
        /// </summary>
        public bool DeleteMailFromServer(MailInfo mail)
        {
            foreach (var folder in GetAllSubfoldersFromFolder(KnownFolderTypes.Root, true))
            {
                foreach (var messageInfo in _service.ListMessages(folder.Uri))
                {
                    if (GetMessageIdAsUuid(messageInfo.MessageId) == mail.Uid)
                    {
                        _service.DeleteItem(messageInfo.UniqueUri, DeletionOptions.MoveToDeletedItems);
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// The EWS client created by the constructor; every server call in this class goes through
        /// it.
        /// </summary>
        readonly IEWSClient _service;
    }
}
