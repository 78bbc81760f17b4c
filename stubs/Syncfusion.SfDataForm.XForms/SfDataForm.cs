// Stand-in for Syncfusion SfDataForm (Syncfusion.SfDataForm.XForms): a plain Xamarin.Forms ContentView that generates one item per public property of DataObject (raising AutoGeneratingDataFormItem) and lays out a label and a bound editor for each.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Xamarin.Forms;

namespace Syncfusion.XForms.DataForm
{
    public class DataFormItem
    {
        public string Name { get; set; }
        public string LabelText { get; set; }
        public string Editor { get; set; }
        public PropertyInfo PropertyInfo { get; set; }
    }

    public class DataFormPickerItem : DataFormItem
    {
        public IEnumerable ItemsSource { get; set; }
        public string DisplayMemberPath { get; set; }
        public string ValueMemberPath { get; set; }
    }

    public class AutoGeneratingDataFormItemEventArgs : EventArgs
    {
        public DataFormItem DataFormItem { get; set; }
        public bool Cancel { get; set; }
    }

    /// <summary>
    /// Nothing in this stub raises a validating event or checks values, unlike Syncfusion's data
    /// form, which validates its items.
    /// </summary>
    public class ValidatingEventArgs : EventArgs
    {
        public string PropertyName { get; set; }
        public object Value { get; set; }
        public bool IsValid { get; set; } = true;
        public string ErrorMessage { get; set; }
    }

    /// <summary>Builds the label and editor views of a data form's items.</summary>
    public class DataFormLayoutManager
    {
        public DataFormLayoutManager(SfDataForm dataForm)
        {
            DataForm = dataForm;
        }

        protected SfDataForm DataForm { get; }

        protected virtual View GenerateViewForLabel(DataFormItem dataFormItem)
        {
            return new Label { Text = dataFormItem.LabelText ?? dataFormItem.Name };
        }

        /// <summary>Called after the editor of an item is created, before it is shown.</summary>
        protected virtual void OnEditorCreated(DataFormItem dataFormItem, View editor)
        {
        }

        internal View LayoutItems(IEnumerable<DataFormItem> items, object dataObject)
        {
            var stack = new StackLayout();
            foreach (var item in items)
            {
                var editor = CreateEditor(item, dataObject);
                OnEditorCreated(item, editor);
                stack.Children.Add(GenerateViewForLabel(item));
                stack.Children.Add(editor);
            }
            return stack;
        }

        static View CreateEditor(DataFormItem item, object dataObject)
        {
            if (item is DataFormPickerItem pickerItem)
            {
                var options = pickerItem.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
                object ValueOf(object option) => string.IsNullOrEmpty(pickerItem.ValueMemberPath) ? option : option?.GetType().GetProperty(pickerItem.ValueMemberPath)?.GetValue(option);
                var picker = new Picker { ItemsSource = options };
                if (!string.IsNullOrEmpty(pickerItem.DisplayMemberPath)) picker.ItemDisplayBinding = new Binding(pickerItem.DisplayMemberPath);
                var current = item.PropertyInfo.GetValue(dataObject);
                picker.SelectedIndex = options.FindIndex(o => Equals(ValueOf(o), current));
                // The picked option's value (ValueMemberPath) is written back to the property.
                picker.SelectedIndexChanged += (s, e) =>
                {
                    if (picker.SelectedIndex >= 0 && item.PropertyInfo.CanWrite)
                        item.PropertyInfo.SetValue(dataObject, ValueOf(options[picker.SelectedIndex]));
                };
                return picker;
            }
            // Every property without a registered Picker editor gets an Entry, and attributes on
            // the properties are not read; Syncfusion's data form picks editors by property type,
            // such as numeric, date or switch editors, and reads display and validation
            // attributes.
            var entry = new Entry { IsEnabled = item.PropertyInfo.CanWrite };
            entry.SetBinding(Entry.TextProperty, new Binding(item.Name, item.PropertyInfo.CanWrite ? BindingMode.TwoWay : BindingMode.OneWay, source: dataObject));
            return entry;
        }
    }

    public class SfDataForm : ContentView
    {
        public static readonly BindableProperty DataObjectProperty = BindableProperty.Create(nameof(DataObject), typeof(object), typeof(SfDataForm),
            propertyChanged: (b, o, n) => ((SfDataForm)b).RefreshLayout());

        readonly Dictionary<string, string> _editors = new Dictionary<string, string>();
        DataFormLayoutManager _layoutManager;

        public object DataObject { get => GetValue(DataObjectProperty); set => SetValue(DataObjectProperty, value); }

        public DataFormLayoutManager LayoutManager
        {
            get => _layoutManager ??= new DataFormLayoutManager(this);
            set { _layoutManager = value; RefreshLayout(); }
        }

        /// <summary>The items generated for DataObject's properties.</summary>
        public List<DataFormItem> Items { get; } = new List<DataFormItem>();

        public event EventHandler<AutoGeneratingDataFormItemEventArgs> AutoGeneratingDataFormItem;

        /// <summary>Gives the property the named editor ("Picker" makes its item a DataFormPickerItem).</summary>
        public void RegisterEditor(string propertyName, string editor)
        {
            _editors[propertyName] = editor;
            RefreshLayout();
        }

        /// <summary>Generates the items again from DataObject and lays them out.</summary>
        public void RefreshLayout()
        {
            Items.Clear();
            var data = DataObject;
            if (data == null) { Content = null; return; }
            foreach (var property in data.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead && p.GetIndexParameters().Length == 0))
            {
                _editors.TryGetValue(property.Name, out var editor);
                var item = editor == "Picker" ? new DataFormPickerItem() : new DataFormItem();
                item.Name = item.LabelText = property.Name;
                item.Editor = editor ?? "Text";
                item.PropertyInfo = property;
                var args = new AutoGeneratingDataFormItemEventArgs { DataFormItem = item };
                AutoGeneratingDataFormItem?.Invoke(this, args);
                if (!args.Cancel) Items.Add(args.DataFormItem);
            }
            Content = LayoutManager.LayoutItems(Items, data);
        }
    }
}
