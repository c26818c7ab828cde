using System;
using System.IO;
using System.Timers;
using NorveNex.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using NorveNex.UI.ReusableControls;
using Telerik.XamarinForms.Common;
using Telerik.XamarinForms.ConversationalUI;
using FFImageLoading.Forms;
using NorveNex.UI.UIStandards;
using Telerik.XamarinForms.Primitives;
using System.Linq;
using NorveNex.Controllers;

namespace NorveNex.UI
{ 
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MessagingScreen : EVVORIOThemedContentPage
    {
        DeliveryUpdateManager deliveryUpdateManager;

        public MessagingScreen()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception ex)
            {
                Serilog.Log.Error("Error during initializing Messaging Screen {error}, stacktrace: {stackTrace}", ex.Message, ex.StackTrace);
            }
        }
         

        #region [Telerik CV Messaging]
   
        //Read Message data template
        object LoadDataTemplate() {
            var messagingscreen_loaddatatemplate_panguesturecognizer2 = new PanGestureRecognizer();
            messagingscreen_loaddatatemplate_panguesturecognizer2.PanUpdated += (sender, e) =>
            {
                OnPanUpdated(sender, e);
            };

            var root = new Grid { StyleId = "MessageParentLayout" };
            Xamarin.Forms.Internals.INameScope nameScope = new Xamarin.Forms.Internals.NameScope();
            Xamarin.Forms.Internals.NameScope.SetNameScope(root, nameScope);
            nameScope.RegisterName("MessageParentLayout", root);

            IServiceProvider StyleServiceProvider(params object[] targetAndParents)
            {
                var serviceProvider = new Xamarin.Forms.Xaml.Internals.XamlServiceProvider();
                serviceProvider.Add(typeof(IProvideValueTarget), new Xamarin.Forms.Xaml.Internals.SimpleValueTargetProvider(targetAndParents.Concat(new object[] { this }).ToArray(), VisualElement.StyleProperty, nameScope));
                return serviceProvider;
            }

            root.GestureRecognizers.Add(messagingscreen_loaddatatemplate_panguesturecognizer2);
            var messagingscreen_loaddatatemplate_grid2 = new Grid { StyleId = "MessageLayoutContainer" };
            nameScope.RegisterName("MessageLayoutContainer", messagingscreen_loaddatatemplate_grid2);
            messagingscreen_loaddatatemplate_grid2.Margin = new Thickness(0, 10, 25, 0);
            messagingscreen_loaddatatemplate_grid2.ColumnSpacing = 0;
            messagingscreen_loaddatatemplate_grid2.RowSpacing = 0;
            var messagingscreen_loaddatatemplate_rowdefinition2 = new RowDefinition();
            messagingscreen_loaddatatemplate_rowdefinition2.Height = new GridLengthTypeConverter().ConvertFromInvariantString("Auto");
            messagingscreen_loaddatatemplate_grid2.RowDefinitions.Add(messagingscreen_loaddatatemplate_rowdefinition2);
            var messagingscreen_loaddatatemplate_rowdefinition3 = new RowDefinition();
            messagingscreen_loaddatatemplate_rowdefinition3.Height = new GridLengthTypeConverter().ConvertFromInvariantString("Auto");
            messagingscreen_loaddatatemplate_grid2.RowDefinitions.Add(messagingscreen_loaddatatemplate_rowdefinition3);
            var messagingscreen_loaddatatemplate_columndefinition3 = new ColumnDefinition();
            messagingscreen_loaddatatemplate_columndefinition3.Width = new GridLengthTypeConverter().ConvertFromInvariantString("Auto");
            messagingscreen_loaddatatemplate_grid2.ColumnDefinitions.Add(messagingscreen_loaddatatemplate_columndefinition3);
            var messagingscreen_loaddatatemplate_stacklayout2 = new StackLayout { StyleId = "PharmacyImageProfile" };
            nameScope.RegisterName("PharmacyImageProfile", messagingscreen_loaddatatemplate_stacklayout2);
            messagingscreen_loaddatatemplate_stacklayout2.SetValue(Grid.RowSpanProperty, 2);
            messagingscreen_loaddatatemplate_stacklayout2.SetValue(Grid.ColumnProperty, 0);
            messagingscreen_loaddatatemplate_stacklayout2.Margin = new Thickness(5, 0, 5, 0);
            messagingscreen_loaddatatemplate_stacklayout2.VerticalOptions = LayoutOptions.Start;
            var messagingscreen_loaddatatemplate_binding3 = new Binding();
            messagingscreen_loaddatatemplate_binding3.Path = "Data.ShowEmployeeImage";
            var messagingscreen_loaddatatemplate_datatrigger4 = new DataTrigger(typeof(StackLayout));
            messagingscreen_loaddatatemplate_datatrigger4.Binding = messagingscreen_loaddatatemplate_binding3;
            messagingscreen_loaddatatemplate_datatrigger4.Value = "true";
            var messagingscreen_loaddatatemplate_setter4 = new Setter();
            messagingscreen_loaddatatemplate_setter4.Property = VisualElement.IsVisibleProperty;
            messagingscreen_loaddatatemplate_setter4.Value = "True";
            messagingscreen_loaddatatemplate_setter4.Value = new VisualElement.VisibilityConverter().ConvertFromInvariantString("True");
            messagingscreen_loaddatatemplate_datatrigger4.Setters.Add(messagingscreen_loaddatatemplate_setter4);
            messagingscreen_loaddatatemplate_stacklayout2.Triggers.Add(messagingscreen_loaddatatemplate_datatrigger4);
            var messagingscreen_loaddatatemplate_frame3 = new Frame();
            messagingscreen_loaddatatemplate_frame3.Padding = new Thickness(0, 0, 0, 0);
            messagingscreen_loaddatatemplate_frame3.CornerRadius = 25F;
            messagingscreen_loaddatatemplate_frame3.HasShadow = false;
            messagingscreen_loaddatatemplate_frame3.HeightRequest = 50;
            messagingscreen_loaddatatemplate_frame3.HorizontalOptions = LayoutOptions.End;
            messagingscreen_loaddatatemplate_frame3.IsClippedToBounds = true;
            messagingscreen_loaddatatemplate_frame3.WidthRequest = 50;
            var messagingscreen_loaddatatemplate_cachedimage4 = new CachedImage();
            messagingscreen_loaddatatemplate_cachedimage4.Aspect = Aspect.AspectFill;
            messagingscreen_loaddatatemplate_cachedimage4.DownsampleToViewSize = true;
            messagingscreen_loaddatatemplate_cachedimage4.HorizontalOptions = LayoutOptions.FillAndExpand;
            var messagingscreen_loaddatatemplate_staticresourceextension4 = new StaticResourceExtension();
            messagingscreen_loaddatatemplate_staticresourceextension4.Key = "IncomingMessageDisplayInitialsImageStyle";
            messagingscreen_loaddatatemplate_cachedimage4.Style = (Xamarin.Forms.Style)messagingscreen_loaddatatemplate_staticresourceextension4.ProvideValue(StyleServiceProvider(messagingscreen_loaddatatemplate_cachedimage4, messagingscreen_loaddatatemplate_frame3, messagingscreen_loaddatatemplate_stacklayout2, messagingscreen_loaddatatemplate_grid2, root));
            messagingscreen_loaddatatemplate_cachedimage4.VerticalOptions = LayoutOptions.FillAndExpand;
            messagingscreen_loaddatatemplate_frame3.Content = messagingscreen_loaddatatemplate_cachedimage4;
            messagingscreen_loaddatatemplate_stacklayout2.Children.Add(messagingscreen_loaddatatemplate_frame3);
            messagingscreen_loaddatatemplate_grid2.Children.Add(messagingscreen_loaddatatemplate_stacklayout2);
            var messagingscreen_loaddatatemplate_stacklayout3 = new StackLayout { StyleId = "PharmacyImageProfileInitials" };
            nameScope.RegisterName("PharmacyImageProfileInitials", messagingscreen_loaddatatemplate_stacklayout3);
            messagingscreen_loaddatatemplate_stacklayout3.SetValue(Grid.RowSpanProperty, 2);
            messagingscreen_loaddatatemplate_stacklayout3.SetValue(Grid.ColumnProperty, 0);
            messagingscreen_loaddatatemplate_stacklayout3.Margin = new Thickness(5, 0, 5, 0);
            messagingscreen_loaddatatemplate_stacklayout3.VerticalOptions = LayoutOptions.Start;
            var messagingscreen_loaddatatemplate_binding5 = new Binding();
            messagingscreen_loaddatatemplate_binding5.Path = "Data.ShowEmployeeImage";
            var messagingscreen_loaddatatemplate_datatrigger5 = new DataTrigger(typeof(StackLayout));
            messagingscreen_loaddatatemplate_datatrigger5.Binding = messagingscreen_loaddatatemplate_binding5;
            messagingscreen_loaddatatemplate_datatrigger5.Value = "true";
            var messagingscreen_loaddatatemplate_setter5 = new Setter();
            messagingscreen_loaddatatemplate_setter5.Property = VisualElement.IsVisibleProperty;
            messagingscreen_loaddatatemplate_setter5.Value = "false";
            messagingscreen_loaddatatemplate_setter5.Value = new VisualElement.VisibilityConverter().ConvertFromInvariantString("false");
            messagingscreen_loaddatatemplate_datatrigger5.Setters.Add(messagingscreen_loaddatatemplate_setter5);
            messagingscreen_loaddatatemplate_stacklayout3.Triggers.Add(messagingscreen_loaddatatemplate_datatrigger5);
            var messagingscreen_loaddatatemplate_frame4 = new Frame();
            messagingscreen_loaddatatemplate_frame4.Margin = new Thickness(0, 0, 0, 0);
            messagingscreen_loaddatatemplate_frame4.Padding = new Thickness(0, 0, 0, 0);
            messagingscreen_loaddatatemplate_frame4.BackgroundColor = ColorConstants.TextPrimaryColor;
            messagingscreen_loaddatatemplate_frame4.CornerRadius = 25F;
            messagingscreen_loaddatatemplate_frame4.HasShadow = false;
            messagingscreen_loaddatatemplate_frame4.HeightRequest = 50;
            messagingscreen_loaddatatemplate_frame4.HorizontalOptions = LayoutOptions.End;
            messagingscreen_loaddatatemplate_frame4.WidthRequest = 50;
            var messagingscreen_loaddatatemplate_label3 = new Label();
            messagingscreen_loaddatatemplate_label3.FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("Large");
            messagingscreen_loaddatatemplate_label3.HorizontalOptions = LayoutOptions.CenterAndExpand;
            var messagingscreen_loaddatatemplate_binding6 = new Binding();
            messagingscreen_loaddatatemplate_binding6.Path = "Data.DisplayInitials";
            messagingscreen_loaddatatemplate_label3.SetBinding(Label.TextProperty, messagingscreen_loaddatatemplate_binding6);
            messagingscreen_loaddatatemplate_label3.TextColor = Color.White;
            messagingscreen_loaddatatemplate_label3.VerticalOptions = LayoutOptions.CenterAndExpand;
            messagingscreen_loaddatatemplate_frame4.Content = messagingscreen_loaddatatemplate_label3;
            messagingscreen_loaddatatemplate_stacklayout3.Children.Add(messagingscreen_loaddatatemplate_frame4);
            messagingscreen_loaddatatemplate_grid2.Children.Add(messagingscreen_loaddatatemplate_stacklayout3);
            var messagingscreen_loaddatatemplate_label4 = new Label { StyleId = "SenderName" };
            nameScope.RegisterName("SenderName", messagingscreen_loaddatatemplate_label4);
            messagingscreen_loaddatatemplate_label4.SetValue(Grid.RowProperty, 0);
            messagingscreen_loaddatatemplate_label4.SetValue(Grid.ColumnProperty, 1);
            messagingscreen_loaddatatemplate_label4.Margin = new Thickness(5, 0, 0, 0);
            messagingscreen_loaddatatemplate_label4.Font = (Font)new FontTypeConverter().ConvertFromInvariantString("Roboto, Bold");
            messagingscreen_loaddatatemplate_label4.FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("Medium");
            var messagingscreen_loaddatatemplate_staticresourceextension5 = new StaticResourceExtension();
            messagingscreen_loaddatatemplate_staticresourceextension5.Key = "SenderName";
            messagingscreen_loaddatatemplate_label4.Style = (Xamarin.Forms.Style)messagingscreen_loaddatatemplate_staticresourceextension5.ProvideValue(StyleServiceProvider(messagingscreen_loaddatatemplate_label4, messagingscreen_loaddatatemplate_grid2, root));
            messagingscreen_loaddatatemplate_label4.TextColor = ColorConstants.TextDarkColor1;
            messagingscreen_loaddatatemplate_label4.VerticalOptions = LayoutOptions.Center;
            messagingscreen_loaddatatemplate_grid2.Children.Add(messagingscreen_loaddatatemplate_label4);
            var messagingscreen_loaddatatemplate_radborder3 = new RadBorder();
            messagingscreen_loaddatatemplate_radborder3.SetValue(Grid.RowProperty, 1);
            messagingscreen_loaddatatemplate_radborder3.SetValue(Grid.ColumnProperty, 1);
            messagingscreen_loaddatatemplate_radborder3.Margin = new Thickness(0, 0, 0, 0);
            messagingscreen_loaddatatemplate_radborder3.BackgroundColor = Color.White;
            messagingscreen_loaddatatemplate_radborder3.BorderColor = ColorConstants.TextGrayColor1;
            messagingscreen_loaddatatemplate_radborder3.BorderThickness = new Thickness(2, 2, 2, 2);
            messagingscreen_loaddatatemplate_radborder3.CornerRadius = new Thickness(7, 7, 7, 7);
            messagingscreen_loaddatatemplate_radborder3.HorizontalOptions = LayoutOptions.Start;
            var messagingscreen_loaddatatemplate_stacklayout4 = new StackLayout();
            messagingscreen_loaddatatemplate_stacklayout4.HorizontalOptions = LayoutOptions.Start;
            messagingscreen_loaddatatemplate_stacklayout4.Orientation = StackOrientation.Horizontal;
            var messagingscreen_loaddatatemplate_tapgesturerecognizer3 = new TapGestureRecognizer();
            messagingscreen_loaddatatemplate_tapgesturerecognizer3.NumberOfTapsRequired = 1;
            messagingscreen_loaddatatemplate_tapgesturerecognizer3.Tapped += OpenAttachmentViewerPdfOrTxt;
            messagingscreen_loaddatatemplate_stacklayout4.GestureRecognizers.Add(messagingscreen_loaddatatemplate_tapgesturerecognizer3);
            var messagingscreen_loaddatatemplate_cachedimage5 = new CachedImage();
            messagingscreen_loaddatatemplate_cachedimage5.Margin = new Thickness(10, 5, 10, 5);
            messagingscreen_loaddatatemplate_cachedimage5.Aspect = Aspect.AspectFill;
            messagingscreen_loaddatatemplate_cachedimage5.DownsampleToViewSize = true;
            messagingscreen_loaddatatemplate_cachedimage5.HorizontalOptions = LayoutOptions.Fill;
            messagingscreen_loaddatatemplate_cachedimage5.Source = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("PdfPreview.png");
            messagingscreen_loaddatatemplate_cachedimage5.VerticalOptions = LayoutOptions.Fill;
            messagingscreen_loaddatatemplate_cachedimage5.WidthRequest = 30;
            var messagingscreen_loaddatatemplate_binding7 = new Binding();
            messagingscreen_loaddatatemplate_binding7.Path = "Data.IsPDF";
            var messagingscreen_loaddatatemplate_datatrigger6 = new DataTrigger(typeof(CachedImage));
            messagingscreen_loaddatatemplate_datatrigger6.Binding = messagingscreen_loaddatatemplate_binding7;
            messagingscreen_loaddatatemplate_datatrigger6.Value = "false";
            var messagingscreen_loaddatatemplate_setter6 = new Setter();
            messagingscreen_loaddatatemplate_setter6.Property = CachedImage.SourceProperty;
            messagingscreen_loaddatatemplate_setter6.Value = "TextFilePreview.png";
            messagingscreen_loaddatatemplate_setter6.Value = new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("TextFilePreview.png");
            messagingscreen_loaddatatemplate_datatrigger6.Setters.Add(messagingscreen_loaddatatemplate_setter6);
            messagingscreen_loaddatatemplate_cachedimage5.Triggers.Add(messagingscreen_loaddatatemplate_datatrigger6);
            messagingscreen_loaddatatemplate_stacklayout4.Children.Add(messagingscreen_loaddatatemplate_cachedimage5);
            var messagingscreen_loaddatatemplate_stacklayout5 = new StackLayout();
            messagingscreen_loaddatatemplate_stacklayout5.HorizontalOptions = LayoutOptions.Start;
            messagingscreen_loaddatatemplate_stacklayout5.Orientation = StackOrientation.Vertical;
            messagingscreen_loaddatatemplate_stacklayout5.Spacing = 0;
            var messagingscreen_loaddatatemplate_label5 = new Label();
            messagingscreen_loaddatatemplate_label5.Margin = new Thickness(0, 5, 10, 0);
            messagingscreen_loaddatatemplate_label5.Font = (Font)new FontTypeConverter().ConvertFromInvariantString("Roboto, Bold");
            messagingscreen_loaddatatemplate_label5.FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("Small");
            messagingscreen_loaddatatemplate_label5.LineBreakMode = LineBreakMode.WordWrap;
            var messagingscreen_loaddatatemplate_binding8 = new Binding();
            messagingscreen_loaddatatemplate_binding8.Path = "Text";
            messagingscreen_loaddatatemplate_label5.SetBinding(Label.TextProperty, messagingscreen_loaddatatemplate_binding8);
            messagingscreen_loaddatatemplate_label5.TextColor = ColorConstants.TextGrayColor1;
            messagingscreen_loaddatatemplate_label5.VerticalOptions = LayoutOptions.StartAndExpand;
            messagingscreen_loaddatatemplate_stacklayout5.Children.Add(messagingscreen_loaddatatemplate_label5);
            var messagingscreen_loaddatatemplate_label6 = new Label();
            messagingscreen_loaddatatemplate_label6.Font = (Font)new FontTypeConverter().ConvertFromInvariantString("Roboto");
            messagingscreen_loaddatatemplate_label6.FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("Small");
            messagingscreen_loaddatatemplate_label6.LineBreakMode = LineBreakMode.WordWrap;
            var messagingscreen_loaddatatemplate_binding9 = new Binding();
            messagingscreen_loaddatatemplate_binding9.Path = "Data.FileSize";
            messagingscreen_loaddatatemplate_label6.SetBinding(Label.TextProperty, messagingscreen_loaddatatemplate_binding9);
            messagingscreen_loaddatatemplate_label6.TextColor = ColorConstants.TextGrayColor1;
            messagingscreen_loaddatatemplate_label6.VerticalOptions = LayoutOptions.StartAndExpand;
            messagingscreen_loaddatatemplate_stacklayout5.Children.Add(messagingscreen_loaddatatemplate_label6);
            messagingscreen_loaddatatemplate_stacklayout4.Children.Add(messagingscreen_loaddatatemplate_stacklayout5);
            var messagingscreen_loaddatatemplate_cachedimage6 = new CachedImage();
            messagingscreen_loaddatatemplate_cachedimage6.DownsampleToViewSize = true;
            messagingscreen_loaddatatemplate_cachedimage6.IsVisible = (bool)new VisualElement.VisibilityConverter().ConvertFromInvariantString("False");
            var messagingscreen_loaddatatemplate_binding10 = new Binding();
            messagingscreen_loaddatatemplate_binding10.Path = "Data.Attachment";
            messagingscreen_loaddatatemplate_cachedimage6.SetBinding(CachedImage.SourceProperty, messagingscreen_loaddatatemplate_binding10);
            messagingscreen_loaddatatemplate_stacklayout4.Children.Add(messagingscreen_loaddatatemplate_cachedimage6);
            messagingscreen_loaddatatemplate_radborder3.Content = messagingscreen_loaddatatemplate_stacklayout4;
            messagingscreen_loaddatatemplate_grid2.Children.Add(messagingscreen_loaddatatemplate_radborder3);
            root.Children.Add(messagingscreen_loaddatatemplate_grid2);

            var messagingscreen_loaddatatemplate_label7 = new Label { StyleId = "TimeStamp" };
            nameScope.RegisterName("TimeStamp", messagingscreen_loaddatatemplate_label7);
            messagingscreen_loaddatatemplate_label7.Font = (Font)new FontTypeConverter().ConvertFromInvariantString("Roboto");
            messagingscreen_loaddatatemplate_label7.FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("Medium");
            messagingscreen_loaddatatemplate_label7.HorizontalOptions = LayoutOptions.End;
            messagingscreen_loaddatatemplate_label7.Opacity = 0;
            var messagingscreen_loaddatatemplate_binding11 = new Binding();
            messagingscreen_loaddatatemplate_binding11.Path = "Data.Time";
            messagingscreen_loaddatatemplate_label7.SetBinding(Label.TextProperty, messagingscreen_loaddatatemplate_binding11);
            messagingscreen_loaddatatemplate_label7.TextColor = ColorConstants.TextGrayColor1;
            messagingscreen_loaddatatemplate_label7.VerticalOptions   = LayoutOptions.Center;
            root.Children.Add(messagingscreen_loaddatatemplate_label7);
            return root;


            }
            #endregion
        }
}
