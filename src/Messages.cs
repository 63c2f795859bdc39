using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The in-game message list shown in "Canvas/Panel_Messages", reached as Messages.MES. It holds
/// messages with an action (the free-hunt random task, the snowdrifts to clear, crashed or stopped
/// AI trains to go to) and
/// a short log of plain lines (a ring of log_size). The panel lists the log first and the
/// messages with actions below it, one row each, cloned from the template row
/// "Scroll View/Viewport/Content/Message": time text, message text, action button, delete button
/// (a button's label is its first child). "Image_MESSAGES_lamp" lights up when something new
/// arrives and goes dark when the panel is opened.
/// </summary>
public class Messages : MonoBehaviour, IDataPersistence
{
    public static Messages MES;

    public int log_size = 30;

    // Set from the game's settings (after a load, or when breakdowns are switched on).
    public bool crane_mode;
    public bool AI_trains_breakdown;

    // Message_with_actions.type values.
    private const int type_random_task = 1;
    private const int type_show_train = 2;
    private const int type_snow_task = 3;

    private List<Message_with_actions> Messages_list = new List<Message_with_actions>();
    // The log ring: cur_message lines are stored, the newest in slot last_added_message.
    private Message[] messages;
    private int cur_message;
    private int last_added_message = -1;
    private bool ctrl_crane_mode_last;
    private bool ctrl_AI_trains_breakdown_last;

    private GameObject panel;
    private Transform content;
    private List<GameObject> rows;
    private int shown_log_rows;
    private Image lamp;
    private AudioManager audiomanager;

    void Awake()
    {
        MES = this;
        messages = new Message[Mathf.Max(1, log_size)];
    }

    void OnDestroy()
    {
        if (MES == this)
            MES = null;
    }

    void Start()
    {
        lamp = GameObject.Find("Image_MESSAGES_lamp").GetComponent<Image>();
        audiomanager = GameObject.Find("AudioManager").GetComponent<AudioManager>();
    }

    // Crane mode is also switched in the pause menu during the game, and AI breakdowns are set by
    // the level; the list follows both.
    void Update()
    {
        if (controls.CTRL != null && controls.CTRL.crane_mode != ctrl_crane_mode_last)
        {
            ctrl_crane_mode_last = controls.CTRL.crane_mode;
            crane_mode = ctrl_crane_mode_last;
        }
        if (controls.CTRL != null && controls.CTRL.AI_trains_breakdown != ctrl_AI_trains_breakdown_last)
        {
            ctrl_AI_trains_breakdown_last = controls.CTRL.AI_trains_breakdown;
            AI_trains_breakdown = ctrl_AI_trains_breakdown_last;
        }
    }

    /// <summary>
    /// Adds the standing free-hunt message whose action offers a new random task, or activates the
    /// one already generated. It cannot be deleted, and there is only ever one.
    /// </summary>
    public void add_random_task()
    {
        for (int i = 0; i < Messages_list.Count; i++)
        {
            if (Messages_list[i].type == type_random_task)
                return;
        }
        add_message(new Message_with_actions(LocalDictionary.dictionary["message_random_task"], type_random_task, false));
    }

    /// <summary>
    /// Adds the standing free-hunt message whose action makes clearing the snowdrifts the task and
    /// shows the first drift on the map; there is only ever one.
    /// </summary>
    public void add_snow_task()
    {
        for (int i = 0; i < Messages_list.Count; i++)
        {
            if (Messages_list[i].type == type_snow_task)
                return;
        }
        add_message(new Message_with_actions(LocalDictionary.dictionary["message_gotosnow"], type_snow_task, false));
    }

    public void SetParamsAfterLoad(bool crane_mode, bool AI_trains_breakdown, bool train_breakdown)
    {
        this.crane_mode = crane_mode;
        this.AI_trains_breakdown = AI_trains_breakdown;
    }

    /// <summary>
    /// Reports an AI train that crashed (kind 0), stopped without power (kind 1) or broke down
    /// (kind 2), as a screen message and in the list. With crane mode (kind 0) or with crane mode or AI breakdowns (kinds 1 and 2) the
    /// message gets an action that shows the wagon on the map; otherwise it is a plain log line.
    /// A newer report on the same train replaces the older one.
    /// </summary>
    public void crash_info(int train_id, TrainCollisionMain wagon, int kind)
    {
        string key = "message_train_broken";
        if (kind == 0)
            key = "message_train_crashed";
        else if (kind == 1)
            key = "message_train_no_power";
        string text = string.Format(LocalDictionary.dictionary[key], train_id);
        ScreenMessages.SM.AddScreenMessage(text);

        Messages_list.RemoveAll(m => m.type == type_show_train && m.train_id == train_id);
        bool with_action = kind == 0 ? crane_mode : (crane_mode || AI_trains_breakdown);
        if (with_action && wagon != null)
            add_message(new Message_with_actions(text, type_show_train, train_id, wagon));
        else
            add_log_line(text);
    }

