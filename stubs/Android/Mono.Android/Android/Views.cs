// Stand-in for the Android platform (Mono.Android): Android.Views, .Widget, .Graphics, .Text and .Webkit; views keep what they are given and draw nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;

namespace Android.Views
{
    [System.Flags]
    public enum WindowManagerFlags
    {
        Secure = 0x2000
    }

    public class View : Java.Lang.Object
    {
        public const string AutofillHintCreditCardExpirationDate = "creditCardExpirationDate";
        public const string AutofillHintCreditCardExpirationDay = "creditCardExpirationDay";
        public const string AutofillHintCreditCardExpirationMonth = "creditCardExpirationMonth";
        public const string AutofillHintCreditCardExpirationYear = "creditCardExpirationYear";
        public const string AutofillHintCreditCardNumber = "creditCardNumber";
        public const string AutofillHintCreditCardSecurityCode = "creditCardSecurityCode";
        public const string AutofillHintEmailAddress = "emailAddress";
        public const string AutofillHintPassword = "password";
        public const string AutofillHintPostalAddress = "postalAddress";
        public const string AutofillHintPostalCode = "postalCode";
        public const string AutofillHintUsername = "username";

        public View(Context context) => Context = context;

        public Context Context { get; }
        /// <summary>
        /// A new view's Id is 0 here, while on Android it starts as NO_ID (-1), so FindViewById
        /// with 0 matches any view whose Id was never set.
        /// </summary>
        public int Id { get; set; }
        public Drawable Background { get; set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public int PaddingLeft { get; private set; }
        public int PaddingTop { get; private set; }
        public int PaddingRight { get; private set; }
        public int PaddingBottom { get; private set; }
        public int Left { get; private set; }
        public int Top { get; private set; }
        public int Width { get; private set; }
        public int Height { get; private set; }
        public ImportantForAutofill ImportantForAutofill { get; set; }
        /// <summary>
        /// Starts as an empty array here, while on Android a view with no hints set returns null.
        /// </summary>
        public string[] AutofillHints { get; private set; } = new string[0];
        public StatusBarVisibility SystemUiVisibility { get; set; }
        public bool ScrollbarFadingEnabled { get; set; }
        public bool IsAttachedToWindow { get; internal set; }
        public bool IsFocused { get; private set; }

        public event EventHandler Click;

        public event EventHandler<FocusChangeEventArgs> FocusChange;

        public void SetBackground(Drawable background) => Background = background;

        public void SetPadding(int left, int top, int right, int bottom)
        {
            PaddingLeft = left;
            PaddingTop = top;
            PaddingRight = right;
            PaddingBottom = bottom;
        }

        /// <summary>
        /// Sets only this view's frame: children are not laid out and no layout callback runs,
        /// unlike Android's layout.
        /// </summary>
        public void Layout(int l, int t, int r, int b)
        {
            Left = l;
            Top = t;
            Width = r - l;
            Height = b - t;
        }

        public void SetAutofillHints(params string[] autofillHints) => AutofillHints = autofillHints;

        public bool PerformClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
            return Click != null;
        }

        /// <summary>
        /// Always returns true and leaves other views focused, while on Android a view that cannot
        /// take focus returns false and only one view in a window holds focus at a time.
        /// </summary>
        public bool RequestFocus()
        {
            if (!IsFocused)
            {
                IsFocused = true;
                FocusChange?.Invoke(this, new FocusChangeEventArgs(true));
            }
            return true;
        }

        public void ClearFocus()
        {
            if (IsFocused)
            {
                IsFocused = false;
                FocusChange?.Invoke(this, new FocusChangeEventArgs(false));
            }
        }

        public T FindViewById<T>(int id) where T : View =>
            Id == id && this is T self ? self : (this as ViewGroup)?.Children.Select(c => c.FindViewById<T>(id)).FirstOrDefault(v => v != null);

        public class FocusChangeEventArgs : EventArgs
        {
            public FocusChangeEventArgs(bool hasFocus) => HasFocus = hasFocus;

            public bool HasFocus { get; }
        }
    }

    public class ViewGroup : View
    {
        readonly List<View> children = new List<View>();

        public ViewGroup(Context context) : base(context) { }

        public IReadOnlyList<View> Children => children;

        /// <summary>
        /// A child can be added twice or to two groups, while Android throws when the child already
        /// has a parent.
        /// </summary>
        public void AddView(View child) => children.Add(child);

