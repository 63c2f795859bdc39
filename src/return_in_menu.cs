using UnityEngine;

/// <summary>
/// Sits on "return_in_menu_link" in mission scenes. "Next mission" writes the finished scene's
/// name here and keeps the object alive into the main menu, which reads it.
/// </summary>
public class return_in_menu : MonoBehaviour
{
    public string scene_name = "";
}
