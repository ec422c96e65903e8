/*
 * Renders a single-choice list as a StackLayout of labels, rebuilt from scratch whenever the
 * items, selected index, colour or font size change. Each label carries its own tap recognizer. A
 * tap writes SelectedIndex, which rebuilds the labels so the marker moves, and then raises
 * CheckedChanged.
 */
using System;
using System.Collections;
using Xamarin.Forms;

namespace Zalraria.Controls
{
    /// <summary>
    /// One tappable option per item of ItemsSource, shown as "● text" when selected and "○ text"
    /// otherwise. A tap selects the option and raises CheckedChanged with its index.
    /// </summary>
    public class BindableRadioGroup : StackLayout
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(BindableRadioGroup),
            propertyChanged: (b, o, n) => ((BindableRadioGroup)b).Build());
        /// <summary>
        /// The default of -1 matches no position, so nothing is marked until an option is chosen;
        /// TwoWay lets a tap flow back to the bound view model.
        /// </summary>
        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(BindableRadioGroup), -1, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((BindableRadioGroup)b).Build());
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(BindableRadioGroup), Color.Default,
            propertyChanged: (b, o, n) => ((BindableRadioGroup)b).Build());
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(nameof(FontSize), typeof(double), typeof(BindableRadioGroup), 14d,
            propertyChanged: (b, o, n) => ((BindableRadioGroup)b).Build());

        public event EventHandler<int> CheckedChanged;

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public int SelectedIndex
        {
            get { return (int)GetValue(SelectedIndexProperty); }
            set { SetValue(SelectedIndexProperty, value); }
        }

        public Color TextColor
        {
            get { return (Color)GetValue(TextColorProperty); }
            set { SetValue(TextColorProperty, value); }
        }

        public double FontSize
        {
            get { return (double)GetValue(FontSizeProperty); }
            set { SetValue(FontSizeProperty, value); }
        }

        void Build()
        {
            // Clearing first drops the old labels together with their tap handlers; with a null
            // ItemsSource the group stays empty.
            Children.Clear();
            if (ItemsSource == null)
                return;

            int index = 0;
            foreach (var item in ItemsSource)
            {
                // A per-item copy is needed because the tap lambda captures it; capturing index
                // would give every label the final count. For items "A" and "B" with SelectedIndex
                // 1, the labels read "○ A" and "● B".
                int position = index++;
                var label = new Label
                {
                    Text = $"{(position == SelectedIndex ? "●" : "○")} {item?.ToString().Trim()}",
                    TextColor = TextColor,
                    FontSize = FontSize,
                    VerticalTextAlignment = TextAlignment.Center
                };
                var tap = new TapGestureRecognizer();
                tap.Tapped += (s, e) =>
                {
                    // Tapping the already selected option leaves the property unchanged, so no
                    // rebuild runs, but CheckedChanged still fires.
                    SelectedIndex = position;
                    CheckedChanged?.Invoke(this, position);
                };
                label.GestureRecognizers.Add(tap);
                Children.Add(label);
            }
        }
    }
}
