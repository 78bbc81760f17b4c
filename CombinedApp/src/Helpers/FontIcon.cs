namespace CombinedApp.Helpers;

/// <summary>
/// Glyph code points in a custom icon font; each value only renders correctly with the font that
/// defines it.
/// </summary>
public static class FontIcon
{
    /// <summary>
    /// Values are Unicode private-use characters, so they display as icons only when this font is
    /// applied.
    /// </summary>
    public const string Settings = "\ue800";
    public const string ReplyAll = "\ue801";
    public const string Forward = "\ue802";
    public const string Reply = "\ue803";
    public const string Wrench = "\ue804";
    public const string Bookmark = "\ue805";
    public const string Export = "\ue806";
    public const string Search = "\ue807";
    public const string InfoCircled = "\ue808";
    public const string Location = "\ue809";
    public const string Download = "\ue80A";
    public const string Edit = "\ue80B";
    public const string Like = "\ue80C";
    public const string Home = "\ue80D";
    public const string Refresh = "\ue80E";
    public const string Ok = "\ue80F";
    public const string OkCircled = "\ue810";
    public const string Cancel = "\ue811";
    public const string CancelCircled = "\ue812";
    public const string Plus = "\ue813";
    public const string PlusCircled = "\ue814";
    public const string Minus = "\ue815";
    public const string MinusCircled = "\ue816";
    public const string Comment = "\ue817";
    public const string Login = "\ue818";
    public const string Logout = "\ue819";
    public const string BinEmpty = "\ue81A";
    public const string ArrowLeft = "\ue81B";
    public const string ArrowRight = "\ue81C";
    public const string Pill = "\ue81D";
    public const string Calculator = "\ue81E";
    /// <summary>
    /// Codes are not listed in numeric order; Select sits between Calculator and Guide, so check
    /// for duplicates before adding a code.
    /// </summary>
    public const string Guide = "\ue820";
    public const string GuideRenrelia = "\ue821";
    public const string Select = "\ue81F";
    public const string Swap = "\ue822";
    public const string LockClosed = "\ue823";
    /// <summary>
    /// This second block uses a separate range of code points in the same font.
    /// </summary>
    public const string BookmarkEmpty = "\uf097";
    public const string Menu = "\uf0c9";
    public const string ListBullet = "\uf0ca";
    public const string Direction = "\uf124";
    public const string Info = "\uf129";
    public const string LikeSolid = "\uf164";
    public const string DocEmpty = "\uf0f6";
    public const string DocSolid = "\uf15c";
    public const string Sliders = "\uf1de";
    public const string Share = "\uf1e0";
    public const string BinSolid = "\uf1f8";
    public const string Wifi = "\uf1eb";
    public const string Note = "\uf249";
    public const string Commenting = "\uf27a";
    public const string QuestionCircled = "\uf29c";
    public const string UserCircledSolid = "\uf2bd";
    public const string UserCircledEmpty = "\uf2be";
    public const string LockOpen = "\uf13e";
}
