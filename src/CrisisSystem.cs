/*
 * Declares an empty plain class with no fields, methods or behaviour.
 */
using UnityEngine;

public class CrisisSystem 
{
}
