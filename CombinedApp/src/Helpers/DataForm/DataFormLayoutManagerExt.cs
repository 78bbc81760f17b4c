/*
 * Data form layout manager that colours labels and editors from the app's resource dictionary.
 */
using Syncfusion.XForms.DataForm;
using Xamarin.Forms;


namespace CombinedApp.Helpers.DataForm
{
    public class DataFormLayoutManagerExt : DataFormLayoutManager
    {
        public DataFormLayoutManagerExt(SfDataForm dataForm) : base(dataForm)
        {
        }

        protected override View GenerateViewForLabel(DataFormItem dataFormItem)
        {
            var v = base.GenerateViewForLabel(dataFormItem);
            // Application resources must define DisplayBgColor and FgTextColor as Color values.
            if (v is Label)
            {
                (v as Label).BackgroundColor = (Color)Application.Current.Resources["DisplayBgColor"];
                (v as Label).TextColor = (Color)Application.Current.Resources["FgTextColor"];
            }
            return v;
        }

        /// <summary>
        /// Only Entry and Picker editors get the text colour; other editor types keep their default
        /// look.
        /// </summary>
        protected override void OnEditorCreated(DataFormItem dataFormItem, View editor)
        {
            if (editor is Entry)
            {
                (editor as Entry).TextColor = (Color)Application.Current.Resources["FgTextColor"];
            }

            if (editor is Picker)
            {
                (editor as Picker).TextColor = (Color)Application.Current.Resources["FgTextColor"];
            }
        }
   }
}
