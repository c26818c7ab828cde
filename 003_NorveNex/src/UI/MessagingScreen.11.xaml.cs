using FFImageLoading.Forms;
using NorveNex.UI.UIStandards;
using Telerik.XamarinForms.Primitives;
using Xamarin.Forms;

namespace NorveNex.UI
{
	public partial class MessagingScreen
	{
		private sealed partial class fw
		{
			internal object LoadDataTemplate()
			{
				PanGestureRecognizer panGestureRecognizer = new PanGestureRecognizer();
				TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
				Label label = new Label();
				Color color = ColorConstants.TextGrayColor1;
				CachedImage cachedImage = new CachedImage();
				RadBorder radBorder = new RadBorder();
				StackLayout stackLayout = new StackLayout();
				Xamarin.Forms.Image image = new Xamarin.Forms.Image();
				StackLayout stackLayout2 = new StackLayout();
				Grid grid = new Grid();
				Color textGrayColor = ColorConstants.TextGrayColor1;
				Label label2 = new Label();
				Grid grid2 = new Grid();
				Xamarin.Forms.Internals.NameScope nameScope = new Xamarin.Forms.Internals.NameScope();
				Xamarin.Forms.Internals.NameScope.SetNameScope(grid2, nameScope);
				((Xamarin.Forms.Internals.INameScope)nameScope).RegisterName("MessageParentLayout", grid2);
				if (grid2.StyleId == null)
				{
					grid2.StyleId = "MessageParentLayout";
				}
				((Xamarin.Forms.Internals.INameScope)nameScope).RegisterName("MessageLayoutContainer", grid);
				if (grid.StyleId == null)
				{
					grid.StyleId = "MessageLayoutContainer";
				}
				((Xamarin.Forms.Internals.INameScope)nameScope).RegisterName("MessageStackLayout", stackLayout2);
				if (stackLayout2.StyleId == null)
				{
					stackLayout2.StyleId = "MessageStackLayout";
				}
				((Xamarin.Forms.Internals.INameScope)nameScope).RegisterName("MessageStackLayout2", stackLayout);
				if (stackLayout.StyleId == null)
				{
					stackLayout.StyleId = "MessageStackLayout2";
				}
				((Xamarin.Forms.Internals.INameScope)nameScope).RegisterName("OutgoingMessage", radBorder);
				if (radBorder.StyleId == null)
				{
					radBorder.StyleId = "OutgoingMessage";
				}
				((Xamarin.Forms.Internals.INameScope)nameScope).RegisterName("MessageImagePreview", cachedImage);
				if (cachedImage.StyleId == null)
				{
					cachedImage.StyleId = "MessageImagePreview";
				}
				((Xamarin.Forms.Internals.INameScope)nameScope).RegisterName("AlertIcon", image);
				if (image.StyleId == null)
				{
					image.StyleId = "AlertIcon";
				}
				((Xamarin.Forms.Internals.INameScope)nameScope).RegisterName("TimeStamp", label2);
				if (label2.StyleId == null)
				{
					label2.StyleId = "TimeStamp";
				}
				panGestureRecognizer.PanUpdated += root.OnPanUpdated;
				grid2.GestureRecognizers.Add(panGestureRecognizer);
				tapGestureRecognizer.Tapped += root.RetryActionTap;
				tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, "Data");
				grid2.GestureRecognizers.Add(tapGestureRecognizer);
				stackLayout2.SetValue(View.HorizontalOptionsProperty, LayoutOptions.End);
				stackLayout2.SetValue(StackLayout.OrientationProperty, StackOrientation.Horizontal);
				stackLayout2.SetValue(StackLayout.SpacingProperty, 0.0);
				label.SetValue(View.MarginProperty, new Thickness(0.0, 10.0, 3.0, 0.0));
				label.SetValue(Label.FontSizeProperty, Device.GetNamedSize(NamedSize.Medium, label));
				label.SetValue(View.HorizontalOptionsProperty, LayoutOptions.End);
				label.SetValue(Label.TextProperty, "Failed to Send");
				label.SetValue(Label.TextColorProperty, Color.Red);
				stackLayout.Children.Add(label);
				radBorder.SetValue(View.MarginProperty, new Thickness(75.0, 0.0, 3.0, 0.0));
				radBorder.SetValue(VisualElement.BackgroundColorProperty, color);
				radBorder.SetValue(RadBorder.CornerRadiusProperty, new Thickness(7.0));
				radBorder.SetValue(VisualElement.HeightRequestProperty, 175.0);
				radBorder.SetValue(View.HorizontalOptionsProperty, LayoutOptions.End);
				radBorder.SetValue(VisualElement.WidthRequestProperty, 175.0);
				cachedImage.SetValue(CachedImage.AspectProperty, Aspect.AspectFill);
				cachedImage.SetValue(CachedImage.DownsampleToViewSizeProperty, true);
				cachedImage.SetBinding(CachedImage.SourceProperty, "Data.AttachmentPlaceholder");
				cachedImage.SetValue(CachedImage.LoadingPlaceholderProperty, new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("ImageLoading.png"));
				radBorder.SetValue(ContentView.ContentProperty, cachedImage);
				stackLayout.Children.Add(radBorder);
				stackLayout2.Children.Add(stackLayout);
				image.SetValue(View.MarginProperty, new Thickness(15.0, 0.0, 25.0, 0.0));
				image.SetValue(VisualElement.HeightRequestProperty, 25.0);
				image.SetValue(Xamarin.Forms.Image.SourceProperty, new Xamarin.Forms.ImageSourceConverter().ConvertFromInvariantString("message_failed_icon.png"));
				image.SetValue(VisualElement.WidthRequestProperty, 25.0);
				stackLayout2.Children.Add(image);
				grid.Children.Add(stackLayout2);
				grid2.Children.Add(grid);
				label2.SetValue(Label.FontProperty, new FontTypeConverter().ConvertFromInvariantString("Roboto"));
				label2.SetValue(Label.FontSizeProperty, Device.GetNamedSize(NamedSize.Medium, label2));
				label2.SetValue(View.HorizontalOptionsProperty, LayoutOptions.End);
				label2.SetValue(VisualElement.OpacityProperty, 0.0);
				label2.SetBinding(Label.TextProperty, "Data.Time");
				label2.SetValue(Label.TextColorProperty, textGrayColor);
				label2.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
				grid2.Children.Add(label2);
				return grid2;
			}
		}

		private sealed partial class fx
		{
			internal object[] parentValues;

			internal MessagingScreen root;

			public fx()
			{
			}
		}
	}
}
