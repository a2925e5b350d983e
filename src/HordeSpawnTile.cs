/*
 * A marker placed in the editor: HordeLayer copies its movement direction and zombie type onto the
 * slot beneath it when a wave spawns. Awake pins z to 0.25, and the sprite is visible only in the
 * editor.
 */
using UnityEngine;

[ExecuteInEditMode]
public class HordeSpawnTile : MonoBehaviour
{
    public enum Direction
    {
        North,
        East,
        West,
        South
    }
    public enum ZombieType
    {
        Normal,
        Walker,
        Frost,
        Armored,
        Fire
    }
    public Direction MovementDirection;
    public ZombieType HordeZombieType;

    private ZombieType mOldZombieType = ZombieType.Normal;

    private bool setSprite = false;
	
    void Update ()
    {

    }
    void Awake()
    {
        // Only z is forced. Position matching against slots ignores z, so this does not affect
        // which slot the tile belongs to.
        transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, 0.25f);
    }
    void Start()
    {
        if (Application.isPlaying)
        {
            // The sprite stays visible while editing and is hidden once play starts.
            GetComponent<SpriteRenderer>().enabled = false;
        }
    }
}
