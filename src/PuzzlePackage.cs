/*
 * Describes one package of levels: its level list, star gates, map page count and expiration. It
 * also loads the package's puzzle, map texture and map page assets. Each loader reads from the
 * attached asset bundle when isAssetBundle is set, and otherwise from Resources under a folder
 * named after this object's name. Gate lookups use the first gate whose level matches.
 */
using System;
using UnityEngine;

[ExecuteInEditMode]
public class PuzzlePackage : MonoBehaviour
{
    public string version;
    public string expiration;
    public Sprite icon;
	public int numMapPages;
    public PuzzleGateData[] gates;
	public PuzzleData[] PuzzleDataList;

    /// <summary>
    /// Not serialized, so both start false and null on a loaded object until set at runtime.
    /// </summary>
    [NonSerialized]
    public bool isAssetBundle;
    [NonSerialized]
    public AssetBundle assetBundle;

	public PuzzleData GetLevelData(int level)
	{
		// Levels are 1-based: level 1 is index 0, and a level above the count returns null; level
		// must be at least 1.
		if(level > PuzzleDataList.Length)
		{
			return null;
		}
		return PuzzleDataList[level - 1];
	}

    public int GetLevelIndex(string tag)
    {
        // Returns the 0-based index of the last level with this name, or -1 when none matches.
        var levelIndex = -1;
        for (int i = 0; i < PuzzleDataList.Length; i++)
        {
            if (PuzzleDataList[i].Name == tag)
            {
                levelIndex = i;
            }
        }
        return levelIndex;
    }

	public bool HasGateAtLevel(int level)
	{
        if (gates == null)
        {
            return false;
        }

		foreach(PuzzleGateData gate in gates)
		{
			if(level == gate.level)
			{
				return true;
			}
		}
		return false;
	}
	
	public int StarsRequiredAtGate(int level)
	{
        if (gates == null)
        {
            // Zero means no gate at this level, the same as having no gates at all.
            return 0;
        }

		foreach(PuzzleGateData gate in gates)
		{
			if(level == gate.level)
			{
				return gate.starsRequired;
			}
		}
		return 0;
	}

    public Puzzle GetPuzzle(int level)
    {
        return GetPuzzle(GetLevelData(level));
    }

    public Puzzle GetPuzzle(PuzzleData data)
    {
        GameObject prefab = null;
        if (isAssetBundle)
        {
            prefab = (GameObject)assetBundle.Load(data.Name, typeof(GameObject));
        }
        else
        {
            // Path example: a package object named P loads puzzle L from Resources path
            // P/Puzzles/L.
            prefab = Resources.Load<GameObject>(name + "/Puzzles/" + data.Name);
        }

        if (prefab != null)
        {
            return prefab.GetComponent<Puzzle>();
        }
        return null;
    }

    public Texture GetMapTexture(int id)
    {
        if (isAssetBundle)
        {
            return (Texture)assetBundle.Load("chapter" + id, typeof(Texture));
        }
        return Resources.Load<Texture>(name + "/Map/Textures/chapter" + id);
    }

    public MapPage GetMapPage(int id)
    {
        GameObject prefab = null;
        if (isAssetBundle)
        {
            prefab = (GameObject)assetBundle.Load("Map " + id, typeof(GameObject));
        }
        else
        {
            prefab = Resources.Load<GameObject>(name + "/Map/Pages/Map " + id);
        }

        if (prefab != null)
        {
            return prefab.GetComponent<MapPage>();
        }
        return null;
    }

    public DateTime GetExpirationDate()
    {
        DateTime expirationDate;
        if (DateTime.TryParse(expiration, out expirationDate))
        {
            return expirationDate;
        }
        // An empty or unparseable expiration is treated as never expiring.
        return DateTime.MaxValue;
    }

    public bool HasExpired
    {
        get
        {
            return GetExpirationDate().ToUniversalTime() < DateTime.UtcNow;
        }
    }
}
