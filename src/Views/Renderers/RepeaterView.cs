/*
 * Keeps a FlexLayout's children in step with a bound collection. Setting ItemsSource moves the
 * change subscription from the old collection to the new one. A new ItemsSource, a new
 * ItemTemplate and every collection change all call Populate, which removes every child and builds
 * all of them again. Each built view is reported through ItemAdded right after it joins the
 * children.
 */
using System.Collections;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace Zalraria.Views.Renderers
{
    /// <summary>
    /// Lays out one view per item of ItemsSource, made from ItemTemplate with the item as its
    /// BindingContext. The views are direct children, so a template can reach the page's context
    /// through Parent.Parent. Collection changes rebuild the children.
    /// </summary>
    public class RepeaterView : FlexLayout
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(RepeaterView),
            propertyChanged: (b, o, n) => ((RepeaterView)b).OnItemsSourceChanged(o as IEnumerable, n as IEnumerable));
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(RepeaterView),
            propertyChanged: (b, o, n) => ((RepeaterView)b).Populate());

        public event RepeaterViewItemAddedEventHandler ItemAdded;

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate)GetValue(ItemTemplateProperty); }
            set { SetValue(ItemTemplateProperty, value); }
        }

        void OnItemsSourceChanged(IEnumerable oldItems, IEnumerable newItems)
        {
            // Unsubscribing here stops a replaced collection from still rebuilding this layout
            // when it later changes.
            if (oldItems is INotifyCollectionChanged oldCollection)
                oldCollection.CollectionChanged -= OnCollectionChanged;
            if (newItems is INotifyCollectionChanged newCollection)
                newCollection.CollectionChanged += OnCollectionChanged;
            Populate();
        }

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Populate();
        }

        void Populate()
        {
            // Children are cleared before the null checks, so setting ItemsSource or ItemTemplate
            // to null empties the layout. Even a single added item rebuilds every view.
            Children.Clear();
            if (ItemsSource == null || ItemTemplate == null)
                return;

            foreach (var item in ItemsSource)
            {
                // A DataTemplateSelector picks the template per item. Content that is a ViewCell
                // gives its View. Content that is neither is skipped, with no child and no
                // ItemAdded.
                var template = ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, this) : ItemTemplate;
                var content = template.CreateContent();
                var view = content as View ?? (content as ViewCell)?.View;
                if (view == null)
                    continue;

                view.BindingContext = item;
                Children.Add(view);
                ItemAdded?.Invoke(this, new RepeaterViewItemAddedEventArgs(view, item));
            }
        }
    }
}
