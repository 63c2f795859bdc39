using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Short hints shown on screen, reached as ScreenMessages.SM. It sits on the hint Text
/// ("Text_SCREEN_MESSAGE") and shows one message at a time for its seconds of game time; further
/// messages wait in a queue. type 1 marks a warning and is shown in the warning colour.
/// </summary>
public class ScreenMessages : MonoBehaviour
{
    public static ScreenMessages SM;

    public Color normal_color = new Color(1f, 1f, 1f, 1f);
    public Color warning_color = new Color(1f, 0.5490196f, 0f, 1f);

    private class ScreenMessage
    {
        public string text;
        public int type;
        public float seconds;
    }

    private Text text;
    private Queue<ScreenMessage> queue = new Queue<ScreenMessage>();
    private ScreenMessage current;
    private float time_left;

    void Awake()
    {
        SM = this;
        text = GetComponent<Text>();
        if (text == null)
            text = GameObject.Find("Text_SCREEN_MESSAGE").GetComponent<Text>();
    }

    void OnDestroy()
    {
        if (SM == this)
            SM = null;
    }

    /// <summary>
    /// Also called by controls on a restart: drops every message and hides the text.
    /// </summary>
    public void Start()
    {
        queue.Clear();
        current = null;
        time_left = 0f;
        text.text = "";
        text.enabled = false;
    }

    /// <summary>
    /// Shows text for seconds of game time. show_now replaces the message on screen and drops the
    /// waiting ones; otherwise the message waits its turn, and a text that is already on screen or
    /// waiting is not added twice.
    /// </summary>
    public void AddScreenMessage(string message, int type = 0, float seconds = 4f, bool show_now = false)
    {
        ScreenMessage m = new ScreenMessage { text = message, type = type, seconds = seconds };
        if (show_now)
        {
            queue.Clear();
            Show(m);
            return;
        }
        if (current != null && current.text == message)
            return;
        foreach (ScreenMessage waiting in queue)
        {
            if (waiting.text == message)
                return;
        }
        if (current == null)
            Show(m);
        else
            queue.Enqueue(m);
    }

    void Update()
    {
        if (current == null)
            return;
        time_left -= Time.deltaTime;
        if (time_left > 0f)
            return;
        if (queue.Count > 0)
        {
            Show(queue.Dequeue());
        }
        else
        {
            current = null;
            text.text = "";
            text.enabled = false;
        }
    }

    private void Show(ScreenMessage m)
    {
        current = m;
        time_left = m.seconds;
        text.text = m.text;
        text.color = m.type == 1 ? warning_color : normal_color;
        text.enabled = true;
    }
}