        /// <summary>
        /// Nothing calls this here, as nothing is drawn, while on Android drawing a group calls it
        /// to draw the children.
        /// </summary>
        protected virtual void DispatchDraw(Canvas canvas) { }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; set; }
            public int Height { get; set; }
        }
    }

    /// <summary>A window's views: its decor view holds the content.</summary>
    public class Window : Java.Lang.Object
    {
        internal Window(Context context) => DecorView = new ViewGroup(context);

        public View DecorView { get; }
        public Color StatusBarColor { get; private set; }
        public float DimAmount { get; private set; }

        public void SetStatusBarColor(Color color) => StatusBarColor = color;

        public void SetDimAmount(float amount) => DimAmount = amount;

        public WindowManagerFlags Flags { get; private set; }

        public void AddFlags(WindowManagerFlags flags) => Flags |= flags;

        public void ClearFlags(WindowManagerFlags flags) => Flags &= ~flags;
    }

    public interface IMenuItem
    {
        int ItemId { get; }
        Java.Lang.ICharSequence TitleFormatted { get; }
        IMenuItem SetTitle(Java.Lang.ICharSequence title);
    }

    public interface IMenu
    {
        int Size();
        IMenuItem GetItem(int index);
    }

    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2,
        Cancel = 3,
    }

    public sealed class MotionEvent : Java.Lang.Object
    {
        public MotionEvent(MotionEventActions action) => Action = action;

        public MotionEventActions Action { get; }
    }

    [Flags]
    public enum GravityFlags
    {
        Left = 3,
        Right = 5,
        CenterVertical = 16,
        Center = 17,
    }

    public enum ImportantForAutofill
    {
        Auto = 0,
        Yes = 1,
        No = 2,
    }

    [Flags]
    public enum SystemUiFlags
    {
        Visible = 0,
        LightStatusBar = 0x2000,
    }

    public enum StatusBarVisibility
    {
        Visible = 0,
    }

    public class LayoutInflater : Java.Lang.Object
    {
        internal LayoutInflater() { }
    }
}

namespace Android.Widget
{
    using Android.Views;

    public enum Orientation
    {
        Horizontal = 0,
        Vertical = 1,
    }

    public class TextView : View
    {
        public TextView(Context context) : base(context) { }

        /// <summary>
        /// Null until set, and a null set stays null, while on Android the text starts empty and
        /// setting null gives empty text.
        /// </summary>
        public string Text { get; set; }
        public float TextSize { get; set; } = 14;
        public Color CurrentTextColor { get; private set; }
        public int MaxLines { get; private set; } = int.MaxValue;
        public GravityFlags Gravity { get; set; }
        public Android.Text.InputTypes InputType { get; set; }
        public bool ShowSoftInputOnFocus { get; set; } = true;

        /// <summary>One line of the text size, with its usual spacing.</summary>
        public int LineHeight => (int)Math.Round(TextSize * 1.17);

        public void SetTextColor(Color color) => CurrentTextColor = color;

        public void SetMaxLines(int maxLines) => MaxLines = maxLines;
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }

        public Orientation Orientation { get; set; }
        public GravityFlags Gravity { get; private set; }

        public void SetGravity(GravityFlags gravity) => Gravity = gravity;

