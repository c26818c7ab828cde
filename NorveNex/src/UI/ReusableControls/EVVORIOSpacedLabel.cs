/*
 * Label subclass that adds a bindable float Kerning property, defaulting to 0, so it can be set or
 * bound from XAML like other label properties.
 */
using System.IO;
using Xamarin.Forms;

namespace NorveNex.UI.ReusableControls
{
    public class EVVORIOSpacedLabel : Label
    {
        public static readonly BindableProperty KerningProperty = BindableProperty.Create(nameof(Kerning), typeof(float), typeof(EVVORIOSpacedLabel), 0F);
        public float Kerning
        {
            get
            {
                return (float)GetValue(KerningProperty);
            }
            set
            {
                SetValue(KerningProperty, value);
            }
        }
    }
}
