// Stands in for DLToolkit.Forms.Controls.FlowListView: a ListView that shows FlowItemsSource in
// rows of FlowColumnCount, each column made from FlowColumnTemplate; tapping one raises FlowItemTapped.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms;

namespace DLToolkit.Forms.Controls
{
    /// <summary>
    /// Lays FlowItemsSource out as a grid: BuildRows cuts the items into lists of FlowColumnCount
    /// (a count of zero or less counts as 1) and sets them as the ListView's ItemsSource, and it
    /// runs again whenever the source, the column count, the template or, for a collection that
    /// raises change events, its contents change. Each RowCell turns its row into a Grid of equal
    /// star columns through CreateColumn. CreateColumn picks the template (asking a
    /// DataTemplateSelector per item), falls back to a Label with the item's text, and adds a tap
    /// that raises FlowItemTapped with that item.
    /// </summary>
    public class FlowListView : ListView
    {
        public static readonly BindableProperty FlowItemsSourceProperty =
            BindableProperty.Create(nameof(FlowItemsSource), typeof(IList), typeof(FlowListView), null, propertyChanged: ItemsChanged);
        public static readonly BindableProperty FlowColumnCountProperty =
            BindableProperty.Create(nameof(FlowColumnCount), typeof(int), typeof(FlowListView), 1, propertyChanged: (b, o, n) => ((FlowListView)b).BuildRows());
        public static readonly BindableProperty FlowColumnTemplateProperty =
            BindableProperty.Create(nameof(FlowColumnTemplate), typeof(DataTemplate), typeof(FlowListView), null, propertyChanged: (b, o, n) => ((FlowListView)b).BuildRows());

        public FlowListView() : base(ListViewCachingStrategy.RetainElement)
        {
            SelectionMode = ListViewSelectionMode.None;
            ItemTemplate = new DataTemplate(() => new RowCell(this));
        }

        public IList FlowItemsSource { get => (IList)GetValue(FlowItemsSourceProperty); set => SetValue(FlowItemsSourceProperty, value); }
        public int FlowColumnCount { get => (int)GetValue(FlowColumnCountProperty); set => SetValue(FlowColumnCountProperty, value); }
        public DataTemplate FlowColumnTemplate { get => (DataTemplate)GetValue(FlowColumnTemplateProperty); set => SetValue(FlowColumnTemplateProperty, value); }

        public event EventHandler<ItemTappedEventArgs> FlowItemTapped;

        static void ItemsChanged(BindableObject b, object oldValue, object newValue)
        {
            var list = (FlowListView)b;
            if (oldValue is INotifyCollectionChanged o) o.CollectionChanged -= list.OnItemsChanged;
            if (newValue is INotifyCollectionChanged n) n.CollectionChanged += list.OnItemsChanged;
            list.BuildRows();
        }

        void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e) => BuildRows();

        void BuildRows()
        {
            int columns = FlowColumnCount <= 0 ? 1 : FlowColumnCount;
            var items = FlowItemsSource?.Cast<object>().ToList() ?? new List<object>();
            var rows = new List<List<object>>();
            for (int i = 0; i < items.Count; i += columns)
                rows.Add(items.Skip(i).Take(columns).ToList());
            ItemsSource = rows;
        }

        View CreateColumn(object item)
        {
            var template = FlowColumnTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, this) : FlowColumnTemplate;
            var content = template?.CreateContent();
            var view = content as View ?? (content as ViewCell)?.View ?? new Label { Text = item?.ToString() };
            view.BindingContext = item;
            var tap = new TapGestureRecognizer();
            tap.Tapped += (s, e) => FlowItemTapped?.Invoke(this, new ItemTappedEventArgs(null, item));
            view.GestureRecognizers.Add(tap);
            return view;
        }

        sealed class RowCell : ViewCell
        {
            readonly FlowListView list;
            public RowCell(FlowListView list) { this.list = list; }

            protected override void OnBindingContextChanged()
            {
                base.OnBindingContextChanged();
                var row = new Grid { ColumnSpacing = 0 };
                int column = 0;
                foreach (var item in (BindingContext as IEnumerable)?.Cast<object>() ?? Enumerable.Empty<object>())
                {
                    row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                    row.Children.Add(list.CreateColumn(item), column++, 0);
                }
                View = row;
            }
        }
    }
}
