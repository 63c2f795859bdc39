/*
 * Keeps one GameData record per session and moves it between scene components and JSON save files
 * in the persistent data folder. NewGame fills it from the Freeplay_link settings object. Save
 * first collects state by ref from rotation_switch, every active IDataPersistence component,
 * PathAnalizer and RoadPaths, then writes indented JSON. LoadInit reads a file, pushes its
 * settings back to Freeplay_link and DataSettings and loads the saved level, after which Load
 * hands the same record to the components of that scene. GetSavesList caches the file names that
 * AskFileDeletion and DeleteFile later index, so it must run before them.
 */
using System.IO;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using DevionGames.UIWidgets;
using UnityEngine.UI;
using Newtonsoft.Json;
using Newtonsoft.Json.Utilities;
using System.Linq;


/// <summary>
/// Works as a single instance reached through DPM; a second copy removes itself in Awake.
/// </summary>
public class DataPersistenceManager : MonoBehaviour
{
    [Header("File Storage Config")]
    private string extension = ".ets";
    /// <summary>
    /// The one in-memory save record: NewGame and LoadInit replace it, Save fills it, and Load and
    /// GetData hand it out by ref.
    /// </summary>
    [SerializeField] private GameData gameData;
    /// <summary>
    /// Set by the first instance to wake, and cleared again only by that same instance.
    /// </summary>
    [HideInInspector] public static DataPersistenceManager DPM;

    /// <summary>
    /// Rebuilt from the scene on every Save and Load, so components added since the last call are
    /// included.
    /// </summary>
    private List<IDataPersistence> dataPersistenceObjects;

    private string path;
    /// <summary>
    /// Save takes no argument and reads the target name from here, so CheckIfFileExistAndSave must
    /// set it before Save runs, whether directly or as the dialog's OK callback.
    /// </summary>
    private string file;

    /// <summary>
    /// Names without folder or extension, in the order returned by the last GetSavesList call;
    /// AskFileDeletion's index points into this array.
    /// </summary>
    private string[] fileList;
    /// <summary>
    /// Carries the chosen slot from AskFileDeletion to DeleteFile, because the dialog callback
    /// passes no argument.
    /// </summary>
    private int currentIndex;


    private void Awake()
    {
        // A duplicate destroys its whole GameObject and stops here, so the static reference and
        // the JSON settings stay with the first instance.
        if (DPM != null)
        {
            Destroy(gameObject);
            return;
        }

        

        DPM = this;
        // Keeps generic list types of these element types available to Json.NET on ahead-of-time
        // compiled platforms, so GameData lists of them can be read back.
        AotHelper.EnsureList<Quaternion>();
        AotHelper.EnsureList<Vector3>();
        path = Application.persistentDataPath;
        file = "";
        // These defaults apply to every JsonConvert call in this class, including Save's call with
        // an explicit Formatting. Ignore drops a property that would point back into an object
        // already being written, instead of throwing.
        JsonConvert.DefaultSettings = () => new JsonSerializerSettings { Formatting = Formatting.Indented, ReferenceLoopHandling = ReferenceLoopHandling.Ignore };

    }

    private void OnDestroy()
    {
        // The check lets a duplicate destroyed in Awake leave the live instance registered.
        if (DPM == this)
        {
            DPM = null;
        }
    }

    public void NewGame(string levelName)
    {

        // The record built below must survive the level load that follows.
        DontDestroyOnLoad(gameObject);

        // The version string is parsed with the invariant culture, so "1.25" gives 1.25 whatever
        // the system's decimal separator is; it must be a single decimal number.
        this.gameData = new GameData(float.Parse(Application.version, System.Globalization.CultureInfo.InvariantCulture), //convert version string in to float
            levelName,
            GameObject.Find("Freeplay_link").GetComponent<Freeplay_link>().task, //task
            GameObject.Find("Freeplay_link").GetComponent<Freeplay_link>().train, //train
            GameObject.Find("Freeplay_link").GetComponent<Freeplay_link>().train_color_version, //color
            GameObject.Find("Freeplay_link").GetComponent<Freeplay_link>().train_power_type, //power_type
            GameObject.Find("Freeplay_link").GetComponent<Freeplay_link>().difficulty, //Difficulty
            GameObject.Find("Freeplay_link").GetComponent<Freeplay_link>().season, //Season
            GameObject.Find("Freeplay_link").GetComponent<Freeplay_link>().time_of_day, //Time_of_day
            GameObject.Find("Freeplay_link").GetComponent<Freeplay_link>().sediment); //Sediment
        gameData.ItitArrays();
    }

