using System.Linq;
using System.Text;
using Xamarin.Forms;
using Zalraria.Controls;

namespace Zalraria.Behaviors
{
    /// <summary>
    /// Formats an entry's text to Mask as the person types: each X takes the next typed character,
    /// any other mask character is a separator that is added once a character follows it
    /// ("XXXX-XXXX-XXXX-XXXX", "XX/XX"). Typed characters past the mask are dropped. On a
    /// BorderlessEntry, TextWithoutMask gets the text without separators.
    /// </summary>
    public class MaskedEntry : Behavior<Entry>
    {
        public string Mask { get; set; }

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
            var entry = (Entry)sender;
            if (string.IsNullOrEmpty(Mask) || e.NewTextValue == null)
                return;

            var separators = Mask.Where(c => c != 'X').ToArray();
            var raw = new string(e.NewTextValue.Where(c => !separators.Contains(c)).ToArray());

            var masked = new StringBuilder();
            var next = 0;
            foreach (var m in Mask)
            {
                if (next >= raw.Length)
                    break;
                masked.Append(m == 'X' ? raw[next++] : m);
            }

            if (entry is BorderlessEntry borderless)
                borderless.TextWithoutMask = raw.Substring(0, next);
            if (entry.Text != masked.ToString())
                entry.Text = masked.ToString();
        }
    }
}
