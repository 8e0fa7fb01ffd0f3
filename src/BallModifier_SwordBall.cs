/*
 * Once the battle has begun in "BattleScene", a single sword equipment is created for the ball. It
 * is set up with one sword per level and a rotation speed of 0.05*level + 1.1, which gives 1.25 at
 * level 3. Later enables and disables only show or hide that same instance and hide its
 * SwordAnimCallback children. DelayStart creates it only when no instance exists yet.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BallModifier_SwordBall : BallModifier 
{
	public GameObject ballEquipment;
	private GameObject ballEquipment_instance;

	public int swordCount
	{
		get
		{
			return level;
		}
	}

	public float rotateSpeed
	{
		get
		{
			return 0.05f*level+1.1f;
		}
	}
	private List<GameObject> swordList=new List<GameObject>();

	protected override void OnEnable()
	{
		base.OnEnable();
		if(ballEquipment_instance!=null)
		{
			ballEquipment_instance.SetActive(true);
			var anims=ballEquipment_instance.GetComponentsInChildren<SwordAnimCallback>();
			foreach(var i in anims)
			{
				i.gameObject.SetActive(false);
			}
		}
		else if(GlobalGameController.currentScene=="BattleScene")
			StartCoroutine(DelayStart() );
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		if(ballEquipment_instance!=null)
		{
			ballEquipment_instance.SetActive(false);
			var anims=ballEquipment_instance.GetComponentsInChildren<SwordAnimCallback>();
			foreach(var i in anims)
			{
				i.gameObject.SetActive(false);
			}
		}
	}
		
	IEnumerator DelayStart()
	{
		yield return new WaitUntil(()=>SingleInstance<BattleController>.Instance.IsBattleBegan);
		ballEquipment_instance=Instantiate(ballEquipment);
		ballEquipment_instance.GetComponent<BallEquipment>().SetEquipment(pinballGameLogic, BallEquipment.EquipmentType.Sword, rotateSpeed, swordCount, hitLayer);
	}
}
