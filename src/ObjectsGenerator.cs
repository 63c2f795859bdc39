using System.Collections;
using UnityEngine;

/// <summary>
/// Level settings on the scene object "objects": the level name used for its resources, the season
/// suffix of its materials, the yellow-signal speed limit of AI trains, and the train the player
/// drives now (maintrain). The level holds each train a free-play game can start with (Main_trains);
/// in free play controls.Awake fills in the chosen main train: its name, colour version and start
/// points. The named train is the player's "train" and the others leave the level. A level started
/// from a save gets the saved state applied here once all of its objects have started.
/// </summary>
public class ObjectsGenerator : MonoBehaviour
{
    public MainTrain maintrain;
    public string Level_name = "";
    public string Material_sufix = "_summer";
    // A negative value lets each AI train use its own maximum, capped at 58.
    public float Yellow_speed_limit = -1f;

    public GameObject[] Main_trains;
    private string main_train_name = "";
    // Named in controls.Awake, before any script looks up "train", so the choice is made at once.
    public string Main_train_name
    {
        get { return main_train_name; }
        set { main_train_name = value; choose_main_train(value); }
    }
    public int Main_train_color_version = 0;
    public int Main_train_start_point = 0;
    public int[] Main_train_start_points;
    public int Main_train_start_increment = 1;

    /// <summary>
    /// maintrain has to be known before any AI train or minimap starts, so it is found here.
    /// </summary>
    private void Awake()
    {
        if (maintrain == null)
        {
            GameObject train = GameObject.Find("train");
            if (train)
            {
                maintrain = train.GetComponent<MainTrain>();
            }
        }
    }

    private void Start()
    {
        choose_main_train(main_train_name);
        if (Main_train_color_version > 0 && maintrain != null)
        {
            set_main_train_texture(maintrain.gameObject, Main_train_color_version);
        }
        if (GameObject.Find("Freeplay_link") && GameObject.Find("Freeplay_link").GetComponent<Freeplay_link>().loadFromFile != "" && DataPersistenceManager.DPM != null)
        {
            StartCoroutine(load_saved_game());
        }
    }

    /// <summary>
    /// The train of Main_trains with this name (else the one already named "train") becomes the
    /// driven base train under the name the scripts find it by, "train"; the other trains a game can
    /// start with leave the level.
    /// </summary>
    private void choose_main_train(string name)
    {
        if (Main_trains == null)
            return;
        GameObject chosen = GameObject.Find("train");
        for (int i = 0; i < Main_trains.Length; i++)
        {
            if (Main_trains[i] && Main_trains[i].name == name)
                chosen = Main_trains[i];
        }
        for (int i = 0; i < Main_trains.Length; i++)
        {
            if (Main_trains[i] && Main_trains[i] != chosen && Main_trains[i].activeSelf)
            {
                Main_trains[i].SetActive(false);
                Destroy(Main_trains[i]);
            }
        }
        if (!chosen)
            return;
        chosen.name = "train";
        maintrain = chosen.GetComponent<MainTrain>();
        maintrain.base_train = true;
        maintrain.enabled = true;
    }

    /// <summary>
    /// Waits until every object of the level has run its Start (controls builds the wagon lookup
    /// and the free-train pool there), then applies the save.
    /// </summary>
    private IEnumerator load_saved_game()
    {
        yield return null;
        yield return null;
        DataPersistenceManager.DPM.Load();
    }

    /// <summary>
    /// The chosen colour version of the main train: each part takes the texture named after its
    /// parent from textures\trains\v{version}, where one exists.
    /// </summary>
    private void set_main_train_texture(GameObject train, int version)
    {
        Renderer[] renderers = train.GetComponentsInChildren<Renderer>();
        MaterialPropertyBlock block = new MaterialPropertyBlock();
        for (int i = 0; i < renderers.Length; i++)
        {
            if (renderers[i].transform.parent == null)
                continue;
            string s = renderers[i].transform.parent.name;
            if (s.Contains("hull"))
                continue;
            if (s.Contains(" "))
                s = s.Substring(0, s.IndexOf(" "));
            Texture t = Resources.Load("textures\\trains\\v" + version.ToString() + "\\" + s) as Texture;
            if (t != null)
            {
                renderers[i].GetPropertyBlock(block);
                block.SetTexture("_MainTex", t);
                renderers[i].SetPropertyBlock(block);
            }
        }
    }
}
