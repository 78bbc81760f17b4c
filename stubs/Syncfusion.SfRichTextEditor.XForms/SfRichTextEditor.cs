// Stand-in for Syncfusion SfRichTextEditor (Syncfusion.SfRichTextEditor.XForms): a plain Xamarin.Forms view holding the editor's text; GetHtmlString returns that content as HTML.
using System;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace Syncfusion.XForms.RichTextEditor
{
    [Flags]
    public enum ToolbarOptions
    {
        None = 0, Bold = 1, Italic = 2, Underline = 4, FontSize = 8, FontColor = 16,
        NumberList = 32, BulletList = 64, Alignment = 128, Undo = 256, Redo = 512
    }

    public class SfRichTextEditor : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(SfRichTextEditor), null, BindingMode.TwoWay);
        public static readonly BindableProperty PlaceHolderProperty = BindableProperty.Create(nameof(PlaceHolder), typeof(string), typeof(SfRichTextEditor));
        public static readonly BindableProperty ToolbarOptionsProperty = BindableProperty.Create(nameof(ToolbarOptions), typeof(ToolbarOptions), typeof(SfRichTextEditor),
            ToolbarOptions.Bold | ToolbarOptions.Italic | ToolbarOptions.Underline | ToolbarOptions.FontSize | ToolbarOptions.FontColor | ToolbarOptions.NumberList | ToolbarOptions.BulletList | ToolbarOptions.Alignment | ToolbarOptions.Undo | ToolbarOptions.Redo);

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public string PlaceHolder { get => (string)GetValue(PlaceHolderProperty); set => SetValue(PlaceHolderProperty, value); }
        /// <summary>
        /// In this stub the value is only stored and nothing reads it, whereas Syncfusion's editor
        /// uses it to choose which buttons its formatting toolbar shows.
        /// </summary>
        public ToolbarOptions ToolbarOptions { get => (ToolbarOptions)GetValue(ToolbarOptionsProperty); set => SetValue(ToolbarOptionsProperty, value); }

        static readonly Regex Markup = new Regex(@"<\s*/?\s*[a-zA-Z][^>]*>");

        /// <summary>The content as HTML: content that already holds markup is returned as it is,
        /// plain text is encoded with one paragraph per line.</summary>
        public string GetHtmlString()
        {
            var text = Text ?? string.Empty;
            if (Markup.IsMatch(text)) return text;
            var lines = text.Replace("\r\n", "\n").Split('\n');
            return string.Concat(lines.Select(l => "<p>" + (l.Length == 0 ? "<br>" : WebUtility.HtmlEncode(l)) + "</p>"));
        }
    }
}
