/*
 * An empty component class with no members, so it adds no behaviour.
 */
using UnityEngine;

public class UI_SkillInventory : MonoBehaviour
{
}
