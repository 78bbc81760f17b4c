/*
 * Holds the two-letter codes that tell event messages apart by type. An event processor can
 * compare a message's type against these to choose its handling. Each code is unique within this
 * class.
 */
namespace CombinedApp.ImportedDependencies;

public static class EventMessageType
{
	public const string Broadcast = "BR";
	public const string Calculator = "CA";
	public const string CommonFile = "CF";
	public const string Grade = "GR";
	public const string Guide = "GU";
	public const string MedicalOrgFile = "MF";
	public const string MedicalOrg = "MO";
	public const string PracticeArea = "PA";
	public const string Profession = "PR";
	/// <summary>
	/// KillOrg uses the code KO.
	/// </summary>
	public const string KillOrg = "KO";
}
