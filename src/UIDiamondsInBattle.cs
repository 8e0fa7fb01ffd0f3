using UnityEngine;
using UnityEngine.UI;

public class UIDiamondsInBattle : MonoBehaviour
{

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        gameObject.GetComponent<Text>().text = Singleton<GlobalGameController>.Instance.CurrentPlayer.bank[ItemType.gems].ToString();
    }
}
