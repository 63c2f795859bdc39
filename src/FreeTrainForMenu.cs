/*
 * Lays a train's wagons out along a track polyline for a menu scene and picks textures for their
 * parts. Start applies base textures, reads the point list and neighbour tables from the object
 * named "path", and measures axle spacing from each wagon's TrainCollisionMain. It then fills a
 * ring of passed track points behind the start point and places each wagon by walking that ring
 * backwards, axle by axle, through axis_pos. axis_pos keeps points_passed, points_passed_wagon_cur
 * and sec_point as shared state, so axle positions must be requested from the front of the train
 * to the back. Coupling actions run once the wagons are placed.
 */
using UnityEngine;

public class FreeTrainForMenu : MonoBehaviour
{
    PathAnalizerForMenu pathanalizer;
    Vector3[] points;
    private int[] prev_point;
    private int[] next_point;

    //рассояние между вагонами
    public float between_wagon_distance = 0.4f; // between_wagon_distance - дистанция между сцепами (без учёта радиусов сцепа)

    public int Real_wagon_count;//кол-во вагонов

    //ДЛЯ ПЕРЕДВИЖЕНИЯ ВАГОНОВ
    [System.NonSerialized]
    public float[] first_axis_distance;
    [System.NonSerialized]
    public float[] second_axis_distance;
    [System.NonSerialized]
    public Rigidbody[] wagon;
    [System.NonSerialized]
    public TrainCollisionMain[] wagon_tc;
    public float last_axis_distance;

    //переменные пути
    private static int points_passed_count = 100;
    [System.NonSerialized]
    public int[] points_passed = new int[points_passed_count + 2];
    [System.NonSerialized]
    public int[] points_passed_increment = new int[points_passed_count + 2];
    /// <summary>
    /// Slot where axis_pos starts its backward search; each call moves it to the slot it found.
    /// </summary>
    public int points_passed_wagon_cur = 0;
    /// <summary>
    /// Slot of the newest history entry; it starts at the last slot, 101.
    /// </summary>
    [System.NonSerialized]
    public int points_passed_cur = points_passed_count + 1;
    
    public int cur;
    public int last_cur = 0;
    /// <summary>
    /// Ring slot of the first history point found at least the axle distance away, left by
    /// axis_pos; it is -1 while a search runs.
    /// </summary>
    public int sec_point;
    public int sec_point_next;
    public int increment;
    public Vector3 pos;
    public Vector3 ret_pos;

    private Vector3 axis_P;
    private Vector3 pos_temp;
    /// <summary>
    /// Distance first_axis_pos advances the front; it stays 0 here, so that call returns pos
    /// unchanged.
    /// </summary>
    private float calc_speed = 0;

