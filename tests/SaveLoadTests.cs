/*
 * Exercises saving and loading free-play games through the menu and the level. Helpers open the
 * menu's free-play panel with fixed preferences, start a level, and save under a name, returning
 * the path of the file in the persistent data folder. The tests make save files by hand or through
 * the save system. They then use the rows of the load list to delete or load a file, and compare
 * what the level shows and stores with what it had at saving.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class SaveLoadTests
{
    static string TextOf(string name) { return GameObject.Find(name).GetComponent<Text>().text; }

    // The menu with its free-play panel open; season 1, passenger task.
    static void Menu()
    {
        // Menu does not reset the engine, so files and other preferences from earlier steps of the
        // same test remain.
        PlayerPrefs.SetFloat("Version", 1f);
        PlayerPrefs.SetInt("Freeplay_Task", 1);
        PlayerPrefs.SetInt("Season", 1);
        SceneManager.LoadScene(Scenes.Menu);
        PlayerLoop.Frame(0.02f);
        // Only the free-play panel is opened; callers press Load or Start themselves.
        Game.PressUi("Button_FreePlay");
    }

    static void StartFreePlay()
    {
        // A clean engine comes before the menu, with every scene registered so the start button
        // can load the free-play scene.
        Game.Fresh();
        Scenes.RegisterAll();
        Menu();
        Game.PressUi("Button_Start_FreePlay");
        PlayerLoop.Run(0.5f);
        Assert.Equal(Scenes.FreePlay, SceneManager.GetActiveScene().name);
    }

    static string Save(string name)
    {
        // The save panel is opened only when no active one is found, so a panel that is already
        // open is reused.
        if (!GameObject.Find("Panel_Save")) Game.Click(GameObject.Find("Image_SAVE"));
        PlayerLoop.Frame(0.02f);
        GameObject.Find("InputField_File_Name").GetComponent<InputField>().text = name;
        Game.PressUi("Button_Save");
        // The path is the name plus .ets, and it is returned even when the save stopped at a
        // question.
        return Path.Combine(Application.persistentDataPath, name + ".ets");
    }

    [Fact]
    public void The_save_list_shows_saves_with_their_times_and_deletes_one_after_asking()
    {
        Game.Load(Scenes.Menu);
        foreach (string name in new[] { "evening", "morning" })
        {
            string file = Path.Combine(Application.persistentDataPath, name + ".ets");
            // Each file holds only an empty JSON object, and only its name and write time are
            // checked.
            File.WriteAllText(file, "{}");
            // Both files get the same day, with times of 9:30 and 19:30, so the time shown tells
            // them apart.
            File.SetLastWriteTime(file, new DateTime(2026, 3, 5, name == "morning" ? 9 : 19, 30, 0));
        }
        Game.PressUi("Button_FreePlay");
        Game.PressUi("Button_Load");
        Transform content = GameObject.Find("Panel_Load/Scroll Parent/Scroll View/Viewport/Content").transform;
        Assert.Equal(2, content.childCount);
        Transform row = null;
        for (int i = 0; i < 2; i++)
            if (content.GetChild(i).GetChild(1).GetComponent<Text>().text == "morning") row = content.GetChild(i);
        // Times show as day.month.year hours:minutes, with two-digit fields.
        Assert.Equal("05.03.2026 09:30", row.GetChild(0).GetComponent<Text>().text);

        row.GetChild(3).GetComponent<Button>().onClick.Invoke();
        PlayerLoop.Frame(0.02f);
        Assert.Equal(LocalDictionary.dictionary["deleteFile"], TextOf("Panel_FreePlay_Menu/Panel_Dialog/Text_Message"));
        // Asking does not delete; the file goes only after Button_1 confirms.
        Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "morning.ets")));
        Game.PressUi("Button_1");
        Assert.False(File.Exists(Path.Combine(Application.persistentDataPath, "morning.ets")));
        Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "evening.ets")));
        Assert.Null(GameObject.Find("Panel_FreePlay_Menu/Panel_Dialog"));
        Assert.Equal("evening", content.GetChild(0).GetChild(1).GetComponent<Text>().text);
        // The remaining save moves to the first row and the second row is hidden.
        Assert.False(content.GetChild(1).gameObject.activeSelf);
        Assert.Empty(PlayerLoop.Exceptions);
    }

    [Fact]
    public void Loading_a_save_from_the_menu_starts_its_level_and_a_broken_file_shows_an_error()
    {
        StartFreePlay();
        DataPersistenceManager.DPM.CheckIfFileExistAndSave("winter");
        File.WriteAllText(Path.Combine(Application.persistentDataPath, "broken.ets"), "{ not a save");
        PlayerPrefs.SetInt("Season", 0);
        PlayerPrefs.SetInt("Freeplay_Task", 0);
        Menu();
        Game.PressUi("Button_Load");
        Transform content = GameObject.Find("Panel_Load/Scroll Parent/Scroll View/Viewport/Content").transform;
        // The two rows are told apart by their name text, whatever order the list gives.
        Transform broken = content.GetChild(0).GetChild(1).GetComponent<Text>().text == "broken" ? content.GetChild(0) : content.GetChild(1);
        Transform winter = content.GetChild(0) == broken ? content.GetChild(1) : content.GetChild(0);

        broken.GetChild(2).GetComponent<Button>().onClick.Invoke();
        PlayerLoop.Frame(0.02f);
        Assert.Equal(Scenes.Menu, SceneManager.GetActiveScene().name);
        // A file that is not valid JSON leaves the menu in place and shows a message that starts
        // with the load error text. Closing it makes the back button usable again.
        Assert.StartsWith(LocalDictionary.dictionary["loadError"], TextOf("Panel_FreePlay_Menu/Panel_Dialog/Text_Message"));
        Game.PressUi("Button_1");
        Assert.True(GameObject.Find("Button_Back_from_Load").GetComponent<Button>().interactable);

        winter.GetChild(2).GetComponent<Button>().onClick.Invoke();
        PlayerLoop.Run(0.5f);
        Assert.Equal(Scenes.FreePlay, SceneManager.GetActiveScene().name);
        Freeplay_link link = GameObject.Find("Freeplay_link").GetComponent<Freeplay_link>();
        // The level takes the task, the season and the file name, extension included, from the
        // link object.
        Assert.Equal("passenger", link.task);
        Assert.Equal(1, link.season);
        Assert.Equal("winter.ets", link.loadFromFile);
        Assert.Empty(PlayerLoop.Exceptions);
    }

    [Fact]
    public void A_game_saved_in_the_level_comes_back_from_the_menu_as_it_was()
    {
        StartFreePlay();
        Input.SetAxis("Vertical", 1);
        // Six seconds at full throttle move the train and the clock away from their starting
        // values before saving.
        PlayerLoop.Run(6f);
        Input.SetAxis("Vertical", 0);
        // The Pause button is held for one frame and released in the next, giving a single press.
        Input.SetButton("Pause", true);
        PlayerLoop.Frame(0.02f);
        Input.SetButton("Pause", false);
        PlayerLoop.Frame(0.02f);
        Assert.Equal(0f, Time.timeScale);

        string file = Save("my yard");
        Assert.True(File.Exists(file));
        Assert.Null(GameObject.Find("Panel_Save"));
        string time = TextOf("Text_TIME"), score = TextOf("Text_SCORES");
        Vector3 loco = GameObject.Find("train_loco").transform.position;
        Quaternion turn = GameObject.Find("train_loco").transform.rotation;
        // The save data right after saving, kept to compare the camera fields after loading.
        GameData saved = DataPersistenceManager.DPM.GetData();

        // The same name again asks before overwriting.
        Save("my yard");
        Assert.Equal(LocalDictionary.dictionary["saveOwerwrite"], TextOf("Panel_Dialog/Text_Message"));
        // Button_1 agrees to overwrite, after which the panel closes as it did on the first save.
        Game.PressUi("Button_1");
        Assert.Null(GameObject.Find("Panel_Save"));

        Game.Click(GameObject.Find("Image_MENU"));
        Assert.Equal(LocalDictionary.dictionary["to_menu_question"], TextOf("Panel_Dialog/Text_Message"));
        Game.PressUi("Button_1");
        PlayerLoop.Frame(0.02f);
        Assert.Equal(Scenes.Menu, SceneManager.GetActiveScene().name);

        Game.PressUi("Button_FreePlay");
        Game.PressUi("Button_Load");
        Assert.Equal("my yard", TextOf("Panel_Load/Scroll Parent/Scroll View/Viewport/Content/File/Text_Name"));
        Game.PressUi("Panel_Load/Scroll Parent/Scroll View/Viewport/Content/File/Button_Action");
        PlayerLoop.Run(0.1f);
        Assert.Equal(Scenes.FreePlay, SceneManager.GetActiveScene().name);
        // Right after loading, the score and the clock match what they showed at saving, the
        // position is within 5 units and the heading within 1 degree.
        Assert.Equal(score, TextOf("Text_SCORES"));
        Assert.Equal(time, TextOf("Text_TIME"));
        Assert.True(Vector3.Distance(loco, GameObject.Find("train_loco").transform.position) < 5f);
        Assert.True(Quaternion.Angle(turn, GameObject.Find("train_loco").transform.rotation) < 1f);
        PlayerLoop.Run(2f);
        // A changed clock after two more seconds shows that the loaded level is running.
        Assert.NotEqual(time, TextOf("Text_TIME"));

        GameData loaded = DataPersistenceManager.DPM.GetData();
        Assert.NotEmpty(saved.camera_transform_save_rotation);
        Assert.Equal(saved.camera_transform_save_position, loaded.camera_transform_save_position);
        for (int i = 0; i < saved.camera_transform_save_rotation.Length; i++)
            Assert.True(Quaternion.Angle(saved.camera_transform_save_rotation[i], loaded.camera_transform_save_rotation[i]) < 0.01f);
        Assert.Empty(PlayerLoop.Exceptions);
    }

    [Fact]
    public void A_saves_wagon_count_reaches_the_level_it_loads()
    {
        StartFreePlay();
        DataPersistenceManager.DPM.CheckIfFileExistAndSave("long trains");
        string file = Path.Combine(Application.persistentDataPath, "long trains.ets");
        // Only text of the exact form key, colon, one space, digits is rewritten; if none matches,
        // the file keeps its count.
        File.WriteAllText(file, System.Text.RegularExpressions.Regex.Replace(File.ReadAllText(file), "\"Max_wagon_count\": \\d+", "\"Max_wagon_count\": 120"));
        Menu();
        Game.PressUi("Button_Load");
        Game.PressUi("Panel_Load/Scroll Parent/Scroll View/Viewport/Content/File/Button_Action");
        PlayerLoop.Run(0.1f);
        Assert.Equal(Scenes.FreePlay, SceneManager.GetActiveScene().name);
        // The level's train takes 120 from the file, and a new save made in that level writes 120
        // back.
        Assert.Equal(120, controls.CTRL.train.GetMaxWagonCount());
        DataPersistenceManager.DPM.CheckIfFileExistAndSave("again");
        Assert.Equal(120, DataPersistenceManager.DPM.GetData().Max_wagon_count);
        Assert.Empty(PlayerLoop.Exceptions);
    }
}
