/*
 * An Item subclass for currencies that adds no members of its own.
 */
using UnityEngine;
using ZombieRollerz;

[System.Serializable]
public class Currency : Item
{
}
