/*
 * Splits a list into two sections: the current MO and all others.
 */
namespace CombinedApp.Helpers;

public enum ListSection
{
	CurrentMo,
	Others
}
