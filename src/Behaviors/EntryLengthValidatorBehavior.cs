/*
 * Keeps an Entry's text within MaxLength by handling TextChanged from attach until detach.
 */
using Xamarin.Forms;

namespace Zalraria.Behaviors
{
    /// <summary>
    /// Cuts the entry's text back to MaxLength characters whenever it grows past it.
    /// </summary>
    public class EntryLengthValidatorBehavior : Behavior<Entry>
    {
        public int MaxLength { get; set; }

        protected override void OnAttachedTo(Entry bindable)
        {
            base.OnAttachedTo(bindable);
            bindable.TextChanged += OnTextChanged;
        }

        protected override void OnDetachingFrom(Entry bindable)
        {
            bindable.TextChanged -= OnTextChanged;
            base.OnDetachingFrom(bindable);
        }

        void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            var text = e.NewTextValue;
            // Setting Text raises TextChanged again, but the new value fits, so the second pass
            // changes nothing; with MaxLength 5, "abcdefg" becomes "abcde".
            if (text != null && text.Length > MaxLength)
                ((Entry)sender).Text = text.Substring(0, MaxLength);
        }
    }
}
