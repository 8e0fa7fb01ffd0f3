/*
 * Turns a set of stage lights on while a dance ultimate skill runs and off when it finishes,
 * reacting to the static skill events it subscribes to while enabled.
 */
using UnityEngine;

public class DanceLight : MonoBehaviour
{
    public Light[] lights;

    private void OnEnable()
    {
        UltimateSkill.OnSkillBegan += HandleOnSkillCasteBegan;
        UltimateSkill.OnSkillFinished += HandleOnSkillCasteOver;
    }

    private void OnDisable()
    {
        UltimateSkill.OnSkillBegan -= HandleOnSkillCasteBegan;
        UltimateSkill.OnSkillFinished -= HandleOnSkillCasteOver;
    }

    void Start()
    {
        // The lights start dark until a dance skill begins.
        for (int i = 0; i < lights.Length; i++)
        {
            lights[i].enabled = false;
        }
    }

    void Update()
    {
        
    }

    void Show()
    {
        for (int i = 0; i < lights.Length; i++)
        {
            lights[i].enabled = true;
        }

        // Places the rig 7.5 units above the current stage's position and 20 units toward negative
        // z from it.
        transform.position = SingleInstance<BattleController>.Instance.CurrentStage.transform.position + new Vector3(0, 7.5f, -20);
    }

    void Hide()
    {
        for (int i = 0; i < lights.Length; i++)
        {
            lights[i].enabled = false;
        }
    }

    void HandleOnSkillCasteBegan(UltimateSkill skill)
    {
        // Other ultimate skills leave the lights unchanged.
        if (skill is UltimateSkill_Dance)
        {
            Show();
        }
    }

    void HandleOnSkillCasteOver(UltimateSkill skill)
    {
        if (skill is UltimateSkill_Dance)
        {
            Hide();
        }
    }
}
