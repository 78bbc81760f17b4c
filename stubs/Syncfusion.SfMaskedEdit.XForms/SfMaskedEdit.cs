// Stand-in for Syncfusion SfMaskedEdit (Syncfusion.SfMaskedEdit.XForms): the XAML only declares this namespace, so the control is a bare Entry.
using Xamarin.Forms;

namespace Syncfusion.XForms.MaskedEdit
{
    public class SfMaskedEdit : Entry
    {
    }
}
