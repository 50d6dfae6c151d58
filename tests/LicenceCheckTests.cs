/*
 * Checks that both services fail at the licence check, with a message naming Aspose.Total.lic: the
 * mailbox service's constructor throws the refusal directly, while OutlookEmailService fails as
 * its type is initialized, so the refusal comes wrapped in a TypeInitializationException and no
 * calendar file is left behind.
 */
using System;
using System.IO;
using Xunit;

namespace Ixtevo.Objectif.Components.DocumentComposerComponent.VelroRia.Tests
{
    /// <summary>
    /// The stand-in for Aspose.Email refuses every licence, so each job ends at the licence check.
    /// </summary>
    public class LicenceCheckTests
    {
        [Fact]
        public void MailboxExchangeService_StopsAtTheLicenceCheck()
        {
            var exception = Assert.Throws<InvalidOperationException>(
                () => new MailboxExchangeService("localhost/EWS/Exchange.asmx", "user", "password", true, 0));

            Assert.Contains("Aspose.Total.lic", exception.Message);
        }

        [Fact]
        public void OutlookEmailService_StopsAtTheLicenceCheckAndWritesNoFile()
        {
            // A fresh GUID name means no file from an earlier run sits at this path, so the final
            // assertion reflects only this call.
            var savePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".ics");

            var exception = Assert.Throws<TypeInitializationException>(
                () => OutlookEmailService.TrySaveAsISC(savePath, "Summary", "Description", DateTime.Now, DateTime.Now.AddHours(1), "organizer@localhost", new[] { "attendee@localhost" }, null));

            Assert.IsType<InvalidOperationException>(exception.InnerException);
            Assert.Contains("Aspose.Total.lic", exception.InnerException.Message);
            Assert.False(File.Exists(savePath));
        }
    }
}
