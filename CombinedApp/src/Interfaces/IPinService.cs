namespace CombinedApp.Interfaces;

/// <summary>
/// Checks PINs stored for an organisation's medical devices.
/// </summary>
public interface IPinService
{
    /// <summary>
    /// Cycle through the medical device pins for an MO and check wheather the pin exits
    /// </summary>
    /// <param name="shortCode"></param>
    /// <returns>
    /// True if pin exists, otherwise false
    /// </returns>
    bool CheckMedicalDevicePin(string shortCode);
}