    public void CheckIfFileExistAndSave(string fileNameToSave)
    {
        // Only the empty string is rejected: it shows the help message, and the file field keeps
        // its previous value.
        if (fileNameToSave == "")
        {
            controls.CTRL.ErrorWindow(LocalDictionary.dictionary["savehelp"]);
            return;
        }
        this.file = fileNameToSave + extension;
        string fullPath = Path.Combine(path, file);
        if (File.Exists(fullPath))
        {
            // On confirmation the dialog calls Save, which closes the dialog itself; cancel only
            // closes it, and nothing is written.
            controls.CTRL.dialog_window(LocalDictionary.dictionary["saveOwerwrite"], LocalDictionary.dictionary["okay"], LocalDictionary.dictionary["cancel"], DPM.Save, controls.CTRL.close_dialog_window, false, false, 1);
        } else
        {
            Save();
        }
    }
    public void Save()
    {

        // This runs even when Save was called without a dialog open.
        controls.CTRL.close_dialog_window();

        // Runs before any component below writes into gameData.
        gameData.ItitArrays();
        // The wagon count is stored so that LoadInit can restore the DataSettings limits through
        // SetWagonCount.
        gameData.Max_wagon_count = DataSettings.DS.Max_wagon_count;
        //rotation_switch state save
        if (rotation_switch.RS != null)
        {
            rotation_switch.RS.SaveData(ref gameData);
        }

        //find all scripts with IDataPersistance interface attached
        dataPersistenceObjects = new List<IDataPersistence>(FindObjectsOfType<MonoBehaviour>().OfType<IDataPersistence>());
        
        //pass data to all scripts so they can update it
        for (int i = 0; i < dataPersistenceObjects.Count; i++)
        {
            // Only active objects are gathered here, while Load also includes inactive ones. Each
            // component writes into the same record through the ref.
            dataPersistenceObjects[i].SaveData(ref gameData);
        }

        //Path states save
        PathAnalizer.PA.SaveData(ref gameData);
        //WayPoit states save
        if (RoadPaths.RP != null)
        {
            // On save RoadPaths writes after PathAnalizer; Load reads them in the reverse order.
            RoadPaths.RP.SaveData(ref gameData);
        }


        // Any failure while serializing or writing shows saveError with the exception message. The
        // save panel then stays open, because ClosePanel is skipped.
        try
        {
            //Serialize Data into json
            string dataToStore = JsonConvert.SerializeObject(gameData, Formatting.Indented);


            //Write Serialized data into a file
            Directory.CreateDirectory(path);
            // FileMode.Create empties an existing file before writing, which is how a confirmed
            // overwrite replaces the old save.
            string fullPath = Path.Combine(path, file);

            using FileStream fs = new FileStream(fullPath, FileMode.Create);
            using StreamWriter writer = new StreamWriter(fs);
            writer.Write(dataToStore);
            writer.Dispose();
            fs.Close();

            // close SavePanel
            SavePanel.SP.ClosePanel();

        }
        catch (Exception e)
        {
            controls.CTRL.ErrorWindow(LocalDictionary.dictionary["saveError"] + "\n" + e.Message);
        }

    }

