namespace Ixtevo.Objectif.Components.DocumentComposerComponent.VelroRia
{
    /// <summary>
    /// The well-known mailbox folders; the name of a value is the folder id handed to the EWS client.
    /// </summary>
    internal enum KnownFolderTypes
    {
        Root,
        Inbox
    }
}
