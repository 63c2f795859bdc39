using System;
using System.Collections.Generic;
using UnityEngine;
// ReSharper disable All

[Serializable]
public class GameData
{
	public GameData(float _version, string _level, string _task, string _train, int _train_color_version, int _train_power_type, int _difficulty, int _season, int _time_of_day, int _sediment)
	{
		this.version = _version;
		this.level = _level;
		this.task = _task;
		this.train = _train;
		this.train_color_version = _train_color_version;
		this.train_power_type = _train_power_type;
		this.difficulty = _difficulty;
		this.season = _season;
		this.time_of_day = _time_of_day;
		this.sediment = _sediment;
	}

    /// <summary>
    /// Must be called before the collections are filled. It replaces every collection with an empty
    /// one, dropping existing contents, and leaves the plain arrays untouched.
    /// </summary>
    public void ItitArrays()
    {
        DummyTrains = new Dictionary<string, DummyTrainData>();
        FreeTrains = new Dictionary<string, FreeTrainData>();
        MainTrains = new Dictionary<string, MainTrainData>();
        Cars = new Dictionary<string, CarData>();
        this.Pereezd = new Dictionary<string, PereezdData>();
        switch_state = new List<int>();
        switch_last_switcher = new List<int>();
        blocks = new Dictionary<int, int>();
        blocks_reserve = new Dictionary<int, int>();
        paths = new Dictionary<int, int>();
        paths_reserve = new Dictionary<int, int>();
        RP_blocks = new Dictionary<int, int>();
        blockersState = new List<string>();
        Messages_list = new List<Message_with_actions_Data>();
        ukazatel_enabled = new Dictionary<string, int>();
    }

    #region Аргументы
    #region Общие
    public float version;
    public string level;
    public string task;
    public string train;
    public int train_color_version;
    public int train_power_type;
    public int difficulty;
    public int season;
    public int time_of_day;
    public int sediment;
    public bool realistic_mode_value;
    public bool open_door_progress_enabled;
    public bool check_not_fully_complete_sorting_targets_running;
    public int check_not_fully_complete_sorting_targets_count;
    public float timer;
    public float score;
    public int score_add;
    public bool crane_mode;
    public int sortType;
    public bool crane_mode_messages;
    public bool train_breakdown;//Проверка на поломку
    public bool AI_trains_breakdown;//Случайиные поломки AI поезбов
    public float timeOfDay;
    public float offsetX;
    public float offsetY;
    public float offsetXRain;
    public float offsetYRain;

    public Vector3 train_averagePos_save;
    public Quaternion train_averageQuat_save;

    public Vector3 train_first_wagon_pos_save;
    public Vector3 train_last_wagon_pos_save;

	public Vector3[] camera_transform_save_position;
	public Quaternion[] camera_transform_save_rotation;
	public Vector3[] camera_transform_save_scale;
	#endregion
    #region Данные Данные второстепенных поездов
    /// <summary>
    /// Dictionary fields are skipped by UnityEngine.JsonUtility; with Newtonsoft.Json they are
    /// written out.
    /// </summary>
    public Dictionary<string, DummyTrainData> DummyTrains;
    #endregion
    #region Данные Данные свободных поездов
    public Dictionary<string, FreeTrainData> FreeTrains;
    #endregion
    #region Данные Данные основных поездов
    public Dictionary<string, MainTrainData> MainTrains;
    #endregion
    #region Данные Данные одиночных вагонов
    public Dictionary<string, CarData> Cars;
    #endregion
    public Dictionary<string, PereezdData> Pereezd;
	#region Сохранение стрелок

	public int PA_last_type;
	public int PA_target_number_cur;
	public int PA_target_number_last_added;
    
    /// <summary>
    /// Fixed arrays such as this one are not created by ItitArrays; they stay null until assigned.
    /// </summary>
    public Targets_Queue[] PA_targets_queue;
    

