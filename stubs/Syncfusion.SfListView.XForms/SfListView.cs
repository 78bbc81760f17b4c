// Stand-in for Syncfusion SfListView (Syncfusion.SfListView.XForms): a plain Xamarin.Forms view that keeps the list's items, selection, swipe and drag state, raises its events and commands, and realises an item's row or swipe view from its templates.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace Syncfusion.ListView.XForms
{
    public enum SelectionMode { None, Single, SingleDeselect, Multiple }

    [Flags]
    public enum DragStartMode { None = 0, OnHold = 1, OnDragIndicator = 2 }

    public enum AutoFitMode { None, Height, DynamicHeight }

    public enum DragAction { Start, Dragging, Drop }

    public class ItemTappedEventArgs : EventArgs
    {
        public object ItemData { get; set; }
    }

    public class ItemDraggingEventArgs : EventArgs
    {
        public DragAction Action { get; set; }
        public object ItemData { get; set; }
        public int OldIndex { get; set; }
        public int NewIndex { get; set; }
    }

    public class ItemSelectionChangedEventArgs : EventArgs
    {
        public IList<object> AddedItems { get; set; } = new List<object>();
        public IList<object> RemovedItems { get; set; } = new List<object>();
    }

    /// <summary>Arranges the items; the list view takes one through LayoutManager.</summary>
    public abstract class LayoutBase : BindableObject
    {
    }

    /// <summary>Items one below the other.</summary>
    public class LinearLayout : LayoutBase
    {
    }

    /// <summary>The handle inside an item template that starts a drag of its item.</summary>
    public class DragIndicatorView : ContentView
    {
        public SfListView ListView { get; set; }
    }

    public class SfListView : View
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(SfListView));
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(SfListView));
        public static readonly BindableProperty SelectedItemTemplateProperty = BindableProperty.Create(nameof(SelectedItemTemplate), typeof(DataTemplate), typeof(SfListView));
        public static readonly BindableProperty RightSwipeTemplateProperty = BindableProperty.Create(nameof(RightSwipeTemplate), typeof(DataTemplate), typeof(SfListView));
        public static readonly BindableProperty SelectionModeProperty = BindableProperty.Create(nameof(SelectionMode), typeof(SelectionMode), typeof(SfListView), SelectionMode.Single);
        public static readonly BindableProperty DragStartModeProperty = BindableProperty.Create(nameof(DragStartMode), typeof(DragStartMode), typeof(SfListView), DragStartMode.None);
        public static readonly BindableProperty AutoFitModeProperty = BindableProperty.Create(nameof(AutoFitMode), typeof(AutoFitMode), typeof(SfListView), AutoFitMode.None);
        public static readonly BindableProperty AllowSwipingProperty = BindableProperty.Create(nameof(AllowSwiping), typeof(bool), typeof(SfListView), false);
        public static readonly BindableProperty SwipeOffsetProperty = BindableProperty.Create(nameof(SwipeOffset), typeof(double), typeof(SfListView), 100d);
        public static readonly BindableProperty SwipeThresholdProperty = BindableProperty.Create(nameof(SwipeThreshold), typeof(double), typeof(SfListView), 0d);
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SfListView), null, BindingMode.TwoWay);
        public static readonly BindableProperty SelectedItemsProperty = BindableProperty.Create(nameof(SelectedItems), typeof(ObservableCollection<object>), typeof(SfListView), null, defaultValueCreator: b => new ObservableCollection<object>());
        public static readonly BindableProperty SelectionChangedCommandProperty = BindableProperty.Create(nameof(SelectionChangedCommand), typeof(ICommand), typeof(SfListView));
        public static readonly BindableProperty TapCommandProperty = BindableProperty.Create(nameof(TapCommand), typeof(ICommand), typeof(SfListView));
        public static readonly BindableProperty LayoutManagerProperty = BindableProperty.Create(nameof(LayoutManager), typeof(LayoutBase), typeof(SfListView), null, defaultValueCreator: b => new LinearLayout());

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        public DataTemplate SelectedItemTemplate { get => (DataTemplate)GetValue(SelectedItemTemplateProperty); set => SetValue(SelectedItemTemplateProperty, value); }
        public DataTemplate RightSwipeTemplate { get => (DataTemplate)GetValue(RightSwipeTemplateProperty); set => SetValue(RightSwipeTemplateProperty, value); }
        public SelectionMode SelectionMode { get => (SelectionMode)GetValue(SelectionModeProperty); set => SetValue(SelectionModeProperty, value); }
        public DragStartMode DragStartMode { get => (DragStartMode)GetValue(DragStartModeProperty); set => SetValue(DragStartModeProperty, value); }
        public AutoFitMode AutoFitMode { get => (AutoFitMode)GetValue(AutoFitModeProperty); set => SetValue(AutoFitModeProperty, value); }
        public bool AllowSwiping { get => (bool)GetValue(AllowSwipingProperty); set => SetValue(AllowSwipingProperty, value); }
        public double SwipeOffset { get => (double)GetValue(SwipeOffsetProperty); set => SetValue(SwipeOffsetProperty, value); }
        public double SwipeThreshold { get => (double)GetValue(SwipeThresholdProperty); set => SetValue(SwipeThresholdProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public ObservableCollection<object> SelectedItems { get => (ObservableCollection<object>)GetValue(SelectedItemsProperty); set => SetValue(SelectedItemsProperty, value); }
        public ICommand SelectionChangedCommand { get => (ICommand)GetValue(SelectionChangedCommandProperty); set => SetValue(SelectionChangedCommandProperty, value); }
        public ICommand TapCommand { get => (ICommand)GetValue(TapCommandProperty); set => SetValue(TapCommandProperty, value); }
        public LayoutBase LayoutManager { get => (LayoutBase)GetValue(LayoutManagerProperty); set => SetValue(LayoutManagerProperty, value); }

        public event EventHandler<ItemTappedEventArgs> ItemTapped;
        public event EventHandler<ItemDraggingEventArgs> ItemDragging;
        public event EventHandler<ItemSelectionChangedEventArgs> SelectionChanged;

        /// <summary>The item whose swipe view is open, or null.</summary>
        public object SwipedItem { get; private set; }

        /// <summary>Closes the open swipe view.</summary>
        public void ResetSwipe(bool canAnimate = true)
        {
            SwipedItem = null;
        }

        // No screen here takes a finger, so the three gestures below are started by these
        // methods (a test or a host calls them); they do what the touch would.

        /// <summary>A tap on an item: raises ItemTapped and TapCommand, then selects per SelectionMode.</summary>
        public void TapItem(object item)
        {
            if (!IsEnabled) return;
            var args = new ItemTappedEventArgs { ItemData = item };
            ItemTapped?.Invoke(this, args);
            if (TapCommand?.CanExecute(args) == true) TapCommand.Execute(args);

            var selected = SelectedItems;
            if (SelectionMode == SelectionMode.None || selected == null) return;
            var change = new ItemSelectionChangedEventArgs();
            if (selected.Contains(item))
            {
                if (SelectionMode == SelectionMode.Single) return;
                selected.Remove(item);
                change.RemovedItems.Add(item);
            }
            else
            {
                if (SelectionMode != SelectionMode.Multiple)
                {
                    foreach (var old in selected.ToList()) { selected.Remove(old); change.RemovedItems.Add(old); }
                }
                selected.Add(item);
                change.AddedItems.Add(item);
            }
            SelectedItem = selected.LastOrDefault();
            SelectionChanged?.Invoke(this, change);
            if (SelectionChangedCommand?.CanExecute(change) == true) SelectionChangedCommand.Execute(change);
        }

        /// <summary>A drag of the item at oldIndex dropped at newIndex: raises ItemDragging for the start and the drop.</summary>
        public void DragItem(int oldIndex, int newIndex)
        {
            if (!IsEnabled || DragStartMode == DragStartMode.None) return;
            var item = ItemsSource?.Cast<object>().ElementAtOrDefault(oldIndex);
            ItemDragging?.Invoke(this, new ItemDraggingEventArgs { Action = DragAction.Start, ItemData = item, OldIndex = oldIndex, NewIndex = oldIndex });
            ItemDragging?.Invoke(this, new ItemDraggingEventArgs { Action = DragAction.Drop, ItemData = item, OldIndex = oldIndex, NewIndex = newIndex });
        }

        /// <summary>A swipe on an item: opens its swipe view (RightSwipeTemplate bound to the item) when swiping is allowed.</summary>
        public View SwipeItem(object item)
        {
            if (!IsEnabled || !AllowSwiping) return null;
            SwipedItem = item;
            return Realise(RightSwipeTemplate, item);
        }

        /// <summary>The row the list realises for an item: ItemTemplate (or a selector's choice), SelectedItemTemplate once selected.</summary>
        public View ItemView(object item) => Realise(SelectedItems.Contains(item) && SelectedItemTemplate != null ? SelectedItemTemplate : ItemTemplate, item);

        View Realise(DataTemplate template, object item)
        {
            var content = (BindableObject)(template is DataTemplateSelector selector ? selector.SelectTemplate(item, this) : template).CreateContent();
            content.BindingContext = item;
            return content as View ?? ((ViewCell)content).View;
        }
    }
}

namespace Syncfusion.SfListView.XForms
{
    // The code imports this namespace but uses nothing in it; this type makes the namespace exist.
    public static class NamespaceMarker { }
}

namespace Syncfusion.ListView.XForms.Internals.Events
{
    // The code imports this namespace but uses nothing in it; this type makes the namespace exist.
    public static class NamespaceMarker { }
}