    /// <summary>
    /// Only reads the file and switches scenes; scene components receive the data later, when Load
    /// runs in the loaded level.
    /// </summary>
    public void LoadInit(string fileNameToLoad)
    {

        try
        {
            //загружаем во внутренне поле gameData данные из внешнего файла по указанному файлу
            DontDestroyOnLoad(gameObject);
            // The back button stays disabled while loading and is enabled again only on failure.
            GameObject.Find("Button_Back_from_Load").GetComponent<Button>().interactable = false;
            // The same name with extension is handed to Freeplay_link.loadFromFile below.
            file = fileNameToLoad + extension;
            string fullPath = Path.Combine(path, file);

            // FileMode.Open throws when the file is missing, which lands in the catch block.
            FileStream fs = new FileStream(fullPath, FileMode.Open);
            StreamReader reader = new StreamReader(fs);
            string dataToLoad = reader.ReadToEnd();
            reader.Dispose();
            fs.Close();

            gameData = JsonConvert.DeserializeObject<GameData>(dataToLoad);

            // Freeplay_link must outlive the scene switch so that the values set below reach the
            // level.
            DontDestroyOnLoad(GameObject.Find("Freeplay_link").gameObject);
            // Rescales the DataSettings limits to the saved train length before the level starts.
            DataSettings.DS.SetWagonCount(gameData.Max_wagon_count);
            GameObject.Find("Freeplay_link").GetComponent<Freeplay_link>().task = gameData.task; //task
            GameObject.Find("Freeplay_link").GetComponent<Freeplay_link>().train = gameData.train; //train
            GameObject.Find("Freeplay_link").GetComponent<Freeplay_link>().train_color_version = gameData.train_color_version; //color
            GameObject.Find("Freeplay_link").GetComponent<Freeplay_link>().train_power_type = gameData.train_power_type; //power_type
            GameObject.Find("Freeplay_link").GetComponent<Freeplay_link>().difficulty = gameData.difficulty; //Difficulty
            GameObject.Find("Freeplay_link").GetComponent<Freeplay_link>().season = gameData.season; //Season
            GameObject.Find("Freeplay_link").GetComponent<Freeplay_link>().time_of_day = gameData.time_of_day; //Time_of_day
            GameObject.Find("Freeplay_link").GetComponent<Freeplay_link>().sediment = gameData.sediment; //Sediment
            GameObject.Find("Freeplay_link").GetComponent<Freeplay_link>().loadFromFile = file;//Файл из которого загружаем
            // level holds the name given to NewGame when the game was first created.
            SceneManager.LoadScene(gameData.level);
        }
        catch (Exception e)
        {
            // Re-enables the back button so the player can leave the load screen after an error.
            GameObject.Find("Button_Back_from_Load").GetComponent<Button>().interactable = true;
            GameObject.Find("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu>().ErrorWindow(LocalDictionary.dictionary["loadError"] + "\n" + e.Message);
        }

    }

    /// <summary>
    /// PathAnalizer is restarted first. rotation_switch loads before the other components, and its
    /// rotation only starts after every component and both path objects have their data.
    /// </summary>
    public void Load()
    {


        PathAnalizer.PA.restart();

        //rotation_switch state load if not null
        if (rotation_switch.RS != null)
        {
            rotation_switch.RS.LoadData(ref gameData);
        }

        //find all scripts with IDataPersistance interface attached
        dataPersistenceObjects = new List<IDataPersistence>(FindObjectsOfType<MonoBehaviour>(true).OfType<IDataPersistence>());
        
        //pass data to all scripts so they can update it
        for (int i = 0; i < dataPersistenceObjects.Count; i++)
        {
            dataPersistenceObjects[i].LoadData(ref gameData);
        }
        

        //load state for WayPoints
        if (RoadPaths.RP != null)
        {
            RoadPaths.RP.LoadData(ref gameData);
        }
        //load state for PathAnalizer
        PathAnalizer.PA.LoadData(ref gameData);

        //start rotation of rotation switch if exist
        if (rotation_switch.RS != null)
        {
            rotation_switch.RS.StartRotationAfterLoad();
        }

        // Runs last, after every component has its restored state.
        controls.CTRL.Set_Target_Train_at_Start();
    }

    //Для свободной игры
    public int GetFreetrainIdByName(string name)
    {
        // Returns -1 when no free train has this name.
        if (gameData.FreeTrains.ContainsKey(name))
        {
            return gameData.FreeTrains[name].train_id;
        }

        return -1;
    }
    public int GetFreetrainSeedByName(string name)
    {
        if (gameData.FreeTrains.ContainsKey(name))
        {
            return gameData.FreeTrains[name].seed;
        }

        return -1;
    }
    public bool CheckFreetrainIdIsFree(int id)
    {
        // Returns false at the first free train whose train_id matches, and true when none match
        // or the collection is empty.
        for (int i = 0; i < gameData.FreeTrains.Count; i++)
        {
            if (gameData.FreeTrains.Values.ElementAt(i).train_id == id)
            {
                return false;
            }
        }

        return true;
    }
    //получить версию игры в которую была сохранена загруженная игра
    public float GetLoadedGameVersion()
    {
        // Holds the version parsed from Application.version when the save was created, so it can
        // be compared with the running version.
        return gameData.version;
    }

    /// <summary>
    /// The ref return lets callers change the record in place instead of changing a copy.
    /// </summary>
    public ref GameData GetData()
    {
        return ref gameData;
    }

    public bool GetRealisticModeValue()
    {
        return gameData.realistic_mode_value;
    }

    public string[] GetSavesList(out string[] timeList)
    {
        // Refreshes the cached fileList that AskFileDeletion indexes.
        fileList = Directory.GetFiles(path, "*" + extension);
        timeList = new string[fileList.Length];
        for (int i = 0; i < fileList.Length; i++)
        {
            // Local last-write time as day.month.year and 24-hour hour:minute; timeList and the
            // returned names share one index.
            timeList[i] = System.IO.File.GetLastWriteTime(fileList[i]).ToString("dd.MM.yyyy HH:mm");
            fileList[i] = Path.GetFileNameWithoutExtension(fileList[i]);
        }
        return fileList;
        
    }

    //Удаление файла
    //После вызова этой функции новное окно с запросом на удаление файла
    public void AskFileDeletion(int index)
    {
        currentIndex = index;
        // A non-null controls.CTRL means the in-game panel is in use; otherwise the start menu's
        // FreePlay_Menu shows the dialog.
        if (controls.CTRL != null) //Используемая панель - из основного меню
        {
            controls.CTRL.dialog_window(LocalDictionary.dictionary["deleteFile"], LocalDictionary.dictionary["okay"], LocalDictionary.dictionary["cancel"], DPM.DeleteFile, controls.CTRL.close_dialog_window, false, false, 1);
            return;
        }
        //Нет панели вызвано из стартового меню
        GameObject.Find("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu>().dialog_window(LocalDictionary.dictionary["deleteFile"], LocalDictionary.dictionary["okay"], LocalDictionary.dictionary["cancel"], DPM.DeleteFile, GameObject.Find("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu>().close_dialog_window);
    }

    //Сама процедура вызываемая при удалении файла (только через диалоговое окно)
    private void DeleteFile()
    {
        try
        {
            if (controls.CTRL != null) //Используемая панель - из основного меню
            {
                controls.CTRL.close_dialog_window();
            }
            else
            {
                GameObject.Find("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu>().close_dialog_window();
            }
            // Rebuilds the full name from the cached slot name plus the extension.
            File.Delete(Path.Combine(path, fileList[currentIndex]) + extension);

            if (controls.CTRL == null) //Используемая панель - окно загрузки из стартового меню
            {
                // Each context refreshes its own slot list after the deletion.
                GameObject.Find("Panel_Load").GetComponent<LoadPanel>().GenerateFileSlots();
            }
            else //Используемая панель - окно загрузки и сохранения из панеи во время игры
            {
                SavePanel.SP.GenerateFileSlots();
            }
        }
        catch (Exception e)
        {
            // The error goes to the panel of the same context that asked for the deletion.
            if (controls.CTRL == null) //Используемая панель - из основного меню
            {
                GameObject.Find("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu>().ErrorWindow(LocalDictionary.dictionary["deleteError"] + "\n" + e.Message);
            }
            else
            {
                controls.CTRL.ErrorWindow(LocalDictionary.dictionary["deleteError"] + "\n" + e.Message);
            }
        }

    }
}
