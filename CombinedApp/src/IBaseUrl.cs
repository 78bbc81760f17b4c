/*
 * Supplies a base URL as a string, which each platform implementation provides.
 */
namespace CombinedApp;

public interface IBaseUrl
{
    string Get();
}
