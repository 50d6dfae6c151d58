/*
 * Builds mail and calendar items with Aspose.Email, then either saves them to files or sends them
 * through Exchange Web Services. The static constructor loads the license before any helper runs.
 * Both save methods turn any exception into false without logging. The send methods log through a
 * shared log4net logger: the configuration test rethrows errors, while the regular send returns
 * false. Each send creates and disposes its own EWS client from the given server address and
 * credentials.
 */
using System.Linq;
using System.Net;
using System;
using System.Collections.Generic;
using Aspose.Email;
using Aspose.Email.Clients.Exchange.WebService;
using System.Text;
using Aspose.Email.Calendar;
using System.IO;
using log4net;

namespace Ixtevo.Objectif.Components.DocumentComposerComponent.VelroRia
{
    public static class OutlookEmailService
    {
        static OutlookEmailService() => LicenseLoader.EnsureLicenseIsLoaded();

        /// <summary>
        /// Builds a message with a subject, a plain body and one attachment, converts it with
        /// MapiMessage in Unicode format and saves it to savePath. Any exception from conversion or
        /// writing returns false.
        /// </summary>
        public static bool TrySaveEmailAsOFT(
            string savePath,
            string subject,
            string mailBody,
            string attachmentName,
            Stream attachmentStream)
        {
            try
            {
                var message = new MailMessage { Subject = subject, Body = mailBody };

                message.AddAttachment(new Aspose.Email.Attachment(attachmentStream, attachmentName));
                Aspose.Email.Mapi.MapiMessage.FromMailMessage(message, Aspose.Email.Mapi.MapiConversionOptions.UnicodeFormat).Save(savePath);

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Saves an appointment with no location in iCalendar format. A null attendeesMails leaves
        /// attendees null, while an empty one gives an empty collection. A null attachments list
        /// adds nothing. An exception from any step, such as adding an attendee string or saving,
        /// returns false.
        /// </summary>
        public static bool TrySaveAsISC(
            string savePath,
            string summary,
            string description,
            DateTime startDate,
            DateTime endDate,
            string organizerMail,
            IEnumerable<string> attendeesMails,
            IList<MailAttachment> attachments)
        {
            try
            {
                // https://docs.aspose.com/email/net/creating-and-update-appointment/ Aspose.Email.Calendar.Appointment

                MailAddressCollection attendees = null;
                if (attendeesMails != null)
                {
                    attendees = new MailAddressCollection();
                    foreach (var attendeeMail in attendeesMails)
                        attendees.Add(attendeeMail);
                }

                var appointment = new Appointment(
                        location: null,
                        summary: summary,
                        description: description,
                        startDate: startDate,
                        endDate: endDate,
                        organizer: organizerMail,
                        attendees: attendees);


                // https://docs.aspose.com/email/net/saving-attachments/
                if (attachments != null)
                    foreach (var attachment in attachments)
                        appointment.Attachments.Add(new Aspose.Email.Attachment(attachment.Content, attachment.Name));

                appointment.Save(savePath, AppointmentSaveFormat.Ics);

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Sends one HTML test message through EWS and logs each stage. Exceptions are logged and
        /// rethrown, so a failed send is reported by throwing rather than by returning false.
        /// </summary>
        public static bool TrySendConfigurationEmailWithExchangeService(string serverAddress, string senderEmail, string senderName, string receiverEmail, bool authenticate, string userName, System.Security.SecureString password, string subject, string emailBody)
        {
            // Returns false only when authenticate is false, userName is null or empty and
            // password is non-empty; in that case a null password throws here. Otherwise,
            // credentials are built from userName and password whatever the value of authenticate.
            if (!authenticate && string.IsNullOrEmpty(userName) && password.Length != 0)
            {
                return false;
            }

            try
            {
                ICredentials credentials = new NetworkCredential(userName, password);
                using (var client = EWSClient.GetEWSClient(serverAddress, credentials))
                {
                    _logger.Info("TestMailConfiguration: Exchange client created");
                    _logger.Info("TestMailConfiguration: authentication details set");

                    using (var message = new Aspose.Email.MailMessage())
                    {
                        // Only the address part is kept, so senderName does not reach the message.
                        message.From = new Aspose.Email.MailAddress(senderEmail, senderName).Address;
                        message.Subject = subject;
                        message.SubjectEncoding = Encoding.UTF8;

                        message.IsBodyHtml = true;
                        // The body goes only into an HTML alternate view; Body itself stays unset.
                        var avHtml = AlternateView.CreateAlternateViewFromString(emailBody, null, "text/html");
                        message.AlternateViews.Add(avHtml);

                        // receiverEmail is parsed by System.Net.Mail.MailAddress, so a malformed
                        // address throws before sending and is rethrown by the catch below.
                        message.To.Add(new MailAddress(receiverEmail).Address);
                        _logger.Info("TestMailConfiguration: Test mail created");

                        client.Send(message);
                    }

                    _logger.Info("TestMailConfiguration: Test email sent");
                    client.Dispose();
                }

                return true;
            }
            catch (Exception exception)
            {
                _logger.Error("TestMailConfiguration: Error sending mail over SMTP", exception);
                throw;
            }
        }

        /// <summary>
        /// Sends one HTML mail with inline dashboard and footer images plus file attachments. An
        /// empty or null receiver list counts as success and returns true without contacting the
        /// server. Any exception is logged and returns false; this includes a null
        /// footerIconAsByteArray, dashBoardImages or attachments.
        /// </summary>
        public static bool TrySendEmailWithExchange(
            NetworkCredential credentials,
            string mailServer,
            string senderAdress,
            string emailSubject,
            List<string> receivers,
            string footerIconName,
            byte[] footerIconAsByteArray,
            string body,
            List<System.Net.Mail.Attachment> attachments,
            List<byte[]> dashBoardImages)
        {
            if (receivers == null || receivers.Count == 0)
            {
                _logger.Info("Email not send. Reciervers");
                return true;
            }

            try
            {
                using (var client = EWSClient.GetEWSClient(mailServer, credentials))
                {
                    using (var message = new Aspose.Email.MailMessage())
                    {
                        message.From = new Aspose.Email.MailAddress(senderAdress);

                        message.Subject = emailSubject;
                        message.SubjectEncoding = Encoding.UTF8;

                        message.IsBodyHtml = true;

                        using (var avHtml = AlternateView.CreateAlternateViewFromString(body, null, "text/html"))
                        {
                            // The footer is tagged image/jpeg whatever its bytes are. Its
                            // ContentId equals footerIconName, so the body HTML refers to it as
                            // cid followed by that name.
                            var contentType = new Aspose.Email.Mime.ContentType
                            {
                                Name = footerIconName,
                                MediaType = "image/jpeg"
                            };

                            var linkedFooterImage = new Aspose.Email.LinkedResource(
                                new System.IO.MemoryStream(footerIconAsByteArray, 0, footerIconAsByteArray.Length, false),
                                contentType)
                            {
                                ContentId = footerIconName,
                                TransferEncoding = Aspose.Email.Mime.TransferEncoding.Base64,
                                ContentLink = new Uri($@"cid:{footerIconName}")
                            };

                            // Dashboard image ids are numbered from 1 in list order. The third
                            // image becomes dashBoardImage3.png, so the HTML refers to it as
                            // cid:dashBoardImage3.png.
                            var i = 1;
                            foreach (var image in dashBoardImages)
                            {
                                var uniqueImageId = $"dashBoardImage{i}.png";
                                var dashBoardContentType = new Aspose.Email.Mime.ContentType
                                {
                                    Name = uniqueImageId,
                                    MediaType = "image/jpeg"
                                };

                                var linkedImage = new Aspose.Email.LinkedResource(
                                    new System.IO.MemoryStream(image, 0, image.Length, false),
                                    dashBoardContentType)
                                {
                                    ContentId = uniqueImageId,
                                    TransferEncoding = Aspose.Email.Mime.TransferEncoding.Base64,
                                    ContentLink = new Uri($@"cid:{uniqueImageId}")
                                };

                                avHtml.LinkedResources.Add(linkedImage);
                                i++;
                            }

                            // The footer is linked after all dashboard images, and the view is
                            // added to the message only once all its resources are in place.
                            avHtml.LinkedResources.Add(linkedFooterImage);
                            message.AddAlternateView(avHtml);

                            // Null or empty addresses are skipped.
                            foreach (var addr in receivers.Where(addr => !string.IsNullOrEmpty(addr)))
                            {
                                message.To.Add(addr);
                            }

                            // Only each attachment's ContentStream and Name go into the new Aspose
                            // attachment; other properties, such as content type, are not carried
                            // over.
                            foreach (var attachment in attachments)
                            {
                                message.Attachments.Add(new Aspose.Email.Attachment(attachment.ContentStream, attachment.Name));
                            }
                            client.Send(message);
                            client.Dispose();
                            return true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                _logger.Error(e.Message, e);
                return false;
            }
        }


        /// <summary>
        /// Logger named after this class and shared by both send methods.
        /// </summary>
        static readonly ILog _logger = LogManager.GetLogger(typeof(OutlookEmailService));
    }
}
