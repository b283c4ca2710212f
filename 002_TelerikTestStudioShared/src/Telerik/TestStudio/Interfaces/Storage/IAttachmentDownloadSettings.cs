/*
 * Three switches for how reading a document treats its attachments.
 */
namespace Telerik.TestStudio.Interfaces.Storage
{
    public interface IAttachmentDownloadSettings
    {
        bool ShouldGetAttachments { get; }

        bool ShouldDeserializeAttachments { get; }

        bool ShouldCloseAttachmentStreams { get; }
    }
}
