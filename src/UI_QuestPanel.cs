/*
 * An empty MonoBehaviour that declares no fields, methods or Unity messages.
 */
using UnityEngine;

public class UI_QuestPanel : MonoBehaviour
{
}
