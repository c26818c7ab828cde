// Stand-in for Telerik UI for Xamarin (Common, Primitives, DataControls, ConversationalUI): the members this app calls.
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Telerik.XamarinForms.DataControls;
using Xamarin.Forms;

namespace Telerik.XamarinForms.Common
{
    public abstract class NotifyPropertyChangedBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public static class StyleManager
    {
        /// <summary>Style classes handed down from a templated control to a view of its template.</summary>
        public static readonly BindableProperty InheritedStyleClassProperty = BindableProperty.CreateAttached(
            "InheritedStyleClass", typeof(string), typeof(StyleManager), null,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                if (bindable is NavigableElement element)
                    element.StyleClass = ((string)newValue)?.Split(' ');
            });
    }
}

namespace Telerik.XamarinForms.Primitives
{
    /// <summary>A ContentView inside a border: the content is inset by BorderThickness.</summary>
    public class RadBorder : ContentView
    {
        public static readonly BindableProperty BorderColorProperty =
            BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(RadBorder), Color.Default);
        public static readonly BindableProperty BorderThicknessProperty =
            BindableProperty.Create(nameof(BorderThickness), typeof(Thickness), typeof(RadBorder), default(Thickness),
                propertyChanged: (bindable, oldValue, newValue) => ((RadBorder)bindable).InvalidateMeasure());
        public static readonly BindableProperty CornerRadiusProperty =
            BindableProperty.Create(nameof(CornerRadius), typeof(Thickness), typeof(RadBorder), default(Thickness));

        public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
        public Thickness BorderThickness { get => (Thickness)GetValue(BorderThicknessProperty); set => SetValue(BorderThicknessProperty, value); }
        public Thickness CornerRadius { get => (Thickness)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }

        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            var border = BorderThickness;
            var inner = base.OnMeasure(widthConstraint - border.HorizontalThickness, heightConstraint - border.VerticalThickness);
            var extra = new Size(border.HorizontalThickness, border.VerticalThickness);
            return new SizeRequest(inner.Request + extra, inner.Minimum + extra);
        }

        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            var border = BorderThickness;
            base.LayoutChildren(x + border.Left, y + border.Top, width - border.HorizontalThickness, height - border.VerticalThickness);
        }
    }
}

namespace Telerik.XamarinForms.DataControls
{
    /// <summary>Shows one view per item of ItemsSource, made by ItemTemplate (or the template a selector picks), in a vertical scrolling stack.</summary>
    public class ItemsControl : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ItemsControl), null,
                propertyChanged: (bindable, oldValue, newValue) => BindableLayout.SetItemsSource(((ItemsControl)bindable).stack, (IEnumerable)newValue));
        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(ItemsControl), null,
                propertyChanged: (bindable, oldValue, newValue) => ((ItemsControl)bindable).UseTemplate((DataTemplate)newValue));

        readonly StackLayout stack = new StackLayout { Spacing = 0 };
        readonly ScrollView scroller = new ScrollView();

        public ItemsControl()
        {
            scroller.Content = stack;
            Content = scroller;
        }

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }

        void UseTemplate(DataTemplate template)
        {
            var selector = template as DataTemplateSelector;
            BindableLayout.SetItemTemplateSelector(stack, selector);
            BindableLayout.SetItemTemplate(stack, selector == null ? template : null);
        }

        /// <summary>Asks the scroll view to bring the item at index (clamped to the list) into view.</summary>
        internal void ScrollTo(int index)
        {
            if (stack.Children.Count > 0)
                _ = scroller.ScrollToAsync(stack.Children[System.Math.Max(0, System.Math.Min(index, stack.Children.Count - 1))], ScrollToPosition.MakeVisible, false);
        }
    }
}

namespace Telerik.XamarinForms.ConversationalUI
{
    public class Author
    {
        public string Name { get; set; }
        public object Avatar { get; set; }
    }

    public class ChatItem
    {
        public Author Author { get; set; }
        public object Data { get; set; }
    }

    public class TextMessage : ChatItem
    {
        public string Text { get; set; }
    }

    public class ChatItemConverterContext
    {
        internal ChatItemConverterContext(RadChat chat)
        {
            Chat = chat;
        }

        public RadChat Chat { get; }
    }

    /// <summary>Turns the items of a chat's ItemsSource into chat items, and typed text into a new item.</summary>
    public interface IChatItemConverter
    {
        ChatItem ConvertToChatItem(object dataItem, ChatItemConverterContext context);
        object ConvertToDataItem(object message, ChatItemConverterContext context);
    }

