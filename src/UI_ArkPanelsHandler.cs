/*
 * Declares a component class without members; attaching it changes nothing about how its object
 * behaves.
 */
using UnityEngine;

public class UI_ArkPanelsHandler : MonoBehaviour
{
}
