/*
 * Builds the board background: for each cell that is not empty, or is a boss empty cell, it spawns
 * a BackTile at the slot's position. It then turns on an edge line on each side whose neighbour is
 * missing or is a non-boss empty cell, so the lines trace the border of the playable area.
 */
using UnityEngine;

public class BoardSublayer : MonoBehaviour 
{
    public void AddLayerTiles(M3Board board)
    {
	    GameObject prefab = Resources.Load("BackTile", typeof(GameObject)) as GameObject;
        // Indexed as columns[x][y]; it must cover the full BoardDimensions or the loop below goes
        // out of range.
        BetterList<BetterList<M3Slot>> columns = board.Get2DSlotsSortedByColumns();
        for (int x = 0; x < board.BoardDimensions.x; x++)
        {
            for (int y = 0; y < board.BoardDimensions.y; y++)
            {
                M3Slot currentSlot = columns[x][y];
                if ((currentSlot.Type != M3Slot.SlotType.Empty) || 
                    (currentSlot.EmptyType == M3Slot.EmptySlotType.Boss))
                {
                    BackTile spawn = NGUITools.AddChild(this.gameObject, prefab).GetComponent<BackTile>();
                    spawn.transform.localPosition = currentSlot.transform.localPosition;

                    // Fill in neighbors
                    M3Slot top = board.FindAdjacentSlot(columns, currentSlot, 0, 1);
                    // Draws the top edge when there is no slot above, or the slot above is empty
                    // and not a boss cell. The other three sides use the same rule. Example: a
                    // cell above a boss empty cell gets no top line.
                    spawn.LineTop = (null == top || (top.Type == M3Slot.SlotType.Empty &&
                        (top.EmptyType != M3Slot.EmptySlotType.Boss)));
                    M3Slot bottom = board.FindAdjacentSlot(columns, currentSlot, 0, -1);
                    spawn.LineBottom = (null == bottom || (bottom.Type == M3Slot.SlotType.Empty &&
                        (bottom.EmptyType != M3Slot.EmptySlotType.Boss)));
                    M3Slot left = board.FindAdjacentSlot(columns, currentSlot, -1, 0);
                    spawn.LineLeft = (null == left || (left.Type == M3Slot.SlotType.Empty &&
                        (left.EmptyType != M3Slot.EmptySlotType.Boss)));
                    M3Slot right = board.FindAdjacentSlot(columns, currentSlot, 1, 0);
                    spawn.LineRight = (null == right || (right.Type == M3Slot.SlotType.Empty &&
                        (right.EmptyType != M3Slot.EmptySlotType.Boss)));
                }
            }
        }
    }
}