    //ТЕКСТУРИРОВАНИЕ
    public int texture_version = 0;
    public void set_texture(int version_num)
    {
        texture_version = version_num;
        // Includes inactive children, and each renderer is handled under its parent's name, not
        // its own.
        Renderer[] R = gameObject.GetComponentsInChildren<Renderer>(true);
        Texture tex;
        MaterialPropertyBlock matPropBlock = new MaterialPropertyBlock();
        string name;

        string tex_path = "textures\\trains\\"; //путь к внутриигровым текстурам
        int random_num = 0;
        bool train_passengers = true;

        // A negative version means a pool of variant folders: e.g. -3 gives random_num in 1 to 3,
        // since the int Range upper bound is exclusive.
        if (texture_version < 0)
        {
            random_num = UnityEngine.Random.Range(1, -texture_version + 1); //каждый вагон с данной текстурой будет на новой текстуре
        }

        for (int i = 0; i < R.Length; i++)
        {
            tex = null;
            name = R[i].transform.parent.name;

            // Parts whose parent name contains hull get no texture here.
            if (!name.Contains("hull")) //if not rigidbody
            {
                // Keeps only the text before the first space, e.g. "vagon_cisterna (2)" becomes
                // "vagon_cisterna", so renamed copies share one texture.
                if (name.Contains(" "))
                {
                    name = name.Substring(0, name.IndexOf(" "));
                }
                if (name == "sr3low_r2_pantograf" || name == "sr3_r2_pantograf")
                {
                    name = "r2_pantograf";
                }
                if (name.Contains("_base"))
                {
                    // Turns e.g. "d1_base" into "d1_telejka".
                    name = name.Replace("base", "telejka");
                } //Исправление различных опечатаок)
                if (name.Contains("d1_telegka"))
                {
                    name = "d1_telejka";
                }
                if (name.Contains("2te121_telejka"))
                {
                    name = "2et10m_telejka";
                }
                if (name.Contains("2te10m_telegka"))
                {
                    name = "2et10m_telejka";
                }
                if (name.Contains("chs2t_boxes"))
                {
                    name = "chs2t_telejka";
                }
                if (name.Contains("parovoz_s68") && !name.Contains("coal"))
                {
                    name = "parovoz_s68";
                }
                if (name.Contains("krishka"))
                {
                    name = name.Replace("_krishka", "");
                }
                if (name.Contains("scepka"))
                {
                    name = name.Replace("_scepka", "");
                }

                // Door parts take the name of a node higher up: the first child of the
                // great-grandparent, or of the grandparent when that child is called "parent". The
                // result is then mapped to a door texture name.
                if (R[i].transform.name.Contains("dver")) //специально для дверей
                {
                    bool door_named = false;
                    name = R[i].transform.parent.parent.parent.GetChild(0).name;
                    if (name == "parent")
                    {
                        name = R[i].transform.parent.parent.GetChild(0).name;
                    }
                    
                    // Checks run in priority order, and door_named stops a later, shorter match from
                    // overwriting an earlier one. A "red" name would also contain "r200" and "r2".
                    if (name.Contains("red"))
                    {
                        name = "r200_dveri_red";
                        door_named = true;
                    }
                    if (name.Contains("r200") && !door_named)
                    {
                        name = "r200_dveri";
                        door_named = true;
                    }
                    if (name.Contains("d1") && !door_named)
                    {
                        name = "d1_golovnoi";
                        door_named = true;
                    }
                    if (name.Contains("r2") && !door_named)
                    {
                        name = "r2_doors";
                        door_named = true;
                    }
                    if (name.Contains("sr3") && !door_named)
                    {
                        name = "sr3_dveri";
                        door_named = true;
                    }
					if (name.Contains("dr1") && !door_named)
                    {
                        name = "dr1_pricepnoi";
                        door_named = true;
                    }

				}
				// Hides the part's parent for about one in four container platform parts
				// (Random.value above 0.75).
				if((name.Contains("vagon_platforma") && name.Contains("vagon_platforma_kontener")) && Random.value > 0.75f )
				{
					R[i].transform.parent.gameObject.SetActive(false);
				}
				
                    
                if (texture_version < 0) //текстурам могут быть присвоены следующие названия:
                {
                    // random_num carries over between renderers. These freight types reroll it
                    // with a 30% chance, so the parts that follow keep the same variant until the
                    // next reroll.
                    if ((name.Contains("vagon_kritii") || name.Contains("vagon_poluvagon")) || name.Contains("vagon_cisterna"))
                    {
                        if (UnityEngine.Random.value > 0.7f)
                        {
                            random_num = UnityEngine.Random.Range(1, -texture_version + 1);
                        }
                    }
                    if (name.Contains("vagon_passenger"))
                    {
                        // Only the first passenger part rerolls; later passenger parts keep
                        // whatever random_num holds at that point.
                        if (train_passengers == true)
                        {
                            random_num = UnityEngine.Random.Range(1, -texture_version + 1);
                            train_passengers = false;
                        }
                    }

                    // Tries the drawn variant folder and then each lower one down to v2, stopping
                    // at the first hit. E.g. random_num 3 tries v3 then v2; random_num 1 tries
                    // nothing and goes straight to the base folder.
                    for (int k = random_num; k > 1; k--)
                    {
                        tex = Resources.Load(tex_path + "v" + k.ToString() + "\\" + name) as Texture;
                        if (tex)
                        {
                            break;
                        }
                    }
                }


                if (texture_version > 0) // если независимый вагон с одной текстурой
                {
                    tex = Resources.Load(tex_path + "v" + texture_version.ToString() + "\\" + name) as Texture;
                }

                // Reached after a variant miss or with version 0: tries textures\trains\ itself.
                if (!tex) //если не смогли ничего из этого найти в папках, то нужно просто загрузить текстуру, ведь она может быть уже в папке textures/trains/
                {
                    tex = Resources.Load(tex_path + name) as Texture;
                }

                if (!tex) //если уже и в обычной папке нет, значит тело вагона с его снарядами: тележки с подвесками, пантографы...
                {//действуем хитростью. отсекаем ненужную часть у названия и также ищем в папке обычной. При отсутсвии таковых, оставляем вагон без текстуры, видимо в оригинале её тоже нету
                    // Strips the part suffix to fall back to the body texture, e.g.
                    // "chs2t_telejka" loads "chs2t". With no match, the part keeps its material's
                    // texture.
                    if (name.Contains("_telejka"))
                    {
                        name = name.Replace("_telejka", "");
                        tex = Resources.Load(tex_path + name) as Texture;
                    }

                    if (name.Contains("_pantograf"))
                    {
                        name = name.Replace("_pantograf", "");
                        tex = Resources.Load(tex_path + name) as Texture;
                    }
                }


                if (tex)
                {
                    // Reads the current block first so other per-renderer overrides survive. A
                    // property block changes this renderer only, without instancing or editing the
                    // shared material.
                    R[i].GetPropertyBlock(matPropBlock);
                    matPropBlock.SetTexture("_MainTex", tex);
                    R[i].SetPropertyBlock(matPropBlock);
                }
            }
        }
    }