    /// <summary>Picks the view of a chat item; the default shows the author's name and the text.</summary>
    public class ChatItemTemplateSelector : DataTemplateSelector
    {
        static readonly DataTemplate TextMessageTemplate = new DataTemplate(() =>
        {
            var author = new Label { FontAttributes = FontAttributes.Bold };
            author.SetBinding(Label.TextProperty, "Author.Name");
            var text = new Label();
            text.SetBinding(Label.TextProperty, nameof(TextMessage.Text));
            return new StackLayout { Padding = new Thickness(8, 4), Children = { author, text } };
        });

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // Every item gets this one template here, whatever its type or author, and the avatar
            // is never shown; Telerik's own selector picks among separate templates for incoming
            // and outgoing messages.
            return TextMessageTemplate;
        }
    }

    /// <summary>
    /// A chat: Items holds one chat item per item of ItemsSource (through ItemConverter) and follows the
    /// source's changes; the default template lists them with ItemTemplateSelector above an entry bound
    /// to Message and a send button.
    /// </summary>
    /// <summary>The message list inside a chat's template: an ItemsControl with the chat's scroll settings.</summary>
    public class ChatListView : Telerik.XamarinForms.DataControls.ItemsControl
    {
        public static readonly BindableProperty AutoScrollModeProperty = BindableProperty.Create("AutoScrollMode", typeof(object), typeof(ChatListView));
        public static readonly BindableProperty ScrollMediatorProperty = BindableProperty.Create("ScrollMediator", typeof(object), typeof(ChatListView));
    }

    public class RadChat : TemplatedView
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(RadChat), null,
                propertyChanged: (bindable, oldValue, newValue) => ((RadChat)bindable).Follow((IEnumerable)newValue));
        public static readonly BindableProperty AuthorProperty =
            BindableProperty.Create(nameof(Author), typeof(Author), typeof(RadChat), null);
        public static readonly BindableProperty MessageProperty =
            BindableProperty.Create(nameof(Message), typeof(object), typeof(RadChat), null, BindingMode.TwoWay);
        public static readonly BindableProperty ItemTemplateSelectorProperty =
            BindableProperty.Create(nameof(ItemTemplateSelector), typeof(DataTemplateSelector), typeof(RadChat), new ChatItemTemplateSelector());

        INotifyCollectionChanged followed;
        IChatItemConverter itemConverter;
        ItemsControl defaultList;

        public RadChat()
        {
            ControlTemplate = new ControlTemplate(CreateDefaultLayout);
        }

        public ObservableCollection<ChatItem> Items { get; } = new ObservableCollection<ChatItem>();
        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public Author Author { get => (Author)GetValue(AuthorProperty); set => SetValue(AuthorProperty, value); }
        public object Message { get => GetValue(MessageProperty); set => SetValue(MessageProperty, value); }
        public DataTemplateSelector ItemTemplateSelector { get => (DataTemplateSelector)GetValue(ItemTemplateSelectorProperty); set => SetValue(ItemTemplateSelectorProperty, value); }

        public IChatItemConverter ItemConverter
        {
            get => itemConverter;
            set
            {
                itemConverter = value;
                if (ItemsSource != null)
                    Reload();
            }
        }

        /// <summary>Brings the item at index into view (on the default template; a custom template scrolls its own list).</summary>
        public void ScrollTo(int index)
        {
            defaultList?.ScrollTo(index);
        }

        void Follow(IEnumerable source)
        {
            if (followed != null)
                followed.CollectionChanged -= SourceChanged;
            followed = source as INotifyCollectionChanged;
            if (followed != null)
                followed.CollectionChanged += SourceChanged;
            Reload();
        }

        void SourceChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add && e.NewStartingIndex >= 0)
            {
                for (int i = 0; i < e.NewItems.Count; i++)
                    Items.Insert(e.NewStartingIndex + i, ToChatItem(e.NewItems[i]));
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove && e.OldStartingIndex >= 0)
            {
                for (int i = 0; i < e.OldItems.Count; i++)
                    Items.RemoveAt(e.OldStartingIndex);
            }
            else
            {
                Reload();
            }
        }

        void Reload()
        {
            Items.Clear();
            foreach (var item in ItemsSource?.Cast<object>().ToList() ?? Enumerable.Empty<object>())
                Items.Add(ToChatItem(item));
        }

        ChatItem ToChatItem(object item)
        {
            return itemConverter != null ? itemConverter.ConvertToChatItem(item, new ChatItemConverterContext(this)) : (ChatItem)item;
        }

        /// <summary>Sends the typed Message: through the converter into ItemsSource, or as a text message of Author into Items.</summary>
        void SendMessage()
        {
            var text = Message?.ToString();
            if (string.IsNullOrEmpty(text))
                return;
            Message = null;
            if (itemConverter != null && ItemsSource is IList source)
                source.Add(itemConverter.ConvertToDataItem(text, new ChatItemConverterContext(this)));
            else
                Items.Add(new TextMessage { Author = Author, Text = text });
        }

        View CreateDefaultLayout()
        {
            defaultList = new ItemsControl { VerticalOptions = LayoutOptions.FillAndExpand };
            defaultList.SetBinding(ItemsControl.ItemsSourceProperty, new TemplateBinding(nameof(Items)));
            defaultList.SetBinding(ItemsControl.ItemTemplateProperty, new TemplateBinding(nameof(ItemTemplateSelector)));

            var entry = new Entry { HorizontalOptions = LayoutOptions.FillAndExpand };
            entry.SetBinding(Entry.TextProperty, new TemplateBinding(nameof(Message), BindingMode.TwoWay));
            entry.Completed += (sender, e) => SendMessage();
            var send = new Button { Text = "Send" };
            send.Clicked += (sender, e) => SendMessage();

            return new StackLayout
            {
                Children = { defaultList, new StackLayout { Orientation = StackOrientation.Horizontal, Children = { entry, send } } }
            };
        }
    }
}
