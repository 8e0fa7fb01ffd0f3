/*
 * Adds nothing to its object: the class declares no fields or methods.
 */
using UnityEngine;

public class UIAnimationLogic : MonoBehaviour
{
}