    public void CoupleActionWithWagon()
    {
        // Calls CoupleAction only on wagons that ask for it. The first flag is false only for
        // index 0 and the second only for the last index, so they mark whether a neighbour exists
        // before and after in array order. A lone wagon gets both false. At least one wagon is
        // needed, since wagon_tc[0] is read unconditionally.
        if ((this.Real_wagon_count == 1))
        {
            if (wagon_tc[0].coupleActionIsRequired)
            {
                wagon_tc[0].CoupleAction(false, false);
            }
            return;
        }
        if (wagon_tc[0].coupleActionIsRequired)
        {
            wagon_tc[0].CoupleAction(false, true);
        }
        if (wagon_tc[Real_wagon_count - 1].coupleActionIsRequired)
        {
            wagon_tc[Real_wagon_count - 1].CoupleAction(true, false);
        }
        for (int i = 1; i < (Real_wagon_count - 1); i++)
        {
            if (wagon_tc[i].coupleActionIsRequired)
            {
                wagon_tc[i].CoupleAction(true, true);
            }
        }
    }

    public void Start() {

        // Version 0 skips both variant branches, so only the base folder and the suffix fallbacks
        // are used.
        this.set_texture(0);

        pathanalizer = GameObject.Find("path").GetComponent<PathAnalizerForMenu>();
        points = pathanalizer.points;
        //ЗАДАЁМ РАЗМЕРЫ МАССИВОВ
        prev_point = pathanalizer.prev_point;
        next_point = pathanalizer.next_point;

        // One wagon per child; every array below is sized by this count.
        Real_wagon_count = transform.childCount;

        first_axis_distance = new float[Real_wagon_count];
        second_axis_distance = new float[Real_wagon_count];
        wagon_tc = new TrainCollisionMain[Real_wagon_count];

        // GetComponentsInChildren without includeInactive skips inactive objects, so the children
        // are activated first. wagon[i] and child i are then matched by order.
        for (int i = 0; i < Real_wagon_count; i++)
        {
            transform.GetChild(i).gameObject.SetActive(true);
        }

        wagon = transform.GetComponentsInChildren<Rigidbody>(); // поиск по всем детям трансформа данного скрипта компонентами типа Rigidbody  # Массив вагонов

        for (int i = 0; i < Real_wagon_count; i++)
        {
            wagon_tc[i] = wagon[i].GetComponent<TrainCollisionMain>();
        }

        for (int i = 0; i < Real_wagon_count; i++)
        {
            if (i == 0)
            {
                this.first_axis_distance[i] = this.wagon_tc[i].first_axis;//_Параметры_первой_колёсной_пары
            }
            else
            {
                // Spacing from the previous wagon's rear reference point to this wagon's position.
                // E.g. previous third_axis 1.2, this first_axis 1.0 and gap 0.4 give 2.6.
                this.first_axis_distance[i] = (wagon_tc[i - 1].third_axis + wagon_tc[i].first_axis) + this.between_wagon_distance;
            }
            this.second_axis_distance[i] = wagon_tc[i].second_axis;//_Параметры_второй_колёсной_пары
        }
        if (Real_wagon_count > 0)
        {
            this.last_axis_distance = wagon_tc[Real_wagon_count - 1].third_axis;//_Параметры_Последней_колёсной_пары
        }

        //ЗАДАЁМ НАЧАЛЬНОЕ ПОЛОЖЕНИЕ ПОЕЗДА
        cur = pathanalizer.Start_Point;
        increment = 1;
        // The newest history entry goes in the last slot, 101.
        points_passed_cur = points_passed_count + 1;

        if (Real_wagon_count > 0)
        {
            pos = points[cur];
            int passed_point = cur;
            // Fills the ring backwards from slot 101 with the chain of previous points: slot 101
            // holds the point before cur, slot 100 the one before that, and so on. This leaves 102
            // points of track behind the start for axis_pos to search.
            for (int i = points_passed.Length - 1; i >= 0; i--)
            {
                points_passed[i] = pathanalizer.get_prev_point(passed_point, increment);
                points_passed_increment[i] = increment;
                passed_point = points_passed[i];
            }
            // calc_speed is 0, so this returns pos, i.e. points[cur].
            pos = first_axis_pos();
            points_passed_wagon_cur = points_passed_cur;

            this.axis_P = this.pos;
            // Each wagon sits first_axis_distance behind the previous reference point, and axis_P
            // then moves second_axis_distance further back. The wagon's forward axis points from
            // its position toward that rear point.
            for (int i = 0; i < Real_wagon_count; i++)//задаём начальное положение вагонов
            {
                this.wagon[i].transform.position = this.axis_pos(this.first_axis_distance[i], this.axis_P);
                this.axis_P = this.axis_pos(this.second_axis_distance[i], this.wagon[i].transform.position);
                this.wagon[i].transform.rotation = Quaternion.LookRotation(this.axis_P - this.wagon[i].transform.position);
            }
            // Rear end of the last wagon. This call also leaves sec_point at its history slot,
            // whose point index becomes last_cur.
            this.axis_P = this.axis_pos(this.last_axis_distance, this.axis_P);
            last_cur = points_passed[sec_point];
            this.CoupleActionWithWagon();
        }
    }

