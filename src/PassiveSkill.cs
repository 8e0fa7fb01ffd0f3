/*
 * Marks a skill as passive; it adds nothing to SkillLogic.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class PassiveSkill : SkillLogic
{
}
