/*
 * Shows at most one of a prefab's typed child objects at a time. Each call first hides every
 * listed object, then shows either a random entry or the one matching a requested type.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Attached to each Zombie's attachment prefab
/// </summary>
public class ZA_Attachment : MonoBehaviour{

	[System.Serializable]
	public class ZombieAttachment_AttachmentType{
		public attachmentType type;
		public Transform obj;

		public void enableObj() { this.obj.gameObject.SetActive (true); }
		public void disableObj() { this.obj.gameObject.SetActive (false); }
	}

	public enum attachmentType{
		Arrow,
		Arrow_Dual,
		Axe,
		Sword
	}
	public List<ZombieAttachment_AttachmentType> list;

	public void setNoAttachment(){
		foreach (var item in list) {
			item.disableObj ();
		}
	}
	public void enableAttachment(){
		setNoAttachment ();
		// The int Random.Range excludes its max, so any index from 0 to Count-1 can be picked.
		list [Random.Range (0, list.Count)].enableObj ();
	}
	// For spawning the unit
	public void setAttachment(attachmentType type){
		setNoAttachment ();
		// The first entry with that type wins. If none matches, an error is logged and a random
		// entry is shown instead.
		ZombieAttachment_AttachmentType attachment = list.Find (zaat => zaat.type == type);
		if (attachment != null) {
			attachment.enableObj ();
		} else {
			Debug.LogError ("Unknown Zombie Attachment, setting to Random...");
			enableAttachment ();
		}
	}

}
