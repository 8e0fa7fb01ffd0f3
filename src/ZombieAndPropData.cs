/*
 * Serializable ScriptableObject with no fields of its own.
 */
using UnityEngine;

[System.Serializable]
public class ZombieAndPropData : ScriptableObject
{
}
