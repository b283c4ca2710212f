/*
 * Holds three flags, set together by the constructor and changeable afterwards, that tell
 * attachment download code whether to fetch attachments, deserialize them and close their streams.
 */
using Telerik.TestStudio.Interfaces.Storage;

namespace Telerik.TestStudio.Shared.Storage.Cloud
{
    public class AttachmentDownloadSettings : IAttachmentDownloadSettings
    {
        public bool ShouldGetAttachments { get; set; }

        public bool ShouldDeserializeAttachments { get; set; }

        public bool ShouldCloseAttachmentStreams { get; set; }

        /// <summary>
        /// The arguments map in order, one to one, onto the three properties.
        /// </summary>
        public AttachmentDownloadSettings(bool getAttachments, bool deserializeAttachments, bool closeAttachmentStreams)
        {
            this.ShouldGetAttachments = getAttachments;
            this.ShouldDeserializeAttachments = deserializeAttachments;
            this.ShouldCloseAttachmentStreams = closeAttachmentStreams;
        }
    }
}
