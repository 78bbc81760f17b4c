/*
 * Names glyphs of a second icon font as single Private Use Area characters. Some code points match
 * FontIcon's, so the rendering font decides which icon appears.
 */
namespace CombinedApp.Helpers;

public static class MgIcons
{
    public const string Guidelines = "\ue801";
    public const string User = "\ue811";
    public const string Refresh = "\ue815";
    public const string Calculator = "\ue802";
    public const string TickCircled = "\ue804";
    public const string Download = "\ue806";
    public const string Info = "\ue808";
    public const string List = "\uf009";
    public const string Message = "\ue80a";
    public const string Drug = "\ue812";
    public const string Note = "\ue813";
    public const string Wrench = "\ue810";
    public const string RefreshCircled = "\ue814";
    public const string PlusCircled = "\uF011";
}
