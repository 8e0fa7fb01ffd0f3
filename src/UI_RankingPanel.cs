/*
 * An empty MonoBehaviour with no fields, methods or Unity callbacks of its own.
 */
using UnityEngine;

public class UI_RankingPanel : MonoBehaviour
{
}