    public List<int> switch_state;//стрелки, положения
    public List<int> switch_last_switcher;
    public Dictionary<int, int> blocks;//состояния блоков
    public Dictionary<int, int> blocks_reserve;//предварительное состояние(занятость) блоков
    public Dictionary<int, int> paths;//занятость маршрутов
    public Dictionary<int, int> paths_reserve;//предварительная занятость маршрутов
    public Dictionary<int, int> RP_blocks;//затригеренные стоп-блоки
    public List<string> blockersState;//состояние блокеров
    #endregion
    #region Сохранение поворотного круга
	public bool RS_Rotate_To_Next_Line_running;
	public int RS_curAngleIndex;
	public int RS_lastAngleIndex;
	public float RS_angle;
	public float RS_curAngle;
	public int RS_last_connection;
	public int RS_cur_connection;
    public float RS_rotation_increment;//скорость вращения
    #endregion
    #region Сохранение сообщений из трансляции
    /// <summary>
    /// Stays 60 unless changed; the constructor does not set it.
    /// </summary>
    public int Max_wagon_count = 60;
    public int cur_message;
    public int last_added_message;
    public Message[] messages;
    public List<Message_with_actions_Data> Messages_list;

	#endregion
	#region Сохранение последней аварии
	public float TC_last_crash_time;
    public int TC_last_crashed_train;
    #endregion
    #region Очистка путей и вагонов от снега

    public bool clean_path_coroutine_running;
    public int num_of_trains_to_clean;
    public int points_passed_count;
    /// <summary>
    /// Two-dimensional array, which UnityEngine.JsonUtility does not serialize.
    /// </summary>
    public int[,] points_passed_to_clean;
    public bool[] member_require_cleaning;
    
    public Vector3[] pos_of_member_to_clean;
    public bool[] clean_main_id;
    public int[] id_to_clean;
    #endregion

    public int randomSnowdriftsGeneratorState;
    public SnowdriftsData[] snowdrifts;
    public Dictionary<string, int> ukazatel_enabled;

    public int currentTarget;
	public TargetsData[] targets;

	/// <summary>
	/// -1 is the default before any passenger target is active.
	/// </summary>
	public int lastActivePassenderTarget = -1;
    #endregion

}

[Serializable]
public class PereezdData
{
    public bool closeShlagbaumrunning;
    public bool open;
    public bool trainInside;

	public Quaternion rotation1;
	public Quaternion rotation2;
}

[Serializable]
public class DummyTrainData
{
    #region General_variables
    public string sourceName;//"имя источника"

    public bool enabled;//включён ли поезд

    public int train_id;//айди поезда

    public int seed;//сид для подмены вагонов(при их отсутствии)

    public int start_cur;
    public int start_increment;

    public int Real_wagon_count;//реальное кол-во вагов. Может отличаться от оставшегося кол-ва, если часть вагонов остались в других поездах
    #endregion
    #region Состояния поезда

    public bool reversed;//состояние попытки reverseAiAction
    public bool need_early_reserve;
    public bool train_collided;//столкнулся с каким либо объектом
    
    public bool train_hidden;//спрятан
    #endregion
    #region Perf_section

    public float speed; //скорость
    public int speed_sign;//направление
    public float crash_brake_force;//Сила, с которой при авариях тормозит состав. Она в дальнейшем уменьшается
    public int station_side_cur;//сторона прибытия на станцию
    
    public int cur;//последняя точка
    /// <summary>
    /// -1 is the default for both reserved points.
    /// </summary>
    public int reserved_point = -1;
    public int early_reserved_point = -1;

    /// <summary>
    /// Step direction along the path points; the menu train passes it to get_next_point and
    /// get_prev_point.
    /// </summary>
    public int increment;
    public Vector3 pos;//позиция локомитва
    public Vector3 pos_for_reverse;//Запись начальной позиции вагона за несколько обработок в структуре поезда

    public int[] points_passed;//Точки, пройденные за время последней обработки. В дальнейшем их система позиций будет смещена наперёд
    public int[] points_passed_increment;
    public int points_passed_cur;//Последняя пройденная точка с учётом смещения

    public int next_block_point;
    public int last_next_block_point;
    public int last_reserved_next_block_point;

    public int next_next_block_point;
    public int next_block_semaphore;

