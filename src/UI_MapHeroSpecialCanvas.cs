/*
 * A component with an empty body, so it holds no state and runs no code of its own.
 */
using UnityEngine;

public class UI_MapHeroSpecialCanvas : MonoBehaviour
{
}
