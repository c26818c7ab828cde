/*
 * Chooses the layout for pharmacy info rows: TimeTemplate for items marked IsTime, InfoTemplate
 * otherwise.
 */
using Xamarin.Forms;

namespace NorveNex.UI.Messaging.PharmaInfo
{
    public class InfoItemTemplateSelector : DataTemplateSelector
    {
        public DataTemplate InfoTemplate { get; set; }
        public DataTemplate TimeTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // Expects every item to be an InfoItem; anything else fails on this line.
            if (!(item as InfoItem).IsTime)
            {
                return InfoTemplate;
            }

            return TimeTemplate;
        }
    }
}
