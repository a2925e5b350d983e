/*
 * Finds, checks and downloads puzzle packages. Each package is either built into Resources or
 * saved as an asset bundle file in the temporary cache folder. CheckAllPackages fetches the remote
 * package list, reads each package's remote last-modified time, and downloads those newer than the
 * local copy, with checkPackageCount and currentDownloads tracking that work. GetPackage prefers a
 * downloaded bundle when its version is newer than the built-in one. Loaded bundles stay in
 * downloadedPackages until a fresh download unloads them. Versions are timestamps written as RFC
 * 1123 strings, so they compare to the second.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;

public class PuzzlePackageManager : SingletonMonoBehaviour<PuzzlePackageManager> {
	public delegate void CheckPackageUpdateDelegate(bool updateRequired);
	public delegate void GetPackageListDelegate(string[] packageNames);
	public const string MASTER_PACKAGE_NAME = "MasterDK";
	private const string PACKAGE_EXTENSION = ".unity3d";
	
	/// <summary>
	/// Bundles loaded from disk, keyed by package name; each entry owns its asset bundle until
	/// UnloadPackage releases it.
	/// </summary>
	private Dictionary<string, PuzzlePackage> downloadedPackages = new Dictionary<string, PuzzlePackage>();
	/// <summary>
	/// Downloads in progress, keyed by name. It gives repeat callers the same tracker and keeps
	/// CurrentEventPackage null until it empties.
	/// </summary>
	private Dictionary<string, PackageDownload> currentDownloads = new Dictionary<string, PackageDownload>();

	/// <summary>
	/// Cached, expiry-sorted result of CurrentEventPackage; it is discarded whenever work is in
	/// progress.
	/// </summary>
	private BetterList<PuzzlePackage> currentEventPackages;

	/// <summary>
	/// 0 when idle, -1 while the package list is being fetched, and otherwise the number of update
	/// checks still waiting.
	/// </summary>
	private int checkPackageCount = 0;
	private string[] currentPackages;

	public static PuzzlePackage GetPackageByName(string packageName) {
		return Instance.GetPackage(packageName);
	}

	public PuzzlePackage CurrentEventPackage {
		get {
			// Returns null and clears the cache until CheckAllPackages has finished every check
			// and download, so the list is rebuilt from fresh packages.
			if (checkPackageCount!=0 || currentDownloads.Count>0 || currentPackages==null) {
				currentEventPackages = null;
				return null;
			}
			if (currentEventPackages==null) {

				currentEventPackages = new BetterList<PuzzlePackage>();
				foreach (string packageName in currentPackages) {
					if (packageName==PuzzlePackageManager.MASTER_PACKAGE_NAME) continue;
					PuzzlePackage p = PuzzlePackageManager.GetPackageByName(packageName);
					if (p==null) continue; // listed, but neither in the resources nor downloaded
					if (!p.HasExpired) {
						currentEventPackages.Add(p);
					}
				}
				// Sorts by earliest expiry first, so index 0 is the soonest-ending package that is
				// unexpired and not the master package.
				currentEventPackages.Sort(delegate(PuzzlePackage x, PuzzlePackage y) {
					return x.GetExpirationDate().ToUniversalTime().CompareTo(y.GetExpirationDate().ToUniversalTime());
				});
			}
			return (currentEventPackages.size > 0) ? currentEventPackages[0] : null;
		}
	}
	
	protected override void Init() {
	}
	
	/// <summary>
	/// A null callback does nothing. Being offline or the package being absent remotely both report
	/// false.
	/// </summary>
	public void CheckPackageUpdate(string packageName, CheckPackageUpdateDelegate onCheckPackageUpdate) {
		if (onCheckPackageUpdate==null) return;
		// Check the internet reachability and skip the check if unavailable.
		if (Application.internetReachability == NetworkReachability.NotReachable) {
			onCheckPackageUpdate(false); // Assume no update
			return;
		}
		SingletonMonoBehaviour<ResourceManager>.Instance.GetInfo(packageName+PACKAGE_EXTENSION, delegate(bool exists, DateTime lastModified) {
			if (exists) {
				PuzzlePackage package = GetPackage(packageName);
				
				if (package != null) {
					if (Debug.isDebugBuild) Debug.Log("CheckPackageUpdate for " + packageName + ": Local = " + package.version + " | Server = " + CreateVersionStringFromTimestamp(lastModified));
					// An update is needed when the local version is older than the remote time. An
					// unparsable version reads as DateTime.MinValue and so counts as older.
					onCheckPackageUpdate(GetTimestampFromVersionString(package.version).ToUniversalTime() < lastModified.ToUniversalTime());
				} else {
					if (Debug.isDebugBuild) Debug.Log("CheckPackageUpdate for " + packageName + ": Local = N/A | Server = " + CreateVersionStringFromTimestamp(lastModified));
					onCheckPackageUpdate(true);
				}
			} else {
				if (Debug.isDebugBuild) Debug.Log("CheckPackageUpdate for " + packageName + ": Server = N/A");
				onCheckPackageUpdate(false);
			}
		});
	}
	
	/// <summary>
	/// A repeat call for a name already downloading returns the existing tracker instead of
	/// starting a second download.
	/// </summary>
	public PackageDownload DownloadPackage(string packageName) {
		if (currentDownloads.ContainsKey(packageName)) return currentDownloads[packageName];
		PackageDownload download = new PackageDownload(packageName);
		currentDownloads.Add(packageName, download);
		SingletonMonoBehaviour<ResourceManager>.Instance.Download(packageName+PACKAGE_EXTENSION, delegate(float progress) {
			download.Progress = progress;
		},
		delegate(byte[] bytes) {
			// A failed download hands no bytes: the package on the device stays.
			if (bytes!=null) {
				SavePackage(packageName, bytes);
				UnloadPackage(packageName);
			}
			// Set on success and failure alike, so IsDone becomes true either way. Removing the
			// entry then lets CurrentEventPackage resume once no other work is pending.
			download.Progress = 1.0f;
			currentDownloads.Remove(packageName);
		});
		return download;
	}
	
	public void GetPackageList(GetPackageListDelegate onGetPackageList) {
		if (onGetPackageList==null) return;
		// Check the internet reachability and skip the check if unavailable.
		if (Application.internetReachability == NetworkReachability.NotReachable) {
			onGetPackageList(new string[0]); // No packages
			return;
		}
		SingletonMonoBehaviour<ResourceManager>.Instance.GetAllFiles(delegate(string[] keys) {
			BetterList<string> packages = new BetterList<string>();
			foreach (string key in keys) {
				// Each key is assumed to end in the extension, which is cut off; e.g.
				// MasterDK.unity3d gives MasterDK.
				string packageName = key.Substring(0, key.Length-PACKAGE_EXTENSION.Length);
				packages.Add(packageName);
			}
			onGetPackageList(packages.size>0 ? packages.ToArray() : new string[0]);
		});
	}
	
	public void CheckAllPackages() {
		if (checkPackageCount>0) return;
		// Marks the list fetch as pending, which keeps CurrentEventPackage null until the list
		// arrives.
		checkPackageCount = -1;
		GetPackageList(delegate (string[] packageNames) {
			// With an empty list the count is 0 at once, and the manager counts as idle.
			checkPackageCount = packageNames.Length;
			currentPackages = packageNames;
			foreach (string packageName in packageNames) {
				CheckPackageUpdate(packageName, delegate(bool updateRequired) {
					if (updateRequired) DownloadPackage(packageName);
					// DownloadPackage registers the download before this decrement, so
					// currentDownloads holds it before the count can reach zero.
					checkPackageCount--;
				});
			}
		});
	}
	
	/// <summary>
	/// Order of preference: a bundle already loaded, then a downloaded file newer than the
	/// Resources copy, and otherwise the Resources copy, which may be null.
	/// </summary>
	private PuzzlePackage GetPackage(string packageName) {
		GameObject packagePrefab = Resources.Load<GameObject>(packageName+"/"+packageName);
		PuzzlePackage resource = packagePrefab!=null ? packagePrefab.GetComponent<PuzzlePackage>() : null;
		
		if (downloadedPackages.ContainsKey(packageName)) {
			return downloadedPackages[packageName];
		}
		if (PackageExists(packageName)) {
			PuzzlePackage download = LoadPackage(packageName);
			if (resource != null && download != null) { //must use the local package, if it is newer than the resource
				if (Debug.isDebugBuild) Debug.Log("GetPackage for " + packageName + ": Resource = " + resource.version + " | Download = " + download.version);
				if (GetTimestampFromVersionString(download.version) > GetTimestampFromVersionString(resource.version)) {
					return download;
				}
				// The file is not newer than the built-in copy, so its bundle is released and the
				// resource is returned.
				UnloadPackage(packageName);
			} else if (download != null) {
				if (Debug.isDebugBuild) Debug.Log("GetPackage for " + packageName + ": Resource = N/A | Download = " + download.version);
				return download;
			}
		} else if (resource != null) {
			if (Debug.isDebugBuild) Debug.Log("GetPackage for " + packageName + ": Resource = " + resource.version + " | Download = N/A");
		} else {
			if (Debug.isDebugBuild) Debug.Log("GetPackage for " + packageName + ": Resource = N/A | Download = N/A");
		}
		return resource;
	}
	
	/// <summary>
	/// Reads the whole file and builds the bundle in memory. Results are cached, so later calls
	/// skip the disk. It returns null for a path outside the cache folder or bytes that form no
	/// bundle.
	/// </summary>
	private PuzzlePackage LoadPackage(string packageName) {
		string path = GetPackagePath(packageName);
		if (!downloadedPackages.ContainsKey(packageName)) {
			if (path == null) return null;
			byte[] bytes;
			using (FileStream fs = File.OpenRead(path)) {
				bytes = new byte[fs.Length];
				fs.Read(bytes, 0, bytes.Length);
			}
			AssetBundle bundle = AssetBundle.CreateFromMemoryImmediate(bytes);
			if (bundle == null) return null;
			// The version is taken from the file's creation time, so a file saved after the remote
			// copy changed reads as up to date in CheckPackageUpdate.
			PuzzlePackage package = (PuzzlePackage)bundle.mainAsset;
			package.version = CreateVersionStringFromTimestamp(File.GetCreationTimeUtc(path));
			package.isAssetBundle = true;
			package.assetBundle = bundle;
			downloadedPackages.Add(packageName, package);
		}
		return downloadedPackages[packageName];
	}
	
	private void UnloadPackage(string packageName) {
		if (downloadedPackages.ContainsKey(packageName)) {
			// Unload(true) also destroys objects loaded from the bundle, so a PuzzlePackage
			// obtained earlier for this name is no longer usable.
			downloadedPackages[packageName].assetBundle.Unload(true);
			downloadedPackages.Remove(packageName);
		}
	}
	
	private void SavePackage(string packageName, byte[] bytes) {
		// The old file is deleted first because File.OpenWrite does not truncate, and a shorter
		// new package would otherwise keep the old trailing bytes.
		if (PackageExists(packageName)) DeletePackage(packageName);
		string path = GetPackagePath(packageName);
		if (path == null) return;
		using (FileStream fs = File.OpenWrite(path)) {
			fs.Write(bytes, 0, bytes.Length);
		}
	}
	
	private bool PackageExists(string packageName) {
		string path = GetPackagePath(packageName);
		return path != null && File.Exists(path);
	}
	
	private void DeletePackage(string packageName) {
		string path = GetPackagePath(packageName);
		if (path == null) return;
		File.Delete(path);
	}
	
	/// <summary>
	/// Returns null when the name resolves outside the cache folder; e.g. a name containing ../
	/// segments does. The prefix ends in a separator so that a sibling folder whose name merely
	/// starts with the cache folder's name does not match.
	/// </summary>
	private string GetPackagePath(string packageName) {
		string basePath = Path.GetFullPath(Application.temporaryCachePath);
		string path = Path.GetFullPath(Path.Combine(basePath, packageName+PACKAGE_EXTENSION));
		string prefix = basePath.EndsWith(Path.DirectorySeparatorChar.ToString()) ? basePath : basePath + Path.DirectorySeparatorChar;
		return path.StartsWith(prefix, StringComparison.Ordinal) ? path : null;
	}
	
	private DateTime GetTimestampFromVersionString(string version) {
		DateTime timestamp = DateTime.MinValue;
		DateTime.TryParse(version, out timestamp);
		return timestamp;
	}
	
	/// <summary>
	/// The "r" format is RFC 1123 in UTC with whole seconds, which DateTime.TryParse reads back.
	/// </summary>
	public static string CreateVersionStringFromTimestamp(DateTime timestamp) {
		return timestamp.ToUniversalTime().ToString("r");
	}
}

public class PackageDownload {
	public string Name;
	public float Progress;
	
	public PackageDownload(string name) {
		Name = name;
	}
	
	/// <summary>
	/// Becomes true once Progress reaches 1, which the download callback sets whether or not any
	/// bytes arrived.
	/// </summary>
	public bool IsDone {
		get { return Progress>=1.0f; }
	}
}
