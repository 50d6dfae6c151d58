/*
 * Pairs a name with a content stream; TrySaveAsISC adds each pair as an attachment to the saved
 * appointment.
 */
using System.IO;

namespace Ixtevo.Objectif.Components.DocumentComposerComponent.VelroRia
{
    public class MailAttachment
    {
        public MailAttachment(string name, Stream content)
        {
            Name = name;
            Content = content;
        }

        public string Name { get; }
        public Stream Content { get; }
    }
}