    // определение координат передней оси путём движения по точкам (EN - axis of movement to front points)
    private Vector3 first_axis_pos()
    {
        // Advances pos by calc_speed along the path, moving straight toward the current target
        // point if it is at least that far. Otherwise each pass records cur and increment in the
        // next ring slot (slot 101 wraps to 0), keeps as left_speed the distance still owed past
        // the recorded point, and adds the next segment to dist. E.g. calc_speed 5, 3 to cur and a
        // next segment of 4 give left_speed 2 and dist 7, so the result lies 2 past the recorded
        // point toward points[cur].
        float dist = Vector3.Magnitude(this.points[cur] - this.pos);
        float left_speed = 0f;
        if (dist >= this.calc_speed)
        {
            return (this.pos + (Vector3.Normalize(this.points[cur] - this.pos) * this.calc_speed));
        }
        while (dist < this.calc_speed)
        {
            this.points_passed_cur = (this.points_passed_cur > points_passed_count) ? 0 : (this.points_passed_cur + 1);
            this.points_passed[this.points_passed_cur] = this.cur;
            this.points_passed_increment[this.points_passed_cur] = this.increment;
            pathanalizer.get_next_point(this.cur, this.increment);
            left_speed = this.calc_speed - dist;
            dist += Vector3.Magnitude(this.points[this.cur] - this.points[this.points_passed[this.points_passed_cur]]);
        }
        return (this.points[this.points_passed[this.points_passed_cur]] + (Vector3.Normalize(this.points[this.cur] - this.points[this.points_passed[this.points_passed_cur]]) * left_speed));
    }

    // определение координат задней оси путём определения последней точки предыдущей точки "относительно оси", когда достигается дистанция до оси (EN - Axis of subsequent axles)
    private Vector3 axis_pos(float use_dist, Vector3 pos)
    {
        // Finds the point use_dist, in straight-line distance, behind pos among the passed points.
        // It walks the ring backwards from points_passed_wagon_cur (slot 0 wraps to 101) until a
        // point is at least use_dist away, comparing squared lengths to avoid square roots. This
        // relies on the history reaching that far.
        this.sec_point = -1;
        float use_dist_pow = use_dist * use_dist;
        int point = this.points_passed_wagon_cur;
        int diff = 0;
        while (Vector3.SqrMagnitude(pos - this.points[this.points_passed[point]]) < use_dist_pow)
        {
            point = (point > 0) ? (point - 1) : (points_passed_count + 1);
            diff++;
        }
        this.sec_point = point;
        // diff 0 means the starting point is already far enough, so the result lies use_dist from
        // pos straight toward it.
        if (diff == 0)
        {
            this.ret_pos = pos - (use_dist * Vector3.Normalize(pos - this.points[this.points_passed[this.sec_point]]));
        }
        else
        {
            // The newer neighbour slot, whose point is still inside use_dist; slot 101 wraps to 0.
            this.sec_point_next = (this.sec_point > (points_passed_count + 1 - 1)) ? 0 : (this.sec_point + 1);

            float dist, dist2;
            dist = Vector3.Magnitude(this.points[this.points_passed[this.sec_point]] - pos);
            dist2 = Vector3.Magnitude(this.points[this.points_passed[this.sec_point_next]] - pos);
            // Interpolates by distance from pos between the near point (dist2) and the far one
            // (dist). E.g. dist2 1, dist 3 and use_dist 2 give 0.5, the segment midpoint. This is
            // linear in distance, not an exact circle-segment intersection.
            float left_dist = (use_dist - dist2) / (dist - dist2);
            this.ret_pos = this.points[this.points_passed[this.sec_point_next]] + (left_dist * (this.points[this.points_passed[this.sec_point]] - this.points[this.points_passed[this.sec_point_next]]));
        }
        // The next axle's search resumes here, which is why axles must be queried from front to
        // back.
        this.points_passed_wagon_cur = this.sec_point;
        return this.ret_pos;
    }

    void Update() { }
}
