// Stand-in for Xamarin.Forms.Platform.Android (and .AppLinks): the Forms activity shows the app's pages headless; renderers keep a native view each and draw nothing.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;
using AView = Android.Views.View;
using AViewGroup = Android.Views.ViewGroup;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : AndroidX.AppCompat.App.AppCompatActivity
    {
        Application application;
        HeadlessPlatform platform;
        bool slept;

        public static int TabLayoutResource { get; set; }

        public static int ToolbarResource { get; set; }

        /// <summary>The application the activity loaded, for the device program.</summary>
        public static Application LoadedApplication { get; private set; }

        /// <summary>Raised on the UI thread when an activity has loaded its application.</summary>
        public static event Action<Application> ApplicationLoaded;

        /// <summary>As on Android: the app becomes current, a link that started the activity reaches it, it starts, and its page shows.</summary>
        protected void LoadApplication(Application application)
        {
            this.application = application ?? throw new ArgumentNullException(nameof(application));
            Application.Current = application;
            platform = new HeadlessPlatform(application);
            CheckForAppLink(Intent);
            application.SendStart();
            platform.ShowCurrentPage();
            LoadedApplication = application;
            ApplicationLoaded?.Invoke(application);
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (slept)
                application?.SendResume();
            slept = false;
        }

        protected override void OnPause()
        {
            base.OnPause();
            if (application != null)
            {
                slept = true;
                application.SendSleep();
            }
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            CheckForAppLink(intent);
        }

        /// <summary>The top modal page, else the main page, handles Back; unhandled, a modal page is popped, else the activity finishes.</summary>
        public override void OnBackPressed()
        {
            var modals = application?.NavigationProxy.ModalStack;
            if (modals?.Count > 0)
            {
                if (!modals[modals.Count - 1].SendBackButtonPressed())
                    application.NavigationProxy.PopModalAsync();
            }
            else if (application?.MainPage?.SendBackButtonPressed() != true)
                base.OnBackPressed();
        }

        void CheckForAppLink(Intent intent)
        {
            if (intent?.Action == Intent.ActionView && intent.DataString != null && Uri.TryCreate(intent.DataString, UriKind.Absolute, out var link))
                application?.SendOnAppLinkRequestReceived(link);
        }
    }

    /// <summary>
    /// What the Android platform does for pages besides drawing them: elements in the app are platform-enabled (so alerts
    /// reach the device), and the page on top (the last modal, else the main page, down through navigation) appears and
    /// the one it replaced disappears.
    /// </summary>
    sealed class HeadlessPlatform
    {
        readonly Application application;
        readonly HashSet<Element> roots = new HashSet<Element>();
        readonly HashSet<Element> containers = new HashSet<Element>();
        List<Page> shown = new List<Page>();

        public HeadlessPlatform(Application application)
        {
            this.application = application;
            application.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(Application.MainPage)) ShowCurrentPage(); };
            application.ModalPushed += (s, e) => ShowCurrentPage();
            application.ModalPopped += (s, e) => ShowCurrentPage();
            Watch(application);
        }

        void Watch(Element root)
        {
            if (!roots.Add(root))
                return;
            root.DescendantAdded += (s, e) => Enable(e.Element);
            Enable(root);
            foreach (var element in root.Descendants())
                Enable(element);
        }

        void Enable(Element element)
        {
            if (element is VisualElement visual && !visual.IsPlatformEnabled)
                visual.IsPlatformEnabled = true;
            if (element is IPageContainer<Page> && containers.Add(element))
            {
                element.PropertyChanged += (s, e) => { if (e.PropertyName == "CurrentPage") ShowCurrentPage(); };
                if (element is INavigationPageController navigation)
                {
                    // As on a phone, a push or pop finishes on a later turn of the UI thread (its animation).
                    EventHandler<NavigationRequestedEventArgs> later = (s, e) => e.Task = NextTurn();
                    navigation.PushRequested += later;
                    navigation.PopRequested += later;
                    navigation.PopToRootRequested += later;
                }
            }
        }

        static System.Threading.Tasks.Task<bool> NextTurn()
        {
            var done = new System.Threading.Tasks.TaskCompletionSource<bool>();
            global::Android.OS.Looper.MainLooper.Post(() => done.SetResult(true));
            return done.Task;
        }

        public void ShowCurrentPage()
        {
            var modals = application.NavigationProxy.ModalStack;
            var page = modals.Count > 0 ? modals[modals.Count - 1] : application.MainPage;
            var now = new List<Page>();
            for (; page != null; page = (page as IPageContainer<Page>)?.CurrentPage)
                now.Add(page);
            if (now.Count > 0)
                Watch(now[0]);
            foreach (var gone in Enumerable.Reverse(shown).Where(p => !now.Contains(p)))
                gone.SendDisappearing();
            var before = shown;
            shown = now;
            foreach (var come in now.Where(p => !before.Contains(p)))
                come.SendAppearing();
        }
    }

    public static class Platform
    {
        /// <summary>The renderer registered for the element's type (else a plain one), bound to the element.</summary>
        public static IVisualElementRenderer CreateRendererWithContext(VisualElement element, Context context)
        {
            var type = Registrar.Registered.GetHandlerTypeForObject(element);
            var renderer = type != null && typeof(IVisualElementRenderer).IsAssignableFrom(type)
                ? (IVisualElementRenderer)Activator.CreateInstance(type, context)
                : new DefaultRenderer(context);
            renderer.SetElement(element);
            return renderer;
        }

        sealed class DefaultRenderer : VisualElementRenderer<VisualElement>
        {
            public DefaultRenderer(Context context) : base(context) { }
        }
    }

    public interface IVisualElementRenderer
    {
        VisualElement Element { get; }
        VisualElementTracker Tracker { get; }
        AView View { get; }
        void SetElement(VisualElement element);
    }

    /// <summary>
    /// Only places the native view at the element's bounds when UpdateLayout is called; the Forms
    /// tracker also follows the element's property changes and applies opacity, visibility,
    /// rotation, scale and translation.
    /// </summary>
    public class VisualElementTracker
    {
        readonly IVisualElementRenderer renderer;

        public VisualElementTracker(IVisualElementRenderer renderer) => this.renderer = renderer;

        /// <summary>Places the native view at the element's bounds, in pixels.</summary>
        public void UpdateLayout()
        {
            var bounds = renderer.Element.Bounds;
            double scale = Device.Info?.ScalingFactor ?? 1;
            renderer.View.Layout((int)(bounds.X * scale), (int)(bounds.Y * scale), (int)(bounds.Right * scale), (int)(bounds.Bottom * scale));
        }
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public class VisualElementRenderer<TElement> : AViewGroup, IVisualElementRenderer where TElement : VisualElement
    {
        public VisualElementRenderer(Context context) : base(context) { }

        public TElement Element { get; private set; }

        public VisualElementTracker Tracker { get; private set; }

        VisualElement IVisualElementRenderer.Element => Element;

        AView IVisualElementRenderer.View => this;

        void IVisualElementRenderer.SetElement(VisualElement element) => SetElement((TElement)element);

        public void SetElement(TElement element)
        {
            var old = Element;
            if (old != null)
                old.PropertyChanged -= OnElementPropertyChanged;
            Element = element;
            Tracker = Tracker ?? new VisualElementTracker(this);
            if (element != null)
                element.PropertyChanged += OnElementPropertyChanged;
            OnElementChanged(new ElementChangedEventArgs<TElement>(old, element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e) { }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e) { }
    }

    public class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : AView
    {
        public ViewRenderer(Context context) : base(context) { }

        public TNativeView Control { get; private set; }

        protected void SetNativeControl(TNativeView control)
        {
            Control = control;
            AddView(control);
        }
    }

    /// <summary>The control the stock renderer makes for a new element, showing its text.</summary>
    public class EntryRenderer : ViewRenderer<Entry, global::Android.Widget.EditText>
    {
        public EntryRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            // Text is copied once, when the control is made, and never updated; the Forms renderer
            // follows later Text changes and writes the user's edits back to the element.
            if (e.NewElement != null && Control == null)
                SetNativeControl(new global::Android.Widget.EditText(Context) { Text = e.NewElement.Text });
            base.OnElementChanged(e);
        }
    }

    public class LabelRenderer : ViewRenderer<Label, global::Android.Widget.TextView>
    {
        public LabelRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            // As with Entry, Text is set only at creation; the Forms renderer also applies later
            // Text and style changes to the TextView.
            if (e.NewElement != null && Control == null)
                SetNativeControl(new global::Android.Widget.TextView(Context) { Text = e.NewElement.Text });
            base.OnElementChanged(e);
        }
    }

    public class ButtonRenderer : ViewRenderer<Button, global::Android.Widget.Button>
    {
        public ButtonRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
        {
            if (e.NewElement != null && Control == null)
                SetNativeControl(new global::Android.Widget.Button(Context) { Text = e.NewElement.Text });
            base.OnElementChanged(e);
        }
    }

    public class PickerRenderer : ViewRenderer<Picker, global::Android.Widget.EditText>
    {
        public PickerRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<Picker> e)
        {
            // Shows only the item selected at creation; tapping it opens no list, unlike the Forms
            // renderer, which opens a dialog to choose an item.
            if (e.NewElement != null && Control == null)
                SetNativeControl(new global::Android.Widget.EditText(Context) { Text = e.NewElement.SelectedItem?.ToString() });
            base.OnElementChanged(e);
        }
    }

    public class WebViewRenderer : ViewRenderer<WebView, global::Android.Webkit.WebView>
    {
        public WebViewRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<WebView> e)
        {
            // The WebView stays empty: the element's Source is never loaded, as the Forms renderer
            // does.
            if (e.NewElement != null && Control == null)
                SetNativeControl(new global::Android.Webkit.WebView(Context));
            base.OnElementChanged(e);
        }
    }

    /// <summary>
    /// Draws nothing and lays out no content; the Forms FrameRenderer draws the frame's background,
    /// border, corner radius and shadow around its content.
    /// </summary>
    public class FrameRenderer : VisualElementRenderer<Frame>
    {
        public FrameRenderer(Context context) : base(context) { }
    }

    public static class ColorExtensions
    {
        public static global::Android.Graphics.Color ToAndroid(this Color color)
        {
            int Channel(double value) => (int)(Math.Max(0, Math.Min(1, value)) * 255);
            return new global::Android.Graphics.Color(Channel(color.R), Channel(color.G), Channel(color.B), Channel(color.A));
        }
    }

    public static class ContextExtensions
    {
        /// <summary>
        /// Only a direct cast here, so a ContextWrapper around an activity gives null; the Forms
        /// GetActivity unwraps ContextWrapper.BaseContext until it reaches an Activity.
        /// </summary>
        public static global::Android.App.Activity GetActivity(this Context context) => context as global::Android.App.Activity;
    }
}

namespace Xamarin.Forms.Platform.Android.AppLinks
{
    /// <summary>
    /// Init does nothing in this stub; the Forms AndroidAppLinks.Init sets up the application's app
    /// links for indexing.
    /// </summary>
    public static class AndroidAppLinks
    {
        /// <summary>No app index on this device: the app registers no links with it.</summary>
        public static void Init(global::Android.App.Activity activity) { }
    }
}
