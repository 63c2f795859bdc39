using UnityEngine;

/// <summary>
/// The mission panel of the main menu ("Panel_Mission_Menu"). Back returns to the main menu
/// panel.
/// </summary>
public class Mission_Menu : MonoBehaviour
{
    public void Escape()
    {
        gameObject.SetActive(false);
        GameObject.Find("Canvas").transform.Find("Panel_Menu").gameObject.SetActive(true);
    }
}
