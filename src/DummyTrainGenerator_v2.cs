/*
 * Places dummy trains on the path and matches electric trains to electrified points. Awake grows
 * the number of slots until enough slot points lie on and off the electrified line for the
 * configured train mix. It then assigns each train type to slots by seeded random probing that
 * respects electrification. When a freeplay save is named, the saved trains replace the rest.
 * Otherwise difficulty sets a spawn chance, filled slots get consecutive ids, and with
 * bornRangeString set each train moves forward along the path to a point whose block and rear
 * block are free, at least 400 units past the previous train.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class DummyTrainGenerator_v2 : MonoBehaviour
{

	[System.Serializable]
	public class TrainToGen {
		public GameObject obj;
		public int quantity;
		/// <summary>
		/// -1 leaves the spawned train's station type unchanged.
		/// </summary>
		public int station_type_override = -1;
	};
	[System.Serializable]
	public class Range
	{
		public int start;
		public int end;
	}

	/// <summary>
	/// Share of the non-electric trains that must fit on electrified points during sizing; the rest
	/// need non-electrified points.
	/// </summary>
	public float not_electric_on_electric_path = 0.3f;
	public float quantity_mult = 1f;
	public TrainToGen[] trains;
	public TrainToGen[] service_trains;
	private GameObject newobj;
	public Range[] black_points_range;
	public Range[] born_points_range;
	private PathAnalizer pathanalizer;
	public float propability = 1; /// для сложности
	int quantity;
	int quantity_of_electric;
	int quantity_of_not_electric;
	int quantity_of_electric_on_path;
	int quantity_of_not_electric_on_path;
	public int seed;
	public int points_in_main_line; /// кол-во точек на главном пути
	int step; /// шаг между поездами из массива индексов
	public bool generate_objects_in_editor;
	public bool delete_objects_in_editor;
	public int[] ids_black_list = new int[0];
	/// <summary>
	/// When non-empty, it replaces born_points_range in Awake. A trailing colon leaves an empty
	/// last piece, which is dropped because the piece count is halved by integer division.
	/// </summary>
	public string bornRangeString = ""; //"start_1:end_1:start_2:end_2:...:start_n:end_n:"

	/// <summary>
	/// True when the point lies within any black range, both ends included; false when there are no
	/// ranges.
	/// </summary>
	bool check_if_in_black_range(int point) {
		bool result = false;
		if (black_points_range == null) return result;
		for (int i = 0; i < black_points_range.Length; i++) {
			if(point >= black_points_range[i].start && point <= black_points_range[i].end){
				result = true; break;
			}
		}
		return result;
	}

	/// <summary>
	/// Checks only the first currentIndex entries, which are the blocks recorded for earlier slots.
	/// </summary>
	bool check_block_occupation(ref int[] blocksUsed, int currentBlock, int currentIndex) {
		bool result = false;
		for (int i = 0; i < currentIndex; i++) {
			if(blocksUsed[i] == currentBlock){
				result = true; break;
			}
		}
		return result;
	}

	/// <summary>
	/// Maps an offset across the born ranges laid end to end. With ranges 100–150 and 300–400, num
	/// 70 exceeds the first count of 50, leaves 20, and yields 320. An offset past every range
	/// yields 0.
	/// </summary>
	int get_point_from_born_range(int num) {
		int result = 0;
		for (int i = 0; i < born_points_range.Length; i++) {
			int pnts_count = born_points_range[i].end - born_points_range[i].start;
			if(num <= pnts_count){
				result = born_points_range[i].start + num;
				break;
			}else{
				num -= pnts_count;
			}
		}
		return result;
	}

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
		// Needs a scene object named "path" with a PathAnalizer; its electricity and points arrays
		// are indexed by slot point below.
		pathanalizer = GameObject.Find("path").GetComponent<PathAnalizer>();

		quantity = 0;
		for (int i = 0; i < trains.Length; i++)
		{
			quantity += trains[i].quantity;
			// The prefab's DummyTrain decides which count a type adds to.
			if(trains[i].obj.GetComponent<DummyTrain>().is_electric) quantity_of_electric += trains[i].quantity;
			else quantity_of_not_electric += trains[i].quantity;
		}
		Random.seed = seed; /// детерминированный рандом

		bool need_recalculate = true;
		// Grows quantity until the evenly spaced slot points offer enough electrified and
		// non-electrified places. Example with 10 electric and 10 non-electric trains, share 0.3
		// and mult 1: electrified slots must reach 13 and the others 7. If 20 slots give 11
		// electrified, quantity grows by (13-11)+1 to 23, and the points are counted again.
		while(need_recalculate){
			step = points_in_main_line / quantity;

			quantity_of_electric_on_path = 0;
			quantity_of_not_electric_on_path = 0;
			for (int i = 0; i < quantity; i++) {
				if (pathanalizer.electricity[i * step] > 0.5f) quantity_of_electric_on_path++;
				else quantity_of_not_electric_on_path++;
			}
			need_recalculate = false;
			if (quantity_of_electric_on_path < quantity_of_electric + quantity_of_not_electric * not_electric_on_electric_path) {
				quantity += (int)((quantity_of_electric + quantity_of_not_electric * not_electric_on_electric_path) * quantity_mult
					- quantity_of_electric_on_path) + 1;
				need_recalculate = true;
			}
			if (quantity_of_not_electric_on_path < quantity_of_not_electric * (1 - not_electric_on_electric_path)) {
				quantity += (int)(quantity_of_not_electric * (1 - not_electric_on_electric_path) * quantity_mult
					- quantity_of_not_electric_on_path) + 1;
				need_recalculate = true;
			}
		}

        // The slot table below keeps the step the sizing above checked; born ranges only change
        // where the trains of its slots are placed.
        int sized_step = step;
        bool useBornRange = false;
        if (bornRangeString != "")
        {
			useBornRange = true;
            int cumCnt = 0;
            char[] delimiterChars = {':'};
            string[] xs = bornRangeString.Split(delimiterChars);
            // Each pair of numbers becomes one range; int.Parse throws on a piece that is not an
            // integer.
            born_points_range = new Range[xs.Length / 2];
            for (int i = 0; i < born_points_range.Length; i++)
            {
                born_points_range[i] = new Range();
                born_points_range[i].start = int.Parse(xs[i * 2]);
                born_points_range[i].end = int.Parse(xs[i * 2 + 1]);
                cumCnt += (born_points_range[i].end - born_points_range[i].start);
            }
            // Spreads the slot offsets over the combined length of the born ranges instead of the
            // whole line.
            step = cumCnt / quantity;
        }

        /// генерируем массив тренов

        int[] slot_train = new int[quantity];
		for (int i = 0; i < quantity; i++)
		{
			slot_train[i] = -1;
		}
		bool can_0 = false;
		for (int i = 0; i < trains.Length; i++)
		{
			bool electric = trains[i].obj.GetComponent<DummyTrain>().is_electric;
			for (int j = 0; j < trains[i].quantity; j++)
			{
				// The upper bound is excluded, so the last slot is reached only by the wrapping
				// probes below.
				int id = Random.Range(0, quantity - 1);
				if (electric) {
					// Electric trains probe forward, wrapping, to a free slot on an electrified
					// point. Sizing leaves at least as many electrified slots as there are
					// electric trains.
					while(slot_train[id] != -1 || pathanalizer.electricity[id * sized_step] < 0.5f){
						id++;
						if (id > quantity - 1) {
							id = 0;
						}
					}
					slot_train[id] = i;
				} else {
					int cnt_0 = 0;
					// Non-electric trains first try up to quantity steps for a free
					// non-electrified slot. Once that search fails, can_0 stays true, and every
					// later non-electric train takes the next free slot of either kind.
					if (!can_0) {
						while(slot_train[id] != -1 || pathanalizer.electricity[id * sized_step] > 0.5f){
							cnt_0++;
							if (cnt_0 > quantity) {
								can_0 = true;
								break;
							}
							id++;
							if (id > quantity - 1) {
								id = 0;
							}
						}
					}
					while (slot_train[id] != -1) {
						id++;
						if (id > quantity - 1) {
							id = 0;
						}
					}
					slot_train[id] = i;
				}
			}
		}
		
		// When a save is named, the stored trains replace everything below.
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

		Random.InitState(System.Environment.TickCount); /// свежая рандом для бортов

        // Called before the block lookups below, and only when born ranges are used.
        if (useBornRange) pathanalizer.updateBlockPoints();
		// Counts filled slots only, so ids stay consecutive across the skipped empty slots;
		// ids_black_list refers to these ids.
		int id_counter = 0;
		// Two entries per slot: the block at the spawn point and the block behind it; -1, which
		// no block has, while the slot has no train.
		int[] blocksUsed = new int[quantity * 2];
		for (int i = 0; i < blocksUsed.Length; i++)
		{
			blocksUsed[i] = -1;
		}
		// Far above the path, so the first train's distance check passes at once.
		Vector3 lastPoint = new Vector3(0, 100000, 0);

		for (int i = 0; i < quantity; i++)
		{  /// перебираем индекс массив тренов
			if (slot_train[i] != -1){
			id_counter++;
			// A filled slot that fails these checks still uses up an id.
			if (Random.value <= propability && !dont_create_by_id(id_counter)
				&& !check_if_in_black_range(i * step)
			)
			{  /// проверяем на вероятность появления трена
				bool  need_generate_regular_train = true;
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
					newobj = Instantiate(trains[slot_train[i]].obj, new Vector3(0, 0, 0), Quaternion.identity);
					/// задаем полям дочернего класса базового класса значения
					newobj.GetComponent<DummyTrain>().sourceName = trains[slot_train[i]].obj.name;
				}

				if(useBornRange){
					int newPointer = get_point_from_born_range(i * step);
					float cumDist = Vector3.Distance(pathanalizer.points[newPointer], lastPoint);
					// Advances point by point along the path until three things hold: the spawn
					// block and the block behind it are free of earlier trains, the point has a
					// block, and at least 400 units lie behind the previous train. cumDist grows
					// by each segment walked.
					while(
						check_block_occupation(ref blocksUsed, pathanalizer.points_block[newPointer], i * 2)
						|| check_block_occupation(ref blocksUsed, pathanalizer.points_block[pathanalizer.get_next_block_point(newPointer, -1)], i * 2)
						|| pathanalizer.points_block[newPointer] == -1
						|| cumDist < 400
					){
						int oldPointer = newPointer;
						newPointer = pathanalizer.get_next_point(newPointer);
						cumDist += Vector3.Distance(pathanalizer.points[newPointer], pathanalizer.points[oldPointer]);
					}
					// Both blocks are recorded so that later slots avoid them.
					blocksUsed[i * 2] = pathanalizer.points_block[newPointer];
					blocksUsed[i * 2 + 1] = pathanalizer.points_block[pathanalizer.get_next_block_point(newPointer, -1)];
					lastPoint = pathanalizer.points[newPointer];
					newobj.GetComponent<DummyTrain>().start_cur = newPointer;
				}else{
					// Without born ranges, the slot's own evenly spaced point is used.
					newobj.GetComponent<DummyTrain>().start_cur = i * step;
				}

				newobj.GetComponent<DummyTrain>().train_id = id_counter;
				newobj.name += "_" + id_counter.ToString();
				// The override comes from the slot's train type and is skipped when the spawned
				// object is a service train.
				if (trains[slot_train[i]].station_type_override != -1 && !newobj.GetComponent<DummyTrain>().service_train)
				{
					newobj.GetComponent<DummyTrain>().station_type_to_use = trains[slot_train[i]].station_type_override;
				}
			}
		}
		}
	}
	/// <summary>
	/// Restores trains from persisted data when Freeplay_link names a file, copying a stored
	/// station type only when it is not -1. Returns true whenever a file is named.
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
				if (item.Value.station_type_to_use != -1)
				{
					newobj.GetComponent<DummyTrain>().station_type_to_use = item.Value.station_type_to_use;
				}
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Marks the slot points with cubes after the same sizing loop as Awake; it reads pathanalizer,
	/// which Awake assigns.
	/// </summary>
	void CreateObjsEditor()
	{
		quantity = 0;
		for (int i = 0; i < trains.Length; i++)
		{
			quantity += trains[i].quantity;
			if(trains[i].obj.GetComponent<DummyTrain>().is_electric) {
				quantity_of_electric += trains[i].quantity;
			}else{
				quantity_of_not_electric += trains[i].quantity;
			}
		}
		bool need_recalculate = true;
		while(need_recalculate){
			step = points_in_main_line / quantity;

			quantity_of_electric_on_path = 0;
			quantity_of_not_electric_on_path = 0;
			for (int i = 0; i < quantity; i++) {
				if (pathanalizer.electricity[i * step] > 0.5f) quantity_of_electric_on_path++;
				else quantity_of_not_electric_on_path++;
			}
			need_recalculate = false;
			if (quantity_of_electric_on_path < quantity_of_electric + quantity_of_not_electric * not_electric_on_electric_path) {
				quantity += (int)((quantity_of_electric + quantity_of_not_electric * not_electric_on_electric_path) * quantity_mult
					- quantity_of_electric_on_path) + 1;
				need_recalculate = true;
			}
			if (quantity_of_not_electric_on_path < quantity_of_not_electric * (1 - not_electric_on_electric_path)) {
				quantity += (int)(quantity_of_not_electric * (1 - not_electric_on_electric_path) * quantity_mult
					- quantity_of_not_electric_on_path) + 1;
				need_recalculate = true;
			}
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
