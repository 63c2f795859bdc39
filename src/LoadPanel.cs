/*
 * Builds the load panel's list of saves. The list has one row per save that
 * DataPersistenceManager.DPM reports, and each row shows a time and a file name and has Load and
 * Delete buttons. Start must run first, because it sets the audio manager and the template row
 * that OnEnable checks and GenerateFileSlots clones. Rows beyond the current save count are
 * hidden, not destroyed, so a later rebuild reuses them.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class LoadPanel : MonoBehaviour
{
    /// <summary>
    /// These two arrays are filled together by GetSavesList and read by the same index, so
    /// timeList[i] is the time of fileList[i].
    /// </summary>
    private string[] fileList;
    private string[] timeList;
    List<GameObject> save_slots;

    AudioManagerMenu audiomanager;
    // Start is called before the first frame update
    void Start()
    {
        audiomanager = GameObject.Find("AudioManager").GetComponent<AudioManagerMenu>();
        save_slots = new List<GameObject>();
        // Slot 0 is the scene's own template row. Its children are used by position: 0 is the time
        // text, 1 the file name text, 2 the Load button and 3 the Delete button.
        save_slots.Add(GameObject.Find("Canvas").transform.Find("Panel_Load").transform.Find("Scroll Parent").transform.Find("Scroll View").transform.Find("Viewport").transform.Find("Content").transform.Find("File").gameObject);
        save_slots[0].transform.GetChild(2).GetComponent<Button>().onClick.AddListener(delegate { Load(0); });
        save_slots[0].transform.GetChild(2).GetComponent<Button>().GetComponentInChildren<Text>().text = LocalDictionary.dictionary["load"].ToUpper();
        save_slots[0].transform.GetChild(3).GetComponent<Button>().onClick.AddListener(delegate { DeleteFile(0); });
        save_slots[0].transform.GetChild(3).GetComponent<Button>().GetComponentInChildren<Text>().text = LocalDictionary.dictionary["delete"];
        GenerateFileSlots();
        
    }

    private void OnEnable()
    {
        // OnEnable can run before Start, while audiomanager is still null, so that first pass is
        // skipped and Start builds the list instead.
        if (audiomanager is null)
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
                // A local copy gives each listener its own slot number instead of the shared loop
                // variable.
                int index = i;
                save_slots.Add(Instantiate(save_slots[0]));
                save_slots[i].transform.SetParent(save_slots[0].transform.parent);
                save_slots[i].transform.position = save_slots[0].transform.position;
                save_slots[i].transform.localScale = save_slots[0].transform.localScale;
                save_slots[i].transform.GetChild(2).GetComponent<Button>().onClick.AddListener(delegate { Load(index); });
                save_slots[i].transform.GetChild(3).GetComponent<Button>().onClick.AddListener(delegate { DeleteFile(index); });
            }
            save_slots[i].transform.GetChild(0).GetComponent<Text>().text = timeList[i];
            save_slots[i].transform.GetChild(1).GetComponent<Text>().text = fileList[i];
            save_slots[i].SetActive(true);
        }
        // For example, with 5 slots and 2 saves, slots 2 to 4 are hidden and kept for later
        // rebuilds.
        for (int i = fileList.Length; i < save_slots.Count; i++)
        {
            save_slots[i].SetActive(false);
        }
    }

    private void Load(int index)
    {
        audiomanager.Play_UI_Sound(audiomanager.click);
        DataPersistenceManager.DPM.LoadInit(fileList[index]);
    }

    private void DeleteFile(int index)
    {
        audiomanager.Play_UI_Sound(audiomanager.click);
        if (fileList.Length == 0)
            return;
        DataPersistenceManager.DPM.AskFileDeletion(index);
    }

}
