/*
 * Sets the Aspose license from the file Aspose.Total.lic and replaces the stored License on every
 * call. MailboxExchangeService and OutlookEmailService call it before using Aspose.
 */
using Aspose.Email.Clients.Exchange.WebService;
using Aspose.Email.Clients.Exchange;
using Aspose.Email;
using Aspose.Email.Calendar;
using System.Net.Mail;

namespace Ixtevo.Objectif.Components.DocumentComposerComponent.VelroRia
{
    internal static class LicenseLoader
    {
        internal static void EnsureLicenseIsLoaded()
        {
            License = new License();
            License.SetLicense(@"Aspose.Total.lic");
        }

        static License License { get; set; }
    }
}
