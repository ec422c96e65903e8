/*
 * Shows one item at a time from the bound Items (image, title, content) as a carousel, with a row
 * of round dots in the Indicators grid. When the binding context changes and Items has entries,
 * CreateIndicators builds one dot per item and shows item 0. Left swipes and taps advance,
 * wrapping from the last item to the first. Right swipes go back and stop at the first item.
 * _currentIndex holds the shown item and is used as the index into both Items and the dots.
 */
using Xamarin.Forms.Xaml;
using Xamarin.Forms;
using System.Collections.ObjectModel;
using Zalraria.ViewModels;

namespace Zalraria.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomeView : ContentPage
    {
        public ObservableCollection<HomeViewModel.HomeViewItem> Items
        {
            get { return (ObservableCollection<HomeViewModel.HomeViewItem>)GetValue(ItemsProperty); }
            set { SetValue(ItemsProperty, value); }
        }

        public static readonly BindableProperty ItemsProperty = BindableProperty.Create(
            nameof(Items),
            typeof(ObservableCollection<HomeViewModel.HomeViewItem>),
            typeof(HomeView)
        );

        /// <summary>
        /// Every dot starts with the inactive colour; only the dot of the shown item gets
        /// Indicator_Active.
        /// </summary>
        private Color Indicator_Inactive = Color.FromHex("#8BDAE5");
        private Color Indicator_Active = Color.FromHex("#FFFFFF");

        private int _currentIndex;

        public HomeView()
        {
            InitializeComponent();
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(this, true);
            _currentIndex = 0;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // With no items, the indicators are left untouched.
            if (Items.Count > 0)
            {
                CreateIndicators();
            }
        }

        void CreateIndicators()
        {
            // Columns and dots are cleared first, so a later binding context change rebuilds the
            // row instead of adding a second set.
            Indicators.ColumnDefinitions.Clear();

            for (int index = 0; index < Items.Count; index++)
            {
                Indicators.ColumnDefinitions.Add(new ColumnDefinition
                {
                    Width = new GridLength(1, GridUnitType.Star)
                });
            }

            Indicators.Children.Clear();

            for (int index = 0; index < Items.Count; index++)
            {
                // Dot index goes in column index, row 0, so Indicators.Children[index] pairs with
                // Items[index], which ActivateItem relies on.
                Indicators.Children.Add(new BoxView
                {
                    WidthRequest = 10,
                    HeightRequest = 10,
                    CornerRadius = 5,
                    BackgroundColor = Indicator_Inactive
                }, index, 0);
            }

            // No inactive index is passed here because all dots are already inactive.
            _currentIndex = 0;
            ActivateItem(_currentIndex);
        }

        void Handle_Swiped(object sender, SwipedEventArgs e)
        {
            switch (e.Direction)
            {
                case SwipeDirection.Right:
                    OnPrevItem();
                    break;
                case SwipeDirection.Left:
                    OnNextItem();
                    break;
            }
        }

        void Handle_Tapped(object sender, System.EventArgs e)
        {
            OnNextItem();
        }

        void OnNextItem()
        {
            if (_currentIndex < 0 || _currentIndex > Items.Count - 1)
            {
                return;
            }

            int nextIndex = 0;
            int prevIndex = _currentIndex;

            // With 3 items at index 2, nextIndex stays 0 and _currentIndex becomes -1, and the
            // increment below brings it to 0. Dot 2 is dimmed and dot 0 lit.
            if (_currentIndex == Items.Count - 1)
            {
                // Loop
                _currentIndex = -1;
            }
            else
            {
                nextIndex = _currentIndex + 1;
            }
            // prevIndex was captured before _currentIndex changed, so the old dot can be dimmed.
            ActivateItem(nextIndex, prevIndex);
            _currentIndex++;
        }

        void OnPrevItem()
        {
            // At index 0 a right swipe does nothing; there is no backward wrap.
            if (_currentIndex > 0)
            {
                ActivateItem(_currentIndex - 1, _currentIndex);
                _currentIndex--;
            }
        }

        void ActivateItem(int indexActiveItem, int indexInactiveItem = -1)
        {
            CurrentImage.Source = Items[indexActiveItem].Image;
            CurrenTitle.Text = Items[indexActiveItem].Title;
            CurrentContent.Text = Items[indexActiveItem].Content;

            Indicators.Children[indexActiveItem].BackgroundColor = this.Indicator_Active;
            // -1, the default, means no previous dot needs dimming.
            if (indexInactiveItem > -1)
            {
                Indicators.Children[indexInactiveItem].BackgroundColor = this.Indicator_Inactive;
            }
        }
    }
}
