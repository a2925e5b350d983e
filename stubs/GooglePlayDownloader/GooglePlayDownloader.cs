// Stand-in for the Google Play OBB downloader plugin (GooglePlayDownloader). A plain replacement that
// lets the game's code run headless: the device has storage and its expansion files, so nothing is
// fetched.
public static class GooglePlayDownloader
{
	const string EXPANSION_PATH = "/sdcard/Android/obb";

	// Set when a download of the expansion files is asked for.
	public static bool FetchRequested;

	public static string GetExpansionFilePath()
	{
		return EXPANSION_PATH;
	}

	public static string GetMainOBBPath(string expansionFilePath)
	{
		return expansionFilePath + "/main.obb";
	}

	public static string GetPatchOBBPath(string expansionFilePath)
	{
		return expansionFilePath + "/patch.obb";
	}

	public static void FetchOBB()
	{
		FetchRequested = true;
	}
}
