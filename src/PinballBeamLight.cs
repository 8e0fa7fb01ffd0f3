/*
 * Marks a grounded ball with a beam that follows it while it is far from the stage along z. Update
 * hides the beam when there is no ball, when the ball is inactive or airborne, or during a fever.
 * Otherwise it toggles the beam by distance, with toggleInterval between changes. SetElement tints
 * the beam by element.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class PinballBeamLight : MonoBehaviour, IElemental {

	public float transformTime = 0.5f;
	public float minDistance = 15f;
	public float toggleInterval = 0.5f;
	float lastToggleTime = -99f;

	bool activated;

	ParticleSystem m_Particle;

	int anim_showLight = Animator.StringToHash ("showLight");
	Animator anim;

	private PinballPhysicalLogic pinball;
	Vector3 tempPosition;
	float initPosY;
	float zAxisRef;

	ElementType m_Element;

	void Awake () {
		m_Particle = GetComponentInChildren<ParticleSystem> ();
		m_Particle.gameObject.SetActive (false);
		anim = GetComponent<Animator> ();

		initPosY = transform.localPosition.y;

		// Outside the battle scene the object turns itself off.
		if (GlobalGameController.currentScene != "BattleScene") {
			this.gameObject.SetActive (false);
		}
	}

	void Update () {
		if (pinball == null) {
			m_Particle.gameObject.SetActive (false);
			return;
		}
		if (!pinball.gameObject.activeSelf) {
			HideBeamLight (true);
			return;
		}
		if (!pinball.IsOnGround || SingleInstance<BattleController>.Instance.feverManager.InFever) {
			HideBeamLight ();
			return;
		}

		if (SingleInstance<BattleController>.Instance.CurrentStage != null) {
			zAxisRef = SingleInstance<BattleController>.Instance.CurrentStage.transform.position.z;
		}

		var ball = pinball.transform.position;

		// With minDistance 15 and stage z 0, a ball at z 16 shows the beam. lastToggleTime changes
		// only on a real change, so a show at t = 10 cannot be undone before t = 10.5.
		if (Mathf.Abs (ball.z - zAxisRef) > minDistance) {
			if (Time.time - lastToggleTime > toggleInterval) {
				ShowBeamLight ();
			}
		} else {
			if (Time.time - lastToggleTime > toggleInterval) {
				HideBeamLight ();
			}
		}

		if (m_Particle.gameObject.activeSelf) {
			var localScale = transform.localScale;

			// The width follows the ball's world scale, with a 0.01 tolerance so it is not reset
			// every frame.
			if (Mathf.Abs (localScale.x - pinball.transform.lossyScale.x) > 0.01f) {
				SetRadius (pinball.transform.lossyScale.x);
			}

			// The height stays at the starting local y while x and z track the ball; this runs
			// only while the particle is active.
			tempPosition.Set (pinball.transform.position.x, initPosY, pinball.transform.position.z);
			transform.position = tempPosition;
		}
	}

	public void SetBall (PinballPhysicalLogic _pinball) {
		pinball = _pinball;
	}

	void SetRadius (float radius) {
		transform.localScale = new Vector3 (radius, 1f, radius);
	}

	void ShowBeamLight () {
		if (!activated) {
			activated = true;
			lastToggleTime = Time.time;
			m_Particle.gameObject.SetActive (true);
			anim.SetBool (anim_showLight, true);
		}
	}

	void HideBeamLight (bool deactivateInstantly = false) {
		if (activated) {
			activated = false;
			lastToggleTime = Time.time;
			anim.SetBool (anim_showLight, false);
			// Otherwise the particle stays active and only the animator bool changes.
			if (deactivateInstantly)
				m_Particle.gameObject.SetActive (false);
		}
	}

	public ElementType GetElement () {
		return m_Element;
	}

	public void SetElement (ElementType element) {
		m_Element = element;
		var main = m_Particle.main;
		main.startColor = ElementColor.GetBallBeamLightColor(element);
	}
}
