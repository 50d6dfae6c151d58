using System;
using Ixtevo.Objectif.Components.DocumentComposerComponent.VelroRia;

// Usage: dotnet run --project example -- <EWS address> <user> <password>
try
{
    var mailbox = new MailboxExchangeService(args[0], args[1], args[2], true, 0);
    Console.WriteLine(mailbox.GetMessageCountFromInbox());
}
catch (Exception exception)
{
    Console.WriteLine(exception.Message);
}