        public new class LayoutParams : ViewGroup.LayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }

            public GravityFlags Gravity { get; set; }
        }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context) { }

        public new class LayoutParams : ViewGroup.LayoutParams
        {
            readonly List<LayoutRules> rules = new List<LayoutRules>();

            public LayoutParams(int width, int height) : base(width, height) { }

            public IReadOnlyList<LayoutRules> Rules => rules;

            public void AddRule(LayoutRules verb) => rules.Add(verb);
        }
    }

    public enum LayoutRules
    {
        AlignLeft = 5,
        AlignTop = 6,
        AlignRight = 7,
        AlignBottom = 8,
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context) : base(context) { }

        public bool Indeterminate { get; set; }
        public Drawable IndeterminateDrawable { get; set; } = new Drawable();
    }

    /// <summary>Keeps its source; there is no video to play here.</summary>
    public class VideoView : View, MediaController.IMediaPlayerControl
    {
        public VideoView(Context context) : base(context) { }

        public Net.Uri VideoUri { get; private set; }
        public MediaController MediaController { get; private set; }
        public bool IsPlaying { get; private set; }

        /// <summary>Never raised: no media is prepared here.</summary>
        public event EventHandler Prepared { add { } remove { } }

        public void SetVideoURI(Net.Uri uri) => VideoUri = uri;

        public void SetMediaController(MediaController controller) => MediaController = controller;

        /// <summary>
        /// IsPlaying turns true at once when a source is set, while on Android playback starts only
        /// once the media is prepared.
        /// </summary>
        public void Start() => IsPlaying = VideoUri != null;
    }

    public class MediaController : ViewGroup
    {
        public MediaController(Context context) : base(context) { }

        public IMediaPlayerControl MediaPlayer { get; private set; }

        public void SetMediaPlayer(IMediaPlayerControl player) => MediaPlayer = player;

        public interface IMediaPlayerControl
        {
            bool IsPlaying { get; }
            void Start();
        }
    }

    public class TimePicker : ViewGroup
    {
        public TimePicker(Context context) : base(context) { }

        /// <summary>
        /// Hour and Minute start at 0 here, while on Android the picker starts at the current time.
        /// </summary>
        public int Hour { get; set; }
        public int Minute { get; set; }
        public bool Is24HourView { get; private set; }

        public void SetIs24HourView(Java.Lang.Boolean is24HourView) => Is24HourView = is24HourView.BooleanValue();
    }

    public class DatePicker : ViewGroup
    {
        public DatePicker(Context context) : base(context) { }

        public DateTime DateTime { get; set; } = DateTime.Today;

        /// <summary>Unix time in milliseconds.</summary>
        public long MinDate { get; set; }

        /// <summary>
        /// MinDate and MaxDate start at 0 and DateTime is not kept within them, while on Android
        /// the range starts wide and the shown date is clamped into it.
        /// </summary>
        public long MaxDate { get; set; }
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        readonly int argb;

        public Color(int argb) => this.argb = argb;

        public Color(int r, int g, int b, int a) => argb = (a & 255) << 24 | (r & 255) << 16 | (g & 255) << 8 | (b & 255);

        public static Color Transparent => new Color(0);

        public byte A => (byte)(argb >> 24);
        public byte R => (byte)(argb >> 16);
        public byte G => (byte)(argb >> 8);
        public byte B => (byte)argb;

        public int ToArgb() => argb;

        public static bool operator ==(Color left, Color right) => left.argb == right.argb;

        public static bool operator !=(Color left, Color right) => left.argb != right.argb;

        public override bool Equals(object obj) => obj is Color other && other.argb == argb;

        public override int GetHashCode() => argb;
    }

    public class Paint : Java.Lang.Object
    {
        public float TextSize { get; set; }
        public bool Dither { get; set; }
        public Shader Shader { get; private set; }

        /// <summary>No font is measured here: a character takes half the text size.</summary>
        public float MeasureText(string text) => (text?.Length ?? 0) * TextSize / 2;

        public Shader SetShader(Shader shader) => Shader = shader;
    }

    public class PorterDuff : Java.Lang.Object
    {
        PorterDuff() { }

        public sealed class Mode : Java.Lang.Object
        {
            public static readonly Mode SrcAtop = new Mode();
            public static readonly Mode SrcIn = new Mode();

            Mode() { }
        }
    }

    public class ColorFilter : Java.Lang.Object
    {
    }

    public class PorterDuffColorFilter : ColorFilter
    {
        public PorterDuffColorFilter(Color color, PorterDuff.Mode mode)
        {
            Color = color;
            Mode = mode;
        }

        public Color Color { get; }
        public PorterDuff.Mode Mode { get; }
    }

    public class Shader : Java.Lang.Object
    {
        public sealed class TileMode : Java.Lang.Object
        {
            public static readonly TileMode Mirror = new TileMode();

            TileMode() { }
        }
    }

    public class LinearGradient : Shader
    {
        public LinearGradient(float x0, float y0, float x1, float y1, Color color0, Color color1, TileMode tile)
        {
            Color0 = color0;
            Color1 = color1;
        }

        public Color Color0 { get; }
        public Color Color1 { get; }
    }

    /// <summary>Draws nothing; it has a size.</summary>
    public class Canvas : Java.Lang.Object
    {
        public Canvas(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; }
        public int Height { get; }

        /// <summary>
        /// Only tells whether the rectangle is non-empty and keeps no clip, while on Android the
        /// result is whether its intersection with the current clip is non-empty.
        /// </summary>
        public bool ClipRect(float left, float top, float right, float bottom) => right > left && bottom > top;

        public void DrawPaint(Paint paint) { }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
        public ColorFilter ColorFilter { get; private set; }

        public void SetColorFilter(ColorFilter colorFilter) => ColorFilter = colorFilter;

        public void SetColorFilter(Color color, PorterDuff.Mode mode) => ColorFilter = new PorterDuffColorFilter(color, mode);
    }

    public class GradientDrawable : Drawable
    {
        public int Color { get; private set; }

        public void SetColor(int argb) => Color = argb;
    }
}

