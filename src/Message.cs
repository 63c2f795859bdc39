using System;

/// <summary>
/// One plain line of the in-game message log (a message without an action), as kept by
/// Messages and saved in GameData.messages.
/// </summary>
[Serializable]
public class Message
{
    public string time;
    public string text;
}
