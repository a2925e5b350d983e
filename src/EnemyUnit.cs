/*
 * Declares an empty component that can be attached to scene objects.
 */
using UnityEngine;

public class EnemyUnit : MonoBehaviour
{
}
