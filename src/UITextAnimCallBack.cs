/*
 * Plays this object's own AudioSource clip through AudioManager whenever a text animation calls
 * DropDown.
 */
using UnityEngine;

public class UITextAnimCallBack : MonoBehaviour
{
	AudioSource m_Audio;
	// Use this for initialization
	void OnEnable ()
	{
		m_Audio = GetComponent<AudioSource> ();
	}
	
	public void DropDown ()
	{
		if (m_Audio != null) {
			AudioManager.PlayAudio (m_Audio, m_Audio.clip, false);
		}
	}
}
