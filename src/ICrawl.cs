using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// A character that may be crawling (it cannot attack or be stimulated then).
/// </summary>
public interface ICrawl : IEventSystemHandler
{
    bool isCrawling { get; set; }
}
