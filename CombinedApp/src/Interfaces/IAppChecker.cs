/*
 * Reports whether an app handling the given URL scheme is installed on the device.
 */
namespace CombinedApp.Interfaces;

public interface IAppChecker
{
    bool IsAppInstalled( string appScheme );
}
