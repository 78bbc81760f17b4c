/*
 * Maps each app code to a display name held in a Description attribute, which is read through
 * reflection.
 */
using System.ComponentModel;

namespace CombinedApp.Helpers;

public enum AppName
{
	[Description( "RxGuidelines" )]
	RX,

	[Description( "MicroGuide" )]
	MG,
	[Description( "Mexico" )]
	MX,
}
