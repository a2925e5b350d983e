/*
 * Subclass of Objective that adds or overrides nothing.
 */
using UnityEngine;

public class SecondaryObjective : Objective
{

}
