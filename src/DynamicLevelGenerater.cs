/*
 * Component that holds one DynamicLevelGenerationData reference for the scene.
 */
using UnityEngine;

/// <summary>
/// 动态关卡生成器.
/// </summary>
public class DynamicLevelGenerater : MonoBehaviour
{
    public DynamicLevelGenerationData data;

}
