/*
 * Builds a chest that opens after requiredClickNum hits. After landing it shows a hint after one
 * second of unscaled time, unless it has been hit by then. Each earlier hit half-opens it, plays a
 * sound and asks for an item drop.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

public class ClickablelChestLogic : TreasureLogic
{
	public int requiredClickNum = 8;

	protected int curClickNum;

	protected bool isOpening;

	private void OnDisable()
	{
		isOpened = isOpening = false;
	}

	public override void OnLand()
	{
		base.OnLand();
		StartCoroutine(DelayedShowUIHint());
	}

	private IEnumerator DelayedShowUIHint()
	{
		float timer = 1f;
		// The wait ends on the first hit or once the unscaled one-second timer runs out. Only the
		// timeout case shows the hint.
		yield return new WaitUntil(() =>
		{

			if (onHitForOnce)
			{
				return true;
			}
			else if (timer <= 0)
			{
				return true;
			}
			timer -= Time.unscaledDeltaTime;
			return false;
		});
		if (onHitForOnce)
		{
			yield break;
		}
		ShowUIHint();
	}

	public override void OnHit()
	{
		if (isOpened || isOpening)
		{
			return;
		}
		onHitForOnce = true;
		HideUIHint();
		++curClickNum;
		// With requiredClickNum at 8, hits 1 to 7 play HalfOpen and the 8th starts OnOpen. After
		// that, isOpening blocks any further counting.
		if (curClickNum >= requiredClickNum)
		{
			isOpening = true;
			StartCoroutine(OnOpen());
			curClickNum = 0;
		}
		else
		{
			chestAnimator.Play("HalfOpen", -1, 0f);
			AudioManager.PlayAudio(m_Audio, sfx_Pressed);
			ExecuteEvents.Execute<IDropItem>(gameObject, null, (x, y) => x.DropItemOnHit());
		}
	}
}
