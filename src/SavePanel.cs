using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The in-game save panel ("Canvas/Panel_Save", opened and closed by controls.Save), reached as
/// SavePanel.SP. It lists the saves as LoadPanel does, from one template row
/// ("Scroll Parent/Scroll View/Viewport/Content/File": date text, name text, save button, delete
/// button). A name typed into "InputField_File_Name" is saved with "Button_Save"; a row's save
/// button saves over that file after the overwrite question.
/// </summary>
public class SavePanel : MonoBehaviour
{
    public static SavePanel SP;

    private string[] fileList;
    private string[] timeList;
    List<GameObject> save_slots;
    InputField file_name;

    AudioManager audiomanager;

    void Awake()
    {
        // The panel is used only while it is open, and Awake has run by then at the latest.
        SP = this;
    }

    void OnDestroy()
    {
        if (SP == this)
            SP = null;
    }

    void Start()
    {
        audiomanager = GameObject.Find("AudioManager").GetComponent<AudioManager>();
        file_name = transform.Find("InputField_File_Name").GetComponent<InputField>();
        transform.Find("Button_Save").GetComponent<Button>().onClick.AddListener(SaveTypedName);
        save_slots = new List<GameObject>();
        save_slots.Add(transform.Find("Scroll Parent").Find("Scroll View").Find("Viewport").Find("Content").Find("File").gameObject);
        save_slots[0].transform.GetChild(2).GetComponent<Button>().onClick.AddListener(delegate { SaveToFile(0); });
        save_slots[0].transform.GetChild(2).GetComponent<Button>().GetComponentInChildren<Text>().text = LocalDictionary.dictionary["save"];
        save_slots[0].transform.GetChild(3).GetComponent<Button>().onClick.AddListener(delegate { DeleteFile(0); });
        save_slots[0].transform.GetChild(3).GetComponent<Button>().GetComponentInChildren<Text>().text = LocalDictionary.dictionary["delete"];
        GenerateFileSlots();
    }

    private void OnEnable()
    {
        // On the first opening Start builds the list; later openings refresh it.
        if (save_slots == null)
            return;
        GenerateFileSlots();
    }

    public void GenerateFileSlots()
    {
        fileList = DataPersistenceManager.DPM.GetSavesList(out timeList);
        for (int i = 0; i < fileList.Length; i++)
        {
            if (i >= save_slots.Count)
            {
                int index = i;
                save_slots.Add(Instantiate(save_slots[0]));
                save_slots[i].transform.SetParent(save_slots[0].transform.parent);
                save_slots[i].transform.position = save_slots[0].transform.position;
                save_slots[i].transform.localScale = save_slots[0].transform.localScale;
                save_slots[i].transform.GetChild(2).GetComponent<Button>().onClick.AddListener(delegate { SaveToFile(index); });
                save_slots[i].transform.GetChild(3).GetComponent<Button>().onClick.AddListener(delegate { DeleteFile(index); });
            }
            save_slots[i].transform.GetChild(0).GetComponent<Text>().text = timeList[i];
            save_slots[i].transform.GetChild(1).GetComponent<Text>().text = fileList[i];
            save_slots[i].SetActive(true);
        }
        for (int i = fileList.Length; i < save_slots.Count; i++)
        {
            save_slots[i].SetActive(false);
        }
    }

    public void ClosePanel()
    {
        gameObject.SetActive(false);
    }

    private void SaveTypedName()
    {
        // The game is paused while this panel is open, so the click must sound unpaused.
        audiomanager.Play_UI_Sound_Unpaused(audiomanager.menu_click);
        DataPersistenceManager.DPM.CheckIfFileExistAndSave(file_name.text.Trim());
    }

    private void SaveToFile(int index)
    {
        audiomanager.Play_UI_Sound_Unpaused(audiomanager.menu_click);
        if (fileList.Length == 0)
            return;
        DataPersistenceManager.DPM.CheckIfFileExistAndSave(fileList[index]);
    }

    private void DeleteFile(int index)
    {
        audiomanager.Play_UI_Sound_Unpaused(audiomanager.menu_click);
        if (fileList.Length == 0)
            return;
        DataPersistenceManager.DPM.AskFileDeletion(index);
    }
}
