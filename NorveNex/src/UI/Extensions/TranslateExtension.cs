/*
 * Markup extension that turns its Text key into a localized string from the NorveNex.AppResources
 * resources in this assembly, and falls back to the key itself when there is no entry.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Resources;
using NorveNex;
using Telerik.XamarinForms.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NorveNex.UI.Extensions
{
    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension
    {
        readonly CultureInfo ci;
        const string ResourceId = "NorveNex.AppResources";

        public string Text { get; set; }

        /// <summary>
        /// Created once on the first lookup and shared by every instance.
        /// </summary>
        static readonly Lazy<ResourceManager> ResMgr = new System.Lazy<ResourceManager>(() =>
        {
            return new ResourceManager(ResourceId, typeof(TranslateExtension).GetTypeInfo().Assembly);
        });

        public TranslateExtension()
        {
            // On other platforms ci stays null, and ResourceManager then uses the current UI
            // culture.
            if (Device.RuntimePlatform == Device.iOS || Device.RuntimePlatform == Device.Android)
            {
                ci = DependencyService.Get<ILocalize>().GetCurrentCultureInfo();
            }
        }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            // A null key gives an empty string instead of a lookup.
            if (Text == null)
                return string.Empty;

            var translation = ResMgr.Value.GetString(Text, ci);
            if (translation == null)
                translation = Text;

            return translation;
        }
    }

    /// <summary>The phone's language and region, for the translated texts (each head implements it).</summary>
    public interface ILocalize
    {
        CultureInfo GetCurrentCultureInfo();
    }
}
