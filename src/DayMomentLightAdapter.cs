/*
 * Keeps a ball's light on at night and dusk and off otherwise, updating it both when the day
 * moment switches and when its own ball is activated.
 */
using UnityEngine;

public class DayMomentLightAdapter : MonoBehaviour {
	//night light
	Light m_light;
	GameObject m_Ball;

	void Awake(){
		m_light = GetComponent<Light> ();
		m_Ball = transform.parent.gameObject;
		// The parent is captured as the ball before the light is moved under the pool object, so
		// the light still knows its ball while no longer following that ball's transform.
		transform.SetParent (Singleton<PinballPool>.Instance.transform);
	}

	void OnEnable(){
		GlobalDayTimeController.OnDaymomentSwitched += HandleOnDaymomentSwitchBegin;
		PinballGameLogic.OnBallActivated += HandleOnBallSpawned;
	}

	void OnDisable(){
		GlobalDayTimeController.OnDaymomentSwitched -= HandleOnDaymomentSwitchBegin;
		PinballGameLogic.OnBallActivated -= HandleOnBallSpawned;
		if (m_light != null)
			m_light.enabled = false;
	}

	void HandleOnDaymomentSwitchBegin (DayMoment moment,bool instantly){
		if (m_Ball != null && m_Ball.activeSelf) {
			if (moment == DayMoment.night || moment == DayMoment.dusk)
				m_light.enabled = true;
			else
				m_light.enabled = false;
		}
	}

	void HandleOnBallSpawned (PinballGameLogic ball){
		if (ball.gameObject == m_Ball) {
			if (Singleton<GlobalDayTimeController>.Instance.currentDayMoment == DayMoment.night 
				|| Singleton<GlobalDayTimeController>.Instance.currentDayMoment == DayMoment.dusk)
				m_light.enabled = true;
			else
				m_light.enabled = false;
		}
	}
}
