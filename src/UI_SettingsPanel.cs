/*
 * An empty component that declares no members and adds no behaviour.
 */
using UnityEngine;

public class UI_SettingsPanel : MonoBehaviour
{
}