namespace Android.Text
{
    public enum InputTypes
    {
        Null = 0,
        ClassText = 1,
    }

    public enum SpanTypes
    {
        ExclusiveExclusive = 33,
    }

    /// <summary>Text with its spans (what, from, to).</summary>
    public class SpannableString : Java.Lang.Object, Java.Lang.ICharSequence
    {
        readonly string text;
        readonly List<(Java.Lang.Object What, int Start, int End)> spans = new List<(Java.Lang.Object, int, int)>();

        public SpannableString(string text) => this.text = text;

        public IReadOnlyList<(Java.Lang.Object What, int Start, int End)> Spans => spans;

        /// <summary>
        /// The flags are ignored, ranges are not checked, and setting the same span object again
        /// adds a second entry, while on Android an out-of-range span throws and a repeated span
        /// object is moved.
        /// </summary>
        public void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags) => spans.Add((what, start, end));

        public override string ToString() => text;
    }
}

namespace Android.Text.Style
{
    public class ForegroundColorSpan : Java.Lang.Object
    {
        public ForegroundColorSpan(Color color) => ForegroundColor = color;

        public Color ForegroundColor { get; }
    }
}

namespace Android.Webkit
{
    using Android.Views;

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class JavascriptInterfaceAttribute : Attribute
    {
    }

    public interface IValueCallback
    {
        void OnReceiveValue(Java.Lang.Object value);
    }

    public interface IWebResourceRequest
    {
        Net.Uri Url { get; }
    }

    public class WebSettings : Java.Lang.Object
    {
        internal WebSettings() { }

        public bool AllowFileAccess { get; set; }
        public bool AllowFileAccessFromFileURLs { get; set; }
        public bool AllowUniversalAccessFromFileURLs { get; set; }
        public bool JavaScriptEnabled { get; set; }
        public bool DomStorageEnabled { get; set; }
        public bool SupportZoom { get; private set; } = true;

        public void SetSupportZoom(bool support) => SupportZoom = support;
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual void OnPageFinished(WebView view, string url) { }

        public virtual bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request) => false;
    }

    /// <summary>Keeps what it loads and renders nothing; a load reports its page finished to the client on the UI thread.</summary>
    public class WebView : ViewGroup
    {
        readonly Dictionary<string, Java.Lang.Object> javascriptInterfaces = new Dictionary<string, Java.Lang.Object>();
        WebViewClient client;

        public WebView(Context context) : base(context) { }

        public WebSettings Settings { get; } = new WebSettings();
        public string Url { get; private set; }
        public string Data { get; private set; }
        public IReadOnlyDictionary<string, Java.Lang.Object> JavascriptInterfaces => javascriptInterfaces;

        public void SetWebViewClient(WebViewClient client) => this.client = client;

        public void AddJavascriptInterface(Java.Lang.Object obj, string name) => javascriptInterfaces[name] = obj;

        public void LoadUrl(string url)
        {
            if (Url != null)
                history.Push(Url);
            Url = url;
            var current = client;
            if (current != null)
                OS.Looper.MainLooper.Post(() => current.OnPageFinished(this, url));
        }

        public void LoadUrl(string url, IDictionary<string, string> additionalHttpHeaders) => LoadUrl(url);

        readonly Stack<string> history = new Stack<string>();

        public bool CanGoBack() => history.Count > 0;

        /// <summary>
        /// Only the URL changes and no page-finished call is posted, unlike LoadUrl, while on
        /// Android going back loads the page and reports it finished.
        /// </summary>
        public void GoBack()
        {
            if (history.Count > 0)
                Url = history.Pop();
        }

        /// <summary>
        /// Keeps the data only: Url, history and the client are untouched, while on Android loading
        /// data fires the client's page-finished call.
        /// </summary>
        public void LoadData(string data, string mimeType, string encoding) => Data = data;

        /// <summary>No script runs here; the callback, if any, gets no value.</summary>
        public void EvaluateJavascript(string script, IValueCallback resultCallback) => resultCallback?.OnReceiveValue(null);

        public Print.PrintDocumentAdapter CreatePrintDocumentAdapter(string documentName) => new Print.TextPrintAdapter(documentName, Data ?? Url ?? "");
    }
}
