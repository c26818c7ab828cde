/*
 * Chat control that, after scrolling, walks all chat items and pushes each available attachment
 * image into its model's placeholder so image bubbles show their content.
 */
using Telerik.XamarinForms.ConversationalUI;
using Xamarin.Forms;

namespace NorveNex.UI.Messaging
{
    public class NorveNexRadChat : RadChat
    {
        /// <summary>
        /// Hides rather than overrides the base method, so images load only when the call is made
        /// through an NorveNexRadChat reference.
        /// </summary>
        public new void ScrollTo(int index)
        {
            base.ScrollTo(index);
            LoadImageMessages();
        }

        void LoadImageMessages()
        {
            if (Items != null)
            {
                //assign image sources
                foreach (ChatItem item in Items)
                {
                    if (item.Data is MessageItemModel itemModel)
                    {
                        if (itemModel.Attachment != null)
                        {
                            // Reading this can start a download; null means the image is not ready
                            // yet and the placeholder stays.
                            var attachmentImageSource = itemModel.AttachmentImageSource;
                            if (attachmentImageSource != null)
                            {
                                itemModel.AttachmentPlaceholder = attachmentImageSource;
                            }
                        }
                    }
                }
            }
        }
    }
}
