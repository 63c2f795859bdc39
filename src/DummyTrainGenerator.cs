/*
 * Places the dummy trains of a level along the main path. Awake sums the per-type counts, uses the
 * inspector seed to shuffle type indices into one slot per train, and spaces the slots evenly over
 * the path points. When a freeplay save is named, the saved trains replace this layout. Otherwise
 * the difficulty sets a spawn chance, and a reseeded random decides for each slot whether a train
 * appears and whether it becomes the first service train instead. CreateObjsEditor marks the same
 * slot points with cubes.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class DummyTrainGenerator : MonoBehaviour
{
    /// <summary>
    /// Prefabs indexed by position in quantitys, because slot_train stores that index; objs must be
    /// at least as long as quantitys.
    /// </summary>
    public GameObject[] objs;

    [System.Serializable]
    public class TrainToGen {
        public GameObject obj;
        public int quantity;
    };

    public TrainToGen[] service_trains;
    private GameObject newobj;
    public int[] quantitys;
    /// <summary>
    /// Overwritten in Awake for difficulties 0, 1 and 2; any other difficulty value keeps the
    /// inspector value.
    /// </summary>
    public float propability = 1;  /// для сложности
    int quantity;
    public int seed;
    public int points_in_main_line; /// кол-во точек на главном пути
    int step; /// шаг между поездами из массива индексов
    public bool generate_objects_in_editor;
    public bool delete_objects_in_editor;
    /// <summary>
    /// Train ids, which are 1-based slot numbers, that are never spawned.
    /// </summary>
    public int[] ids_black_list = new int[0];

    /// <summary>
    /// Linear search that returns true when the id appears in ids_black_list, and false for an
    /// empty list.
    /// </summary>
    bool dont_create_by_id(int train_id) 
    {
        for (int i = 0; i < ids_black_list.Length; i++) 
        {
            if (train_id == ids_black_list[i]) 
            {
                return true;
            }
        }
        return false;
    }

    void Awake()
    {
        quantity = 0;
        for (int i = 0; i < quantitys.Length; i++)
        {
            quantity += quantitys[i];
        }
        Random.seed = seed; /// детерминированный рандом

        // Integer division: 1000 points and 8 trains give step 125, so slot i starts at point
        // i*125. A total count of zero throws here.
        step = points_in_main_line / quantity;

        /// генерируем массив тренов

        int[] slot_train = new int[quantity];
        for (int i = 0; i < quantity; i++)
        {
            slot_train[i] = -1;
        }
        for (int i = 0; i < quantitys.Length; i++)
        {
            for (int j = 0; j < quantitys[i]; j++)
            {
                // The integer Range excludes its upper bound, so only slots 0 to quantity-2 are
                // picked directly; the last slot is reached only by probing.
                int id = Random.Range(0, quantity - 1);
                if (slot_train[id] == -1)
                {
                    slot_train[id] = i;
                }
                else
                {
                    // Linear probe with wrap-around. The number of placements equals quantity, so
                    // each placement still finds a free slot.
                    int pos = id;
                    while (slot_train[pos] != -1)
                    {
                        pos++;
                        if (pos > quantity - 1)
                        {
                            pos = 0;
                        }
                    }
                    slot_train[pos] = i;
                }
            }
        }
       
        // When a save is named, the trains come from it and nothing below runs.
        if (LoadTrainsFromSave()) return;

        float dif_propability_low = 0.1f;
        float dif_propability_normal = 0.5f;
        float dif_propability_hight = 1f;
        int cur_difficulty = 2;
        if (GameObject.Find("Freeplay_link"))
        {
            cur_difficulty = GameObject.Find("Freeplay_link").GetComponent<Freeplay_link>().difficulty;
        }
        else
        {
            // PlayerPrefs returns 0 when the key is missing, which selects the low chance.
            cur_difficulty = PlayerPrefs.GetInt("Mission_Difficulty");
        }
        switch (cur_difficulty)
        {
            case 0:
                propability = dif_propability_low;
                break;
            case 1:
                propability = dif_propability_normal;
                break;
            case 2:
                propability = dif_propability_hight;
                break;
        }

        // The spawn rolls below differ between runs, while the slot layout above stays fixed by
        // seed.
        Random.InitState(System.Environment.TickCount); /// свежая рандом для бортов
        for (int i = 0; i < quantity; i++)
        {  /// перебираем индекс массив тренов
            if (Random.value <= propability && !dont_create_by_id(i+1))
            {  /// проверяем на вероятность появления трена
                bool  need_generate_regular_train = true;
                // Service trains are considered only at a chance above 0.9, and only the first
                // entry is used. Its quantity acts as a percent chance that drops by one with each
                // service train spawned, e.g. 3 gives 3%, then 2%.
                if (service_trains != null && propability > 0.9f && service_trains.Length > 0)
                {
                    /// пассажирские
                    if (Random.Range(0f, 100f) < service_trains[0].quantity)
                    {
                        newobj = Instantiate(service_trains[0].obj, new Vector3(0, 0, 0), Quaternion.identity);
                        newobj.GetComponent<DummyTrain>().sourceName = service_trains[0].obj.name;
                        service_trains[0].quantity -= 1;

                        need_generate_regular_train = false;
                    }
                }
                if (need_generate_regular_train)
                {
                    newobj = Instantiate(objs[slot_train[i]], new Vector3(0, 0, 0), Quaternion.identity);
                    /// задаем полям дочернего класса базового класса значения
                    newobj.GetComponent<DummyTrain>().sourceName = objs[slot_train[i]].name;
                }
                
                // Slot i starts at path point i*step, and its train id is i+1.
                newobj.GetComponent<DummyTrain>().start_cur = i * step;
                newobj.GetComponent<DummyTrain>().train_id = i + 1;
                newobj.name += "_" + (i+1).ToString();
            }
        }
    }
    /// <summary>
    /// Restores trains from the persisted data when Freeplay_link names a file. Each entry's key
    /// becomes the object name, and its prefab is loaded from Resources/prefab by source name.
    /// Returns true whenever a file is named, even if the data holds no trains.
    /// </summary>
    bool LoadTrainsFromSave() 
    {
        if (GameObject.Find("Freeplay_link") && GameObject.Find("Freeplay_link").GetComponent<Freeplay_link>().loadFromFile != "") 
         {
            foreach (var item in DataPersistenceManager.DPM.GetData().DummyTrains)
            {
                newobj = Instantiate(Resources.Load("prefab/" + item.Value.sourceName) as GameObject, new Vector3(0, 0, 0), Quaternion.identity);
                newobj.GetComponent<DummyTrain>().start_cur = item.Value.start_cur;
                newobj.GetComponent<DummyTrain>().train_id = item.Value.train_id;
                newobj.GetComponent<DummyTrain>().seed = item.Value.seed;
                newobj.GetComponent<DummyTrain>().sourceName = item.Value.sourceName;
                newobj.name = item.Key;
            }
            return true;
         }
         return false;
    }

    /// <summary>
    /// Shows the slot start points as 5-unit cubes parented to this object, using the same count
    /// and step as Awake; it needs a scene object named "path" with a PathAnalizer.
    /// </summary>
    void CreateObjsEditor()
    {
        quantity = 0;
        for (int i = 0; i < quantitys.Length; i++)
        {
            quantity += quantitys[i];
        }
        Random.seed = seed; /// детерминированный рандом

        step = points_in_main_line / quantity;

        for(int i = 0; i < quantity; i++){
            GameObject clonePrimit = GameObject.CreatePrimitive(PrimitiveType.Cube);
            clonePrimit.transform.SetParent(transform);
            clonePrimit.transform.position = GameObject.Find("path").GetComponent<PathAnalizer>().points[i * step];
            clonePrimit.transform.localScale = new Vector3(5, 5, 5);
        }
    }

    void Update()
    {
    }
}
