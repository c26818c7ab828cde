/*
 * Records one completed attachment action: when it happened, which attachment, its action type and
 * a display text.
 */
using System;

namespace NorveNex.UI.Messaging
{
    public class UpdateAttachmentTrackingItem
    {
        public DateTime ActionCompletedOn { get; set; }
        public Guid AttachmentID { get; set; }
        public AttachmentActionType ActionType { get; set; }
        public string ActivityTypeText { get; set; }
    }
}
