/*
 * The app's fixed colours, read from code and from XAML through x:Static. The navigation and
 * status bar colours match the blue theme (ThemeBlue.xaml); text on blue is white.
 */
using Xamarin.Forms;

namespace NorveNex.UI.UIStandards
{
    /// <summary>
    /// Each colour is a get-only static property with an initializer, so its value is built once
    /// when the class is first used. Color is a struct, so readers get copies and cannot change the
    /// shared value.
    /// </summary>
    public static class ColorConstants
    {
        // Navigation and status bars
        public static Color NavigationBarPrimaryColor { get; } = Color.FromHex("#14BEC8");
        /// <summary>
        /// As with the blue pair, the status bar colour here is a slightly darker shade of the
        /// navigation bar colour.
        /// </summary>
        public static Color NavigationBarGrayColor { get; } = Color.FromHex("#F3F6F6");
        public static Color StatusBarPrimaryColor { get; } = Color.FromHex("#12B1BA");
        public static Color StatusBarGrayColor { get; } = Color.FromHex("#E8EDED"); // the light theme's status bar (ThemeLight.xaml)

        // Buttons
        public static Color ButtonPrimaryColor1 { get; } = Color.FromHex("#14BEC8");
        /// <summary>
        /// ButtonPrimaryColor1 and ButtonPrimaryColor2 hold the same values as
        /// NavigationBarPrimaryColor and StatusBarPrimaryColor. They are separate properties, so
        /// changing one leaves the other as it is.
        /// </summary>
        public static Color ButtonPrimaryColor2 { get; } = Color.FromHex("#12B1BA");
        public static Color ButtonPrimaryColor4 { get; } = Color.FromHex("#0F9AA2");
        public static Color ButtonPrimaryColor5 { get; } = Color.FromHex("#0B7F86");
        public static Color ButtonPrimaryColor7 { get; } = Color.FromHex("#1565C0");
        public static Color ButtonGrayColor1 { get; } = Color.FromHex("#9E9E9E");
        public static Color ButtonGrayColor2 { get; } = Color.FromHex("#E0E0E0");
        /// <summary>
        /// Arrow colours are white on every button background here, the red ones included.
        /// </summary>
        public static Color ButtonDefaultArrows { get; } = Color.FromHex("#FFFFFF");
        public static Color ButtonActionArrows { get; } = Color.FromHex("#FFFFFF");
        public static Color RedButtonBackground { get; } = Color.FromHex("#D32F2F");
        public static Color RedButtonArrows { get; } = Color.FromHex("#FFFFFF");
        /// <summary>
        /// The delete pair holds the same values as the plain red pair, as separate properties.
        /// </summary>
        public static Color DeleteRedButtonBackground { get; } = Color.FromHex("#D32F2F");
        public static Color DeleteRedButtonArrows { get; } = Color.FromHex("#FFFFFF");
        public static Color DarkRedButtonColor { get; } = Color.FromHex("#B71C1C");

        // Text
        public static Color TextPrimaryColor { get; } = Color.FromHex("#0B7F86");
        public static Color TextLightColor { get; } = Color.FromHex("#FFFFFF");
        public static Color TextBlackColor { get; } = Color.FromHex("#000000");
        /// <summary>
        /// The dark and gray text shades step from near black to light gray. TextGrayColor2 has the
        /// same value as ButtonGrayColor1, and TextGrayColor3 the same as TextfieldBorderColor.
        /// TextPrimaryColor matches ButtonPrimaryColor5.
        /// </summary>
        public static Color TextDarkColor1 { get; } = Color.FromHex("#212121");
        public static Color TextDarkColor2 { get; } = Color.FromHex("#424242");
        public static Color TextGrayColor1 { get; } = Color.FromHex("#757575");
        public static Color TextGrayColor2 { get; } = Color.FromHex("#9E9E9E");
        public static Color TextGrayColor3 { get; } = Color.FromHex("#BDBDBD");
        public static Color TextWarningColorDark { get; } = Color.FromHex("#8A6D00");
        public static Color LightBlueColor { get; } = Color.FromHex("#B3E5FC");

        // Text fields
        public static Color TextfieldBackgroundColor { get; } = Color.FromHex("#F5F5F5");
        public static Color TextfieldLightColor { get; } = Color.FromHex("#FFFFFF");
        public static Color TextfieldBorderColor { get; } = Color.FromHex("#BDBDBD");
        /// <summary>
        /// A focused field turns white with a border in the navigation bar blue, against the light
        /// gray background of an unfocused field.
        /// </summary>
        public static Color TextfieldFocuedBackgroundColor { get; } = Color.FromHex("#FFFFFF");
        public static Color TextfieldFocuedBorderColor { get; } = Color.FromHex("#14BEC8");
        public static Color TextfieldWarningBackgroundColor { get; } = Color.FromHex("#FFF3CD");

        // Lists and page backgrounds
        public static Color ListViewCellSeparatorColor1 { get; } = Color.FromHex("#E0E0E0");
        /// <summary>
        /// Separator colour 2 is the darker of the two and equals TextfieldBorderColor.
        /// </summary>
        public static Color ListViewCellSeparatorColor2 { get; } = Color.FromHex("#BDBDBD");
        public static Color HeaderRowBackgroundColor { get; } = Color.FromHex("#E0F7F9");
        public static Color ListPageBackgroundColor { get; } = Color.FromHex("#F2F2F7");
        public static Color OldWindowBackgroundColor { get; } = Color.FromHex("#FAFAFA");
        public static Color InactiveBackgroundColor { get; } = Color.FromHex("#EEEEEE");
    }
}
