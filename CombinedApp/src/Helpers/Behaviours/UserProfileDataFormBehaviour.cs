/*
 * Behavior that wires the user-profile page's SfDataForm so three id fields edit through pickers.
 * When attached, it takes the page's view model, swaps in the themed layout manager and registers
 * picker editors for ProfessionId, GradeId and PracticeAreaId. As the form auto-generates each
 * item, the handler fills those pickers from the matching option lists on the view model, showing
 * each option's Title and storing its Id.
 */
using CombinedApp.Helpers.DataForm;
using CombinedApp.ViewModels;
using Syncfusion.XForms.DataForm;
using Xamarin.Forms;

namespace CombinedApp.Helpers.Behaviours
{
    public class UserProfileDataFormBehaviour : Behavior<ContentPage>
    {
        SfDataForm DataForm;
        private EditUserProfilePageViewModel _viewModel;

        /// <summary>
        /// Precondition: the page's BindingContext must already be an EditUserProfilePageViewModel
        /// and the page must hold an SfDataForm named DataForm; otherwise the field lookups below
        /// are null.
        /// </summary>
        protected override void OnAttachedTo(ContentPage bindable)
        {
            base.OnAttachedTo(bindable);

            _viewModel = bindable.BindingContext as EditUserProfilePageViewModel;
            
            DataForm = bindable.FindByName<SfDataForm>("DataForm");
            // The layout manager, the handler and the editors are set up here, before the form
            // generates its items.
            DataForm.LayoutManager = new DataFormLayoutManagerExt(DataForm);
            DataForm.AutoGeneratingDataFormItem += DataForm_AutoGeneratingDataFormItem;
            // Registering Picker for these names is what makes their generated items
            // DataFormPickerItem, which the handler's casts depend on.
            DataForm.RegisterEditor("ProfessionId", "Picker");
            DataForm.RegisterEditor("GradeId", "Picker");
            DataForm.RegisterEditor("PracticeAreaId", "Picker");
        }

        
        /// <summary>
        /// Runs once per generated item; items with other names pass through unchanged.
        /// </summary>
        void DataForm_AutoGeneratingDataFormItem(object sender, AutoGeneratingDataFormItemEventArgs e)
        {
            if (e.DataFormItem != null && e.DataFormItem.Name == "ProfessionId")
            {
                (e.DataFormItem as DataFormPickerItem).DisplayMemberPath = nameof(LookupOption.Title);
                (e.DataFormItem as DataFormPickerItem).ValueMemberPath = nameof(LookupOption.Id);
                (e.DataFormItem as DataFormPickerItem).ItemsSource = _viewModel.ProfessionOptions;
            }

            if (e.DataFormItem != null && e.DataFormItem.Name == "GradeId")
            {
                (e.DataFormItem as DataFormPickerItem).DisplayMemberPath = nameof(LookupOption.Title);
                (e.DataFormItem as DataFormPickerItem).ValueMemberPath = nameof(LookupOption.Id);
                (e.DataFormItem as DataFormPickerItem).ItemsSource = _viewModel.GradeOptions;
            }

            if (e.DataFormItem != null && e.DataFormItem.Name == "PracticeAreaId")
            {
                (e.DataFormItem as DataFormPickerItem).DisplayMemberPath = nameof(LookupOption.Title);
                (e.DataFormItem as DataFormPickerItem).ValueMemberPath = nameof(LookupOption.Id);
                (e.DataFormItem as DataFormPickerItem).ItemsSource = _viewModel.PracticeAreaOptions;
            }
        }
    }
}
