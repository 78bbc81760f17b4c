/*
 * Hides or shows the on-screen keyboard.
 */
namespace CombinedApp.Interfaces;

public interface IKeyboardManager
{
    void DismissKeyboard();

    void ShowKeyboard();
}