    public int lastblock;
    public int lastpoint;
    public bool station;//едем ли по станции
    public int station_path_cur;
    public int station_num_cur;
    public bool station_loading;
    public int Station_Stop_state;//записывает в какой проверке остановился поезд
    public bool reserved;//занят ли путь

    public int station_type_to_use = -1;

    public int point_to_check;//точка, занятость который проверяется в данный момент
    public int block_to_check;//блок, занятость которого проверяется в данный момент

    public bool curoccupation;//занят ли текущий блок
    #endregion
    #region Lights

    public bool headlight_status;//свет каждого вагона
    public bool insidelight_status;//свет внутри каждого вагона
    #endregion
    #region Carriages
    public bool[] wagon_collided;//короткая авария
    #endregion
    #region Doors
    public bool doors_status;
    public bool doors_moving;
    public float door_anim;
    #endregion
    #region Episode

    public bool hide_train_running;//ожидание перед тем, как поезд исчезнет
    #endregion
    #region PA

    public bool check_collision_running;//Фоновая проверка столкновений
    #endregion
    #region Crush
    public byte[] collision_type;
    #endregion
    public byte[] userType;

    #region Dummy Details
    public bool ask_reverse_action_running;
    public bool emergency_stop_running;
    public bool reverse_and_go_away_running;
    public bool repair_train_running;

    public int repair_train_start_state;

    public bool service_stop_running;
    
    public bool convert_to_freetrain_running;
    public int convert_to_freetrain_start_state;

    public bool reverse_not_double_sided_train_running;
    public bool force_crash_train_running;

    public int reverse_and_go_away_state_start;

    public bool dummy_go_to_line_running;
    public bool dummy_go_to_line_with_raycast_running;
    public bool brakedown_train_running;

    public bool[] need_to_station;
    public bool[] has_broken_wheels;
    public int[] wagon_reversed_int;

    public bool[] wagonGameObjectActive;
    public Vector3[] wagonRBPosition;
    public Quaternion[] wagonRBRotation;
    public Vector3[] wagonRBVelocity;
    public Vector3[] wagonRBAngularVelocity;
    #endregion
}

[Serializable]
public class FreeTrainData
{
    #region General_variables

    public bool enabled;

    public int train_id;

    /// <summary>
    /// Defaults to -1, unlike the seed fields in DummyTrainData and CarData, which default to 0.
    /// </summary>
    public int seed = -1; //для подмены вагонов

    public int Real_wagon_count;
    public int disconnect_index;
    public int index_for_target;
    #endregion
    #region Состояния вагонов

    public bool reversed;
    public float after_collision_speed_multiplier;
    /// <summary>
    /// Defaults to 1, so a newly created entry does not scale G-force.
    /// </summary>
    public float G_force_mult = 1f;
    #endregion
    #region Прожектора

    public bool headlight_status;//свет каждого вагона
    public bool insidelight_status;//свет внутри каждого вагона
    #endregion
    #region Состояния вагонов

    public bool[] wagon_collided;//короткая авария
    
    public bool train_collided;
    public bool last_collided_with_main;
    #endregion
    #region Perf_section

    public float speed;
    public int speed_sign;
    public int increment;
    public int station_side_cur;
    public int station_number_cur;
    public int station_path_number_cur;
    public int station_type_cur;
    public int cur;

    public int start_cur;

    public int start_increment;
    public Vector3 pos;
    public Vector3 pos_for_reverse;//Запись начальной позиции вагона за несколько обработок в структуре поезда

    public int[] points_passed;//Точки, пройденные за время последней обработки. В дальнейшем их система позиций будет смещена наперёд
    public int[] points_passed_increment;
    public int points_passed_cur;                    //Последняя пройденная точка с учётом смещения

    public int next_block_point;
    public int lastblock;
    public int lastpoint;
    public bool station;

    public float[] first_axis_distance;

    #endregion
    #region Doors
    public bool doors_status;
    public bool doors_moving;
    public float door_anim;
    #endregion
    #region Dummy Details

    public bool repair_train_running;
    public int repair_train_state;