    /// <summary>
    /// Fills the panel's rows; called when the panel opens.
    /// </summary>
    public void generate_messages()
    {
        init_ui();
        set_lamp(false);

        shown_log_rows = cur_message;
        int total = cur_message + Messages_list.Count;
        RectTransform template = rows[0].transform as RectTransform;
        for (int r = rows.Count; r < total; r++)
        {
            int row_index = r;
            GameObject row = Instantiate(rows[0]);
            row.transform.SetParent(content);
            row.transform.localScale = rows[0].transform.localScale;
            row.transform.GetChild(2).GetComponent<Button>().onClick.AddListener(delegate { row_action(row_index); });
            row.transform.GetChild(3).GetComponent<Button>().onClick.AddListener(delegate { row_delete(row_index); });
            rows.Add(row);
        }

        float row_height = template != null ? template.sizeDelta.y : 0f;
        for (int r = 0; r < total; r++)
        {
            Transform row = rows[r].transform;
            rows[r].SetActive(true);
            Button action = row.GetChild(2).GetComponent<Button>();
            Button delete = row.GetChild(3).GetComponent<Button>();
            if (r < shown_log_rows)
            {
                Message line = messages[(last_added_message - shown_log_rows + 1 + r + messages.Length) % messages.Length];
                row.GetChild(0).GetComponent<Text>().text = line.time;
                row.GetChild(1).GetComponent<Text>().text = line.text;
                action.gameObject.SetActive(false);
                delete.gameObject.SetActive(false);
            }
            else
            {
                Message_with_actions m = Messages_list[r - shown_log_rows];
                row.GetChild(0).GetComponent<Text>().text = m.time;
                row.GetChild(1).GetComponent<Text>().text = m.text;
                action.gameObject.SetActive(true);
                action.transform.GetChild(0).GetComponent<Text>().text = action_label(m);
                delete.gameObject.SetActive(m.deletable);
                delete.transform.GetChild(0).GetComponent<Text>().text = LocalDictionary.dictionary["delete"];
            }
            // Rows are stacked downwards from the template's place, newest at the bottom.
            RectTransform row_rect = row as RectTransform;
            if (template != null && row_rect != null)
            {
                Vector2 pos = template.anchoredPosition;
                pos.y -= r * row_height;
                row_rect.anchoredPosition = pos;
            }
        }
        for (int r = total; r < rows.Count; r++)
        {
            rows[r].SetActive(false);
        }
        RectTransform content_rect = content as RectTransform;
        if (content_rect != null)
        {
            Vector2 size = content_rect.sizeDelta;
            size.y = total * row_height;
            content_rect.sizeDelta = size;
        }
    }

    /// <summary>
    /// Scrolls the list to its newest row once the rows are in place (time is paused while the
    /// panel is open, so the call is made with no delay).
    /// </summary>
    public void move_down_invoke()
    {
        Invoke("move_down", 0f);
    }

    private void move_down()
    {
        init_ui();
        RectTransform content_rect = content as RectTransform;
        RectTransform viewport = content.parent as RectTransform;
        if (content_rect == null || viewport == null)
            return;
        Vector2 pos = content_rect.anchoredPosition;
        pos.y = Mathf.Max(0f, content_rect.sizeDelta.y - viewport.sizeDelta.y);
        content_rect.anchoredPosition = pos;
    }

    /// <summary>
    /// On a level restart the log and every deletable message go; the random-task message stays.
    /// </summary>
    public void restart()
    {
        Messages_list.RemoveAll(m => m.deletable);
        messages = new Message[messages.Length];
        cur_message = 0;
        last_added_message = -1;
        if (panel != null && panel.activeSelf)
            generate_messages();
    }

    public void SaveData(ref GameData data)
    {
        data.messages = (Message[])messages.Clone();
        data.cur_message = cur_message;
        data.last_added_message = last_added_message;
        if (data.Messages_list == null)
            data.Messages_list = new List<Message_with_actions_Data>();
        for (int i = 0; i < Messages_list.Count; i++)
        {
            Message_with_actions m = Messages_list[i];
            data.Messages_list.Add(new Message_with_actions_Data
            {
                time = m.time,
                text = m.text,
                type = m.type,
                train_id = m.train_id,
                wagon_id = m.tc != null ? m.tc.wagon_id : -1,
                deletable = m.deletable
            });
        }
    }

