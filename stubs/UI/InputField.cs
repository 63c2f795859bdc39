// Stand-in for the Unity engine: UI.InputField (the text; no keyboard editing).

namespace UnityEngine.UI
{
    public class InputField : Selectable
    {
        string m_Text = "";

        public string text
        {
            get { return m_Text; }
            set { m_Text = value ?? ""; }
        }
    }
}
