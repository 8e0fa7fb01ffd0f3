/*
 * A MonoBehaviour with no members, so it adds no fields, data or behaviour to its object.
 */
using UnityEngine;

public class UI_ArkPanel_BottomPanel_Arrows : MonoBehaviour
{
}