    public void LoadData(ref GameData data)
    {
        if (data.messages != null && data.messages.Length > 0)
        {
            messages = (Message[])data.messages.Clone();
            cur_message = Mathf.Clamp(data.cur_message, 0, messages.Length);
            last_added_message = data.last_added_message;
        }
        else
        {
            messages = new Message[Mathf.Max(1, log_size)];
            cur_message = 0;
            last_added_message = -1;
        }
        Messages_list.Clear();
        if (data.Messages_list == null)
            return;
        for (int i = 0; i < data.Messages_list.Count; i++)
        {
            Message_with_actions_Data d = data.Messages_list[i];
            TrainCollisionMain wagon = d.wagon_id != -1 ? controls.CTRL.GetWagonByID(d.wagon_id) : null;
            Message_with_actions m = new Message_with_actions(d.text, d.type, d.train_id, wagon);
            m.time = d.time;
            m.deletable = d.deletable;
            Messages_list.Add(m);
        }
        if (Messages_list.Count > 0)
            set_lamp(true);
    }

    private void add_message(Message_with_actions m)
    {
        Messages_list.Add(m);
        new_arrival();
    }

    private void add_log_line(string text)
    {
        last_added_message = (last_added_message + 1) % messages.Length;
        messages[last_added_message] = new Message { time = controls.CTRL.get_current_time(), text = text };
        if (cur_message < messages.Length)
            cur_message++;
        new_arrival();
    }

    private void new_arrival()
    {
        // While the panel is open the new row appears at once; otherwise the lamp tells of it.
        if (panel != null && panel.activeSelf)
            generate_messages();
        else
            set_lamp(true);
    }

    private string action_label(Message_with_actions m)
    {
        if (m.type == type_random_task)
            return controls.CTRL.checked_random_task_exist() ? LocalDictionary.dictionary["target_activate"] : LocalDictionary.dictionary["random_task_btn"];
        return LocalDictionary.dictionary["message_show"];
    }

    private void row_action(int row_index)
    {
        int i = row_index - shown_log_rows;
        if (i < 0 || i >= Messages_list.Count)
            return;
        audiomanager.Play_UI_Sound_Unpaused(audiomanager.menu_click);
        Message_with_actions m = Messages_list[i];
        if (m.type == type_random_task)
        {
            // A free train clicked earlier on the map must not steer a task asked for here.
            controls.CTRL.ResetFreetrainSelection();
            if (controls.CTRL.checked_random_task_exist())
            {
                close_panel();
                controls.CTRL.activate_random_task();
            }
            else
            {
                // The task-type question; the task generator closes this panel when it is done.
                controls.CTRL.random_task_selection_window();
            }
            return;
        }
        if (m.type == type_snow_task)
        {
            // Closes this panel and opens the map on the first drift.
            controls.CTRL.generate_snow_clean_task();
            controls.CTRL.set_target_to_snow_and_show();
            return;
        }
        if (m.tc == null)
        {
            Messages_list.RemoveAt(i);
            generate_messages();
            return;
        }
        // Closes this panel and opens the map on the wagon.
        controls.CTRL.set_target_to_collided_train_and_show(m.tc);
    }

    private void row_delete(int row_index)
    {
        int i = row_index - shown_log_rows;
        if (i < 0 || i >= Messages_list.Count || !Messages_list[i].deletable)
            return;
        audiomanager.Play_UI_Sound_Unpaused(audiomanager.menu_click);
        Messages_list.RemoveAt(i);
        generate_messages();
    }

    private void close_panel()
    {
        // The same steps as closing the panel with its own button in controls.
        if (panel == null || !panel.activeSelf)
            return;
        Time.timeScale = 1.0F;
        AudioListener.pause = false;
        panel.SetActive(false);
    }

    private void init_ui()
    {
        if (panel != null)
            return;
        panel = GameObject.Find("Canvas").transform.Find("Panel_Messages").gameObject;
        content = panel.transform.Find("Scroll View").Find("Viewport").Find("Content");
        rows = new List<GameObject>();
        GameObject template = content.Find("Message").gameObject;
        template.transform.GetChild(2).GetComponent<Button>().onClick.AddListener(delegate { row_action(0); });
        template.transform.GetChild(3).GetComponent<Button>().onClick.AddListener(delegate { row_delete(0); });
        rows.Add(template);
    }

    private void set_lamp(bool lit)
    {
        if (lamp == null)
            return;
        Color c = lamp.color;
        c.a = lit ? 1f : 0f;
        lamp.color = c;
    }
}
