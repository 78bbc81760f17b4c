/*
 * Starts a Google login that reports a user and an optional string through a callback.
 */
using CombinedApp.Models;

namespace CombinedApp.Interfaces;

public interface IGoogleManager
{
    void Login( Action<GoogleUser, string?> OnLoginComplete );
    void Logout();
}
