/*
 * An empty MonoBehaviour: no fields or methods, and Unity has no callbacks here to run.
 */
using UnityEngine;

public class UI_Ark_SkillBookButton : MonoBehaviour
{
}
