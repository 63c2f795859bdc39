using UnityEngine;

/// <summary>
/// The sound player of the main menu, on the menu's "AudioManager" object. Sounds are picked
/// by index into sounds; click is the index of the button click.
/// </summary>
public class AudioManagerMenu : MonoBehaviour
{
    public AudioSource[] sounds;
    public int click;

    /// <summary>
    /// Plays an interface sound once. An index with no sound behind it plays nothing.
    /// </summary>
    public void Play_UI_Sound(int id)
    {
        if (sounds == null || id < 0 || id >= sounds.Length || sounds[id] == null)
            return;
        sounds[id].Play();
    }
}
