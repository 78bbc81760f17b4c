namespace CombinedApp.ApiClient
{
    /// <summary>
    /// An entry of ListOfCentres; nothing in the app reads its contents.
    /// </summary>
    public class MoModel
    {
    }
}
