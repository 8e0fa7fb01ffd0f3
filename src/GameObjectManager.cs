/*
 * Scene singleton that holds a shared UI mask material.
 */
using UnityEngine;

[System.Serializable]
public class GameObjectManager : Singleton<GameObjectManager>
{

	public Material mat_ui_mask;

	protected GameObjectManager() {}
}
