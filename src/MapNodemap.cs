/*
 * Sets the configure flag on every MapNode beneath it during Awake, so each node configures itself
 * on its next Update.
 */
using UnityEngine;

public class MapNodemap : MonoBehaviour
{
	public bool topToBottom;

	private class NodePosition
	{
		public Vector2 position;
		public byte priority;

		public NodePosition( Vector2 position, byte priority )
		{
			this.position = position;
			this.priority = priority;
		}
	}

	/*** Unity Routines ***/

	private void Awake()
	{
		MapNode[] nodes = GetComponentsInChildren<MapNode>();
		
		for (int i = 0; i < nodes.Length; ++i)
		{
			nodes[i].configure = true;
		}
	}
}