    public bool hide_train_running;//ожидание перед тем, как поезд исчезнет

    public bool repair_train_functionality_running;

    public bool freetrain_move_to_right_distance_running;//останавливает поезд в том случае когда он не в состоянии доехать до нужной точки
    public float freetrain_move_to_right_distance_anim;

    public bool brake_on_braker_running;
    public float brake_on_braker_anim;
    public float braker_speed_limit;
    #endregion
    #region Crush
    public bool[] trainIsControlling;
    public byte[] collision_type;
    #endregion
    #region Optimisation
    public bool[] wagonGameObjectActive;
    public Vector3[] wagonRBPosition;
    public Quaternion[] wagonRBRotation;
    public Vector3[] wagonRBVelocity;
    public Vector3[] wagonRBAngularVelocity;

    public int[] wagon_id;
    #endregion
    public byte[] userType;
    public bool[] need_to_station;
    public bool[] has_broken_wheels;
    public int[] wagon_reversed_int;

    public List<float> wagon_door_anim;
    public List<float> wagon_animationTime_1;
    public List<float> wagon_animationTime_2;
    public List<float> wagon_repair_mode;
    public List<float> wagon_repair_mode_sign;
}

[Serializable]
public class MainTrainData
{
    #region General_variables
    public bool enabled;

    public int train_id;

    public bool contains_repair_wagon;//если оперативно-ремонтный поезд
    public float repair_mode;
    public bool train_need_to_station;

    public bool contains_snowplow_wagon;//если снегоуборочный поезд

    public bool contains_broken_wheels_wagon;

    public float snowplow_mode;

    public int Real_wagon_count;//реальное кол-во вагов. Может отличаться от оставшегося кол-ва, если часть вагонов остались в других поездах
    public int disconnect_index;//Индекс вагона, от которого отсоединились вагоны в случае разрыва поезда
    public int index_for_target;
    #endregion
    #region Электроэнергия

    public float fuel; //запас топлива
    /// <summary>
    /// Defaults to 1, unlike fuel, which defaults to 0.
    /// </summary>
    public float resource = 1f;
    #endregion

    
    public int freetrain_start_index;
    public float freetrain_distance;
    public float freetrain_distance_to_set;
    
    public bool connect_status;//подключены ли вагоны
    public bool headlight_status;//свет каждого вагона
    public bool insidelight_status;//свет внутри каждого вагона
    public bool all_power_status;

    

    #region Состояния вагонов
    public Vector3 pos;
    public Vector3 pos_for_reverse;//Запись начальной позиции вагона за несколько обработок в структуре поезда

    public bool reversed;
    public int reversed_int;

    public bool[] wagon_collided;//короткая авария
    public bool train_collided;
    #endregion

    public float speed;
    public int speed_sign;
    public float engine_force_cur;
    public float crash_brake_force;//Сила, с которой при авариях тормозит состав. Она в дальнейшем уменьшается

    #region Переменные-указатели
    public int increment;
    public int station_side_cur;//сторона прибытия на станцию

    public int station_number_cur;
    public int station_path_number_cur;
    public int station_type_cur;
    public int station_number_last;

    public int cur;
    public int start_cur;
    public int[] start_points;
    public int start_increment;
    public int[] points_passed;//Точки, пройденные за время последней обработки. В дальнейшем их система позиций будет смещена наперёд
    public int[] points_passed_increment;//Точки, пройденные за время последней обработки. В дальнейшем их система позиций будет смещена наперёд
    public int points_passed_cur;                    //Последняя пройденная точка с учётом смещения

    
    public int lastblock;
    public int lastpoint;

    public int block_point_to_check;
    public int block_point_to_check_increment;

    public bool reserved;
    public int last_reserved_next_block_point;
    public int next_block_point;
    public bool shock_coroutine_running;
    
    public int shock_type;
    public int shock_type_last;

    public float shock_time;
    public float shock_speed_time;
    #endregion
    
