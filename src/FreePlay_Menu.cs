using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The free-play panel of the main menu ("Panel_FreePlay_Menu"): the task, level, train, train
/// colour, difficulty, season, time of day and sediment of a new game, shown each time the panel
/// opens, and Start, which hands them to the level through Freeplay_link. It owns the menu's dialog
/// window (child "Panel_Dialog" with "Text_Message", "Button_1"/"Text_btn1" and
/// "Button_2"/"Text_btn2"), which DataPersistenceManager uses for delete confirmations and load
/// or delete errors, and it handles the Back key for itself and the load panel above it.
/// </summary>
public class FreePlay_Menu : MonoBehaviour
{
    public MenuPlayerPrefs prefs;
    public Freeplay_link link;
    // the choices by MenuPlayerPrefs' index: task names, free-play level scenes, the player's
    // trains (the index is also the train's power type), the number of train colour versions
    public string[] tasks;
    public string[] levels;
    public string[] trains;
    public int train_colors = 3;
    public Text task_text;
    public Text level_text;
    public Text train_text;
    public Text train_color_text;
    public Text difficulty_text;
    public Text season_text;
    public Text time_of_day_text;
    public Text sediment_text;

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

    void OnEnable()
    {
        Panel_Menu.update_locale(gameObject);
        show();
    }

    public void next_task()
    {
        prefs.task_value++;
        show();
    }

    public void previous_task()
    {
        prefs.task_value--;
        show();
    }

    public void next_level()
    {
        prefs.level_value++;
        show();
    }

    public void next_train()
    {
        prefs.train_value++;
        show();
    }

    public void next_train_color()
    {
        prefs.train_color_value++;
        show();
    }

    public void next_difficulty()
    {
        prefs.difficulty_value++;
        show();
    }

    public void next_season()
    {
        prefs.season_value++;
        show();
    }

    public void next_time_of_day()
    {
        prefs.time_of_day_value++;
        show();
    }

    public void next_sediment()
    {
        prefs.sediment_value++;
        show();
    }

    /// <summary>
    /// A new game of the chosen level with the chosen settings.
    /// </summary>
    public void start_free_play()
    {
        show();
        link.task = tasks[prefs.task_value];
        link.train = trains[prefs.train_value];
        link.train_color_version = prefs.train_color_value;
        link.train_power_type = prefs.train_value;
        link.difficulty = prefs.difficulty_value;
        link.season = prefs.season_value;
        link.time_of_day = prefs.time_of_day_value;
        link.sediment = prefs.sediment_value;
        link.loadFromFile = "";
        prefs.SaveFreeplayPrefs();
        DontDestroyOnLoad(link.gameObject);
        DataPersistenceManager.DPM.NewGame(levels[prefs.level_value]);
        SceneManager.LoadScene(levels[prefs.level_value]);
    }

    // Keeps each value in its range (difficulty 0-2, season 0-3 from summer, time of day 0-3,
    // 3 a random one, sediment off/on) and shows them.
    void show()
    {
        prefs.task_value = (int)Mathf.Repeat(prefs.task_value, tasks.Length);
        prefs.level_value = (int)Mathf.Repeat(prefs.level_value, levels.Length);
        prefs.train_value = (int)Mathf.Repeat(prefs.train_value, trains.Length);
        prefs.train_color_value = (int)Mathf.Repeat(prefs.train_color_value, train_colors);
        prefs.difficulty_value = (int)Mathf.Repeat(prefs.difficulty_value, 3);
        prefs.season_value = (int)Mathf.Repeat(prefs.season_value, 4);
        prefs.time_of_day_value = (int)Mathf.Repeat(prefs.time_of_day_value, 4);
        prefs.sediment_value = (int)Mathf.Repeat(prefs.sediment_value, 2);
        task_text.text = tasks[prefs.task_value];
        level_text.text = levels[prefs.level_value];
        train_text.text = trains[prefs.train_value];
        train_color_text.text = prefs.train_color_value.ToString();
        difficulty_text.text = prefs.difficulty_value.ToString();
        season_text.text = prefs.season_value.ToString();
        time_of_day_text.text = prefs.time_of_day_value.ToString();
        sediment_text.text = prefs.sediment_value.ToString();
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
    /// button, which is disabled while a save is loading), then this panel stores the choices and
    /// returns to the main menu panel.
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
        prefs.SaveFreeplayPrefs();
        gameObject.SetActive(false);
        GameObject.Find("Canvas").transform.Find("Panel_Menu").gameObject.SetActive(true);
    }
}
