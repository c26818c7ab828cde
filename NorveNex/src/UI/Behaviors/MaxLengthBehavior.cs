/*
 * Subscribes to an Entry's TextChanged while attached and unsubscribes when detaching, cutting any
 * longer text back to its first MaxLength characters.
 */
using Xamarin.Forms;

namespace NorveNex.UI.Behaviors
{
    /// <summary>
    /// Keeps an entry's text to at most MaxLength characters.
    /// </summary>
    public class MaxLengthBehavior : Behavior<Entry>
    {
        public int MaxLength { get; set; }

        protected override void OnAttachedTo(Entry entry)
        {
            base.OnAttachedTo(entry);
            entry.TextChanged += OnTextChanged;
        }

        protected override void OnDetachingFrom(Entry entry)
        {
            entry.TextChanged -= OnTextChanged;
            base.OnDetachingFrom(entry);
        }

        void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // Setting Text raises TextChanged again, but the shorter text fails the length test,
            // so it stops there; with MaxLength left at 0, any typed text is cleared.
            if (e.NewTextValue != null && e.NewTextValue.Length > MaxLength)
                ((Entry)sender).Text = e.NewTextValue.Substring(0, MaxLength);
        }
    }
}
