using UnityEngine;

/// <summary>
/// The skill book button of the hero panel (it opens the skill inventory from the scene).
/// </summary>
public class UI_Ark_SkillBookButton : MonoBehaviour
{
}
