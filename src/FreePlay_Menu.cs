using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// The free-play panel of the main menu ("Panel_FreePlay_Menu"). It owns the menu's dialog
/// window (child "Panel_Dialog" with "Text_Message", "Button_1"/"Text_btn1" and
/// "Button_2"/"Text_btn2"), which DataPersistenceManager uses for delete confirmations and load
/// or delete errors, and it handles the Back key for itself and the load panel above it.
/// </summary>
public class FreePlay_Menu : MonoBehaviour
{
    private GameObject dialog_panel;
    private Text dialog_text;
    private Button dialog_btn1;
    private Button dialog_btn2;
    private Text dialog_btn1_text;
    private Text dialog_btn2_text;

    void Awake()
    {
        Transform dialog = transform.Find("Panel_Dialog");
        dialog_panel = dialog.gameObject;
        dialog_text = dialog.Find("Text_Message").GetComponent<Text>();
        dialog_btn1 = dialog.Find("Button_1").GetComponent<Button>();
        dialog_btn2 = dialog.Find("Button_2").GetComponent<Button>();
        dialog_btn1_text = dialog.Find("Button_1").Find("Text_btn1").GetComponent<Text>();
        dialog_btn2_text = dialog.Find("Button_2").Find("Text_btn2").GetComponent<Text>();
        dialog_panel.SetActive(false);
    }

    /// <summary>
    /// Shows a question with two buttons. A null btn2_event leaves only the first button.
    /// </summary>
    public void dialog_window(string text, string button1_text, string button2_text, UnityAction btn1_event, UnityAction btn2_event)
    {
        dialog_text.text = text;
        dialog_btn1_text.text = button1_text;
        dialog_btn2_text.text = button2_text;
        // The buttons are shared by every dialog, so earlier listeners are removed first.
        dialog_btn1.onClick.RemoveAllListeners();
        dialog_btn2.onClick.RemoveAllListeners();
        if (btn1_event != null)
            dialog_btn1.onClick.AddListener(btn1_event);
        if (btn2_event != null)
            dialog_btn2.onClick.AddListener(btn2_event);
        dialog_btn2.gameObject.SetActive(btn2_event != null);
        dialog_panel.SetActive(true);
    }

    public void close_dialog_window()
    {
        dialog_panel.SetActive(false);
    }

    public void ErrorWindow(string text)
    {
        dialog_window(text, LocalDictionary.dictionary["okay"], "", close_dialog_window, null);
    }

    /// <summary>
    /// Back goes one step: an open dialog closes first, then the load panel (through its own back
    /// button, which is disabled while a save is loading), then this panel returns to the main
    /// menu panel.
    /// </summary>
    public void Escape()
    {
        if (dialog_panel.activeSelf)
        {
            close_dialog_window();
            return;
        }
        GameObject load_panel = GameObject.Find("Panel_Load");
        if (load_panel)
        {
            GameObject back = GameObject.Find("Button_Back_from_Load");
            if (back)
            {
                if (back.GetComponent<Button>().interactable)
                    back.GetComponent<Button>().onClick.Invoke();
            }
            else
            {
                load_panel.SetActive(false);
            }
            return;
        }
        gameObject.SetActive(false);
        GameObject.Find("Canvas").transform.Find("Panel_Menu").gameObject.SetActive(true);
    }
}
