/*
 * Holds a list of crisis cards assigned on the component; it has no behaviour of its own.
 */
using UnityEngine;

public class CrisisDeck : MonoBehaviour
{
	public CrisisCard[] cards;
}
