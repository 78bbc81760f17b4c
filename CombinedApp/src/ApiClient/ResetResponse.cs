namespace CombinedApp.ApiClient
{
    /// <summary>
    /// Answer of Reset; nothing in the app reads its contents.
    /// </summary>
    public class ResetResponse
    {
    }
}
