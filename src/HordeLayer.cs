/*
 * A singleton layer whose children are HordeSpawnTiles matched to board slots by position within
 * one unit. SpawnHordeWave turns each slot under a spawn tile into a zombie conflict slot, taking
 * the movement direction and zombie type from the spawn tile; fire underneath forces a fire
 * zombie, and VIP or ingredient occupants are killed first. One growl plays per wave that spawned
 * anything.
 */
using UnityEngine;

[ExecuteInEditMode]
public class HordeLayer : MonoBehaviour {

    static HordeLayer main = null;
    public static HordeLayer Main
    {
        get
        {
            if(main ==null)
            {
                main = (HordeLayer)FindObjectOfType(typeof(HordeLayer));
            }
            return main;
        }
    }

	void Awake ()
    {
        main = this;
        this.transform.localPosition = Vector3.zero;
	}

    /// <summary>
    /// Return the spawn tiles for a given slot
    /// </summary>
    /// <param name="slot"></param>
    /// <returns></returns>
    public BetterList<HordeSpawnTile> GetHordeSpawnTiles(M3Slot slot)
    {
        BetterList<HordeSpawnTile> retHordeTiles = new BetterList<HordeSpawnTile>();
        // Only active spawn tiles are returned, since GetComponentsInChildren skips inactive
        // objects by default.
        foreach (HordeSpawnTile horde in GetComponentsInChildren<HordeSpawnTile>())
        {
            if (FudgeEquals(horde.transform.localPosition, slot.transform.localPosition))
            {
                retHordeTiles.Add(horde);
            }
        }
        return retHordeTiles;
    }

    public void SpawnHordeWave()
    {
        BetterList<HordeSpawnTile> horde = new BetterList<HordeSpawnTile>();
        foreach (HordeSpawnTile hordeSpawn in GetComponentsInChildren<HordeSpawnTile>())
        {
            horde.Add(hordeSpawn);
        }
        int numberOfZombies = 0;
        foreach (HordeSpawnTile spawnTile in horde)
        {
            // There is no break, so one spawn tile converts every slot within tolerance.
            foreach (M3Slot slot in M3Board.Main.Slots)
            {
                if (FudgeEquals(slot.transform.localPosition, spawnTile.transform.localPosition))
                {
                    // If there's fire under the spawn tile we spawn a fire zombie
                    bool fire = false;
                    // Conflict slots are skipped unless they are Fire, which becomes a fire
                    // zombie, or Zombie, which is overwritten with new settings.
                    if (slot.Type == M3Slot.SlotType.Conflict)
                    {
                        if (slot.ConflictType == M3Slot.ConflictSlotType.Fire)
                        {
                            fire = true;
                        }
                        else if (slot.ConflictType != M3Slot.ConflictSlotType.Zombie)
                        {
                            continue;
                        }
                    }
                    if ((slot.Type == M3Slot.SlotType.Special) && 
                        (slot.SpecialType == M3Slot.SpecialSlotType.VIP))
                    {
                        M3Board.Main.KillVIP(slot);
                    }
                    else if ((slot.Type == M3Slot.SlotType.Special) && 
                        (slot.SpecialType == M3Slot.SpecialSlotType.Ingredient))
                    {
                        M3Board.Main.KillSurvivor(slot);
                    }

                    slot.Active = true;
                    // The type is saved before it is overwritten. A slot that was already a zombie
                    // records Conflict here.
                    slot.OriginalType = slot.Type;
                    slot.Type = M3Slot.SlotType.Conflict;
                    slot.ConflictType = M3Slot.ConflictSlotType.Zombie;
                    slot.Direction = spawnTile.MovementDirection;
                    slot.ZombieType = fire ? HordeSpawnTile.ZombieType.Fire : spawnTile.HordeZombieType;
                    // The integer overload excludes the maximum, so the duration is 2, 3 or 4.
                    slot.DirectionDuration = Random.Range(2, 5);
                    if (slot.ZombieType == HordeSpawnTile.ZombieType.Armored)
                    {
                        // Armored zombies start with Immune set to 1.
                        slot.Immune = 1;
                    }
                    // Pops the slot in from twice its size down to SLOT_SCALE over one second.
                    TweenScale scaleZomb = UITweener.Begin<TweenScale>(slot.gameObject, 1.0f);
                    scaleZomb.method = UITweener.Method.EaseInOut;
		            scaleZomb.delay = 0f;
		            scaleZomb.from = new Vector3(2f, 2f, 1f);
		            scaleZomb.to = M3Slot.SLOT_SCALE;
		            scaleZomb.style = UITweener.Style.Once;
                    numberOfZombies++;
                }
            }
        }
        // Plays one sound per wave, however many zombies spawned.
        if (numberOfZombies > 0)
        {
            AudioController.Main.PlaySound("zombie_growl");
        }
    }
    /// <summary>
    /// Same tolerance as BoardOverlayer: x and y each within 1 unit inclusive, z ignored.
    /// </summary>
    private bool FudgeEquals(Vector3 a, Vector3 b)
    {
        // For some reason the localPosition of slots jiggle around a very small amount... so do a fudge comparison for position
        if ((Mathf.Abs(a.x - b.x) <= 1.0f) && (Mathf.Abs(a.y - b.y) <= 1.0f))
        {
            return true;
        }
        return false;
    }
}
