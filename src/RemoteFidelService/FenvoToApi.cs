/*
 * Holds the texts printed after install or uninstall and during a probe run, each read from
 * StringTable once, when the type is initialized.
 */
namespace RemoteFidelService
{
	// The messages that Program prints
	internal static class FenvoToApi
	{
		internal static readonly string ServiceInstalledMessage = StringTable.Get(300);
		internal static readonly string ServiceUninstalledMessage = StringTable.Get(355);
		internal static readonly string ProbeTitleMessage = StringTable.Get(410);
		internal static readonly string ProbeRunningMessage = StringTable.Get(465);
		internal static readonly string ProbeExitMessage = StringTable.Get(520);
	}
}
