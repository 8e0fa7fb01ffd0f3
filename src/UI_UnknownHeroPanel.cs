/*
 * An empty MonoBehaviour with no fields, methods or Unity messages defined.
 */
using UnityEngine;

public class UI_UnknownHeroPanel : MonoBehaviour
{
}