    public bool allow_door_open;
    #region Двери
    public bool doors_status;
    public bool doors_moving;
    public float door_anim;
    #endregion
    public bool freetrain_move_to_right_distance_running;//останавливает поезд в том случае когда он не в состоянии доехать до нужной точки
    public bool turn_repair_mode_coroutine_running;//корутина отвечающая за сбрасывание состояния ремонта при различных авариях
    public bool turn_repair_mode_is_going_to_be_on;

    public bool repair_train_functionality_running;//обеспечивает цикл ремонта поезда

    public bool turn_snowplow_mode_coroutine_running;
    public float turn_snowplow_mode_coroutine_Plug;
    public float turn_snowplow_mode_coroutine_PlugNiz;
    public int turn_snowplow_mode_coroutine_status;
    #region Optimisation
    public bool[] trainIsControlling;
    public byte[] collision_type;

    public bool[] wagonGameObjectActive;
    public Vector3[] wagonRBPosition;
    public Quaternion[] wagonRBRotation;
    public Vector3[] wagonRBVelocity;
    public Vector3[] wagonRBAngularVelocity;

    public int[] wagon_id;
    #endregion
    public byte[] userType;
    public bool[] need_to_station;
    public bool[] has_broken_wheels;
    public int[] wagon_reversed_int;

    
    #region Realtime
    public List<float> wagon_door_anim;
    public List<float> wagon_animationTime_1;
    public List<float> wagon_animationTime_2;
    public List<float> wagon_repair_mode;
    public List<float> wagon_repair_mode_sign;
    public List<float> wagon_snowplow_mode;
    public List<float> wagon_snowplow_animation;
    #endregion
}

[Serializable]
public class CarData
{
	#region General_variables
	
    public string sourceName;//"имя источника"

    public bool enabled;//включён ли поезд

    public int car_id;//айди поезда

    public int seed;//сид для подмены вагонов(при их отсутствии)

    public int start_cur;
    public int start_increment;
    #endregion
    #region Состояния поезда
    public bool car_collided;//столкнулся с каким либо объектом
    #endregion
    #region Perf_section

    public float speed; //скорость
    public int speed_sign;//направление
    public float crash_brake_force;//Сила, с которой при авариях тормозит состав. Она в дальнейшем уменьшается
    public int cur;//последняя точка

    public int increment;
    public Vector3 pos;//позиция локомитва

    public int[] points_passed;//Точки, пройденные за время последней обработки. В дальнейшем их система позиций будет смещена наперёд
    public int points_passed_cur;//Последняя пройденная точка с учётом смещения

    public int next_block_point;

    public bool curoccupation;//занят ли текущий блок
    #endregion
    #region Lights

    public bool headlight_status;//свет каждого вагона
    public bool insidelight_status;//свет внутри каждого вагона
    #endregion

    public bool collider_ahead;
    public bool carCollision_collided;
    public bool hide_car_running;
    public bool unhide_car_running;

    public bool carGameObjectActive;
    public bool carParentObjectActive;

    public Vector3 carRBPosition;
    public Quaternion carRBRotation;
    public Vector3 carRBVelocity;
    public Vector3 carRBAngularVelocity;
}

[Serializable]
public class Message_with_actions_Data
{
	public string time;//	Время сообщения
	public string text;//	Текст сообщения
	public int type;//	Тип действия
	public int train_id;
	public int wagon_id;
	public bool deletable;
}

[Serializable]
public class TargetsData
{
    public int type;
    public int station;
    public int path;

    public float start;
    public float end;
    public float start_checked;
    public float end_checked;

    public string gameobject_name;
    public string targetString;

    public float completeTime;

    public float timeLimit;
    public float timeLimit2;
    public float timeLimit_fluctuation;

    public int train_id;
    public int wagonForFreetrainReference;
    public bool check_free_part;
    public int[] wagons_tc_wagon_id;
    public int[] wagons_tc_full_wagon_id;
}

[Serializable]
public class SnowdriftsData
{
    public bool enabled;
    public bool[] vertexCleaned; //Все вершины в сугробе
    public Vector3	position; //Позиция сугроба
    public Quaternion rotation; //Наклон сугробов

    public float opacity;
}
