// Stand-in for Syncfusion SfComboBox (Syncfusion.SfComboBox.XForms): a plain Xamarin.Forms view holding the item list and the selected item; raises SelectionChanged when the selection changes.
using System;
using System.Collections;
using Xamarin.Forms;

namespace Syncfusion.XForms.ComboBox
{
    public class SelectionChangedEventArgs : EventArgs
    {
        public object Value { get; set; }
    }

    /// <summary>
    /// No text field or drop-down list is drawn and nothing filters or opens, so IsDropDownOpen and
    /// the drop-down sizes only hold values; Syncfusion's combo box shows an editable field with a
    /// suggestion list.
    /// </summary>
    public class SfComboBox : View
    {
        public static readonly BindableProperty DataSourceProperty = BindableProperty.Create(nameof(DataSource), typeof(IEnumerable), typeof(SfComboBox));
        public static readonly BindableProperty DisplayMemberPathProperty = BindableProperty.Create(nameof(DisplayMemberPath), typeof(string), typeof(SfComboBox));
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SfComboBox), null, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((SfComboBox)b).SelectionChanged?.Invoke(b, new SelectionChangedEventArgs { Value = n }));
        public static readonly BindableProperty WatermarkProperty = BindableProperty.Create(nameof(Watermark), typeof(string), typeof(SfComboBox));
        public static readonly BindableProperty NoResultsFoundTextProperty = BindableProperty.Create(nameof(NoResultsFoundText), typeof(string), typeof(SfComboBox));
        public static readonly BindableProperty ShowSuggestionsOnFocusProperty = BindableProperty.Create(nameof(ShowSuggestionsOnFocus), typeof(bool), typeof(SfComboBox), false);
        public static readonly BindableProperty DropDownItemHeightProperty = BindableProperty.Create(nameof(DropDownItemHeight), typeof(double), typeof(SfComboBox), 50d);
        public static readonly BindableProperty DropDownCornerRadiusProperty = BindableProperty.Create(nameof(DropDownCornerRadius), typeof(double), typeof(SfComboBox), 0d);
        public static readonly BindableProperty MaximumDropDownHeightProperty = BindableProperty.Create(nameof(MaximumDropDownHeight), typeof(double), typeof(SfComboBox), 400d);
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(SfComboBox), Color.Default);
        public static readonly BindableProperty IsDropDownOpenProperty = BindableProperty.Create(nameof(IsDropDownOpen), typeof(bool), typeof(SfComboBox), false, BindingMode.TwoWay);

        public IEnumerable DataSource { get => (IEnumerable)GetValue(DataSourceProperty); set => SetValue(DataSourceProperty, value); }
        public string DisplayMemberPath { get => (string)GetValue(DisplayMemberPathProperty); set => SetValue(DisplayMemberPathProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public string Watermark { get => (string)GetValue(WatermarkProperty); set => SetValue(WatermarkProperty, value); }
        public string NoResultsFoundText { get => (string)GetValue(NoResultsFoundTextProperty); set => SetValue(NoResultsFoundTextProperty, value); }
        public bool ShowSuggestionsOnFocus { get => (bool)GetValue(ShowSuggestionsOnFocusProperty); set => SetValue(ShowSuggestionsOnFocusProperty, value); }
        public double DropDownItemHeight { get => (double)GetValue(DropDownItemHeightProperty); set => SetValue(DropDownItemHeightProperty, value); }
        public double DropDownCornerRadius { get => (double)GetValue(DropDownCornerRadiusProperty); set => SetValue(DropDownCornerRadiusProperty, value); }
        public double MaximumDropDownHeight { get => (double)GetValue(MaximumDropDownHeightProperty); set => SetValue(MaximumDropDownHeightProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public bool IsDropDownOpen { get => (bool)GetValue(IsDropDownOpenProperty); set => SetValue(IsDropDownOpenProperty, value); }

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;
    }
}
