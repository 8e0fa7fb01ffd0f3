using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The mentor's scripted chats, each a list of lines under an id (e.g. "c1_d2b"), read from
/// Resources "Data/Text/Chats". Only one chat runs at a time; inChat is true while it does.
/// </summary>
public class DialogEventManager : Singleton<DialogEventManager>
{
    [Serializable]
    public class Chat
    {
        public string id;
        public SingleDialogData[] dialogs;
    }

    [Serializable]
    public class ChatFile
    {
        public List<Chat> chats = new List<Chat>();
    }

    public bool inChat;
    private List<Chat> chats;

    protected DialogEventManager() { }

    void Awake()
    {
        ReInit();
    }

    /// <summary>
    /// Reads the chats again and forgets any chat in progress.
    /// </summary>
    public void ReInit()
    {
        StopAllCoroutines();
        inChat = false;
        TextAsset asset = Resources.Load<TextAsset>("Data/Text/Chats");
        ChatFile file = asset == null ? null : JsonUtility.FromJson<ChatFile>(asset.text);
        chats = file == null ? new List<Chat>() : file.chats;
    }

    public void StartChat(string chatId, bool showBtns = true, bool gameOnForce = false, int timeOut = 0)
    {
        StartCoroutine(ChatCoroutine(chatId, showBtns, gameOnForce, timeOut));
    }

    /// <summary>
    /// Shows the chat's lines through the mentor and ends timeOut seconds after the last is shown.
    /// With gameOnForce the game runs at normal speed during the chat. An unknown id is logged
    /// and ends at once.
    /// </summary>
    public IEnumerator ChatCoroutine(string chatId, bool showBtns = true, bool gameOnForce = false, int timeOut = 0)
    {
        Chat chat = chats.Find(c => c.id == chatId);
        if (chat == null || chat.dialogs == null || chat.dialogs.Length == 0)
        {
            Debug.LogError("No chat with id " + chatId);
            yield break;
        }
        yield return new WaitWhile(() => inChat);
        inChat = true;
        if (gameOnForce)
        {
            Time.timeScale = 1f;
        }
        bool shownAll = false;
        yield return StartCoroutine(Singleton<UIGlobalCanvas>.Instance.uiMentor.ChatCoroutine(chat.dialogs, 0, showBtns, true, () => shownAll = true));
        yield return new WaitUntil(() => shownAll);
        yield return new WaitForSecondsRealtime(timeOut);
        inChat = false;
    }
}
