using UnityEngine;

/// <summary>
/// Minimap camera. It keeps the orthographic size between max_zoom, the closest view, and min_zoom,
/// the whole-map view, and rescales markers and map shading to match.
/// </summary>
public class CameraMinimap : MonoBehaviour
{

    //default values
    public float min_zoom; //дефолтный минимальный зум
    /// <summary>
    /// Despite the name, this is the smallest orthographic size, so it is the closest zoom-in, and
    /// it is passed to Clamp as the lower bound.
    /// </summary>
    private float max_zoom = 100f; //минимальный зум
    private float zoom_memory; //запоминаем зум в точке-куда-приблизиться
    private Camera cam; //интерфейсная камера
    private float temp; //переменная-модификатор для разных вычислений
    private Renderer rend; //рендерер карты для определения границ карты
    private Vector3 pos; //переменная с конечной позицией камеры
    private Vector3 last_train_pos; //переменная с последней позицей поезда, для слежения за поездом
    private Transform main_transform; //трансформ для маркера положения поезда на карте
    private Transform target_transform; //трасформ для таргета-маркера на карте (что-куда-ехать)
    private Transform target_freetrain_diplay_transform; //трансформ для отображения стрелки (куда?) в фрии-поезде
    private Vector3 main_scale; //дефолтный скейл маркера поезда
    private Vector3 target_scale; //дефолтный скейл таргет-маркера
    private Vector3 point_memory; //позиция тача на панели навигации
    private Vector3 pos_memory; //позиция камеры для режима навигации (туда, куда навигируем)
    private Vector3 target_freetrain_diplay_scale; //дефаулт-скейл для маркера-гида фрии-поезда
    private Vector3 target_freetrain_diplay_minimal_scale; //скейл дефаулт-скейла для маркера-гида фрии-поезда

    private ObjectsGenerator objgen; //объект-генератор для доступа из этого скрипта к параметрам основного скрипта


    //возвращает текущий ортографический размер камеры
    public float GetCurrentZoom()
    {
        return cam.orthographicSize;
    }

    //метод для установки скейла маркера-гида для фрии-поезда
    public void SetFreetrainTargetMimimalScale(float scale)
    {
        target_freetrain_diplay_minimal_scale = new Vector3(scale, scale, scale);
    }

    //метод для плавного перехода камеры к позиции поезда
    public void anim_minimap_camera_position_to_follow_main_train(Vector3 from_pos,float anim)
    {
        // Real_wagon_count >> 1 picks the middle wagon. For example, 5 wagons gives index 2.
        pos.x = objgen.maintrain.wagon[objgen.maintrain.Real_wagon_count >> 1].position.x;
        pos.z = objgen.maintrain.wagon[objgen.maintrain.Real_wagon_count >> 1].position.z;
        transform.position = Vector3.Lerp(from_pos, pos, anim);
    }

    //метод для плавного перехода и зума камеры по переданной позиции
    public void anim_minimap_camera_pos_and_zoom(Vector3 from_pos, Vector3 to_pos, float start_zoom, float anim)
    {
        // Both ends keep the current height, so the lerp only moves the camera across the map
        // plane.
        from_pos.y = transform.position.y;
        to_pos.y = transform.position.y;

        transform.position = Vector3.Lerp(from_pos, to_pos, anim);
        // When anim reaches 1 the zoom is fully in, at max_zoom.
        zoomAbsolute(Mathf.Lerp(start_zoom, max_zoom, anim));

    }

    //метод для установки позиции камеры в позицию второго (по центру) вагона основного поезда
    public void minimap_camera_position_to_follow_main_train()
    {
        // Wagon 0 is used only to detect movement. The camera is moved only when the train has
        // moved since the last update.
        if (objgen.maintrain.wagon[0].transform.position != last_train_pos)
        {
            pos.x = objgen.maintrain.wagon[objgen.maintrain.Real_wagon_count >> 1].position.x;
            pos.z = objgen.maintrain.wagon[objgen.maintrain.Real_wagon_count >> 1].position.z;
            transform.position = pos;
            last_train_pos = objgen.maintrain.wagon[0].transform.position;
        }
    }

    //метод для сброса позиции камеры на позицию второго (по центру) вагона основного поезда
    public void minimap_reset_pos()
    {
        pos.x = objgen.maintrain.wagon[objgen.maintrain.Real_wagon_count >> 1].position.x;
        pos.z = objgen.maintrain.wagon[objgen.maintrain.Real_wagon_count >> 1].position.z;
        transform.position = pos;
        last_train_pos = objgen.maintrain.wagon[0].transform.position;
    }

    //метод для мгновенного перемещения камеры в переданную позицию
    public void minimap_set_camera_to_pos(Vector3 set_pos)
    {
        pos.x = set_pos.x;
        pos.z = set_pos.z;
        transform.position = pos;
    }

    //метод-заглушка для свободной камеры (без слежения)
    public void minimap_camera_position_to_free()
    {

    }

    //метод для абсолютного зума камеры
    public void zoomAbsolute(float zoom_value)
    {

            // temp is 0 when fully zoomed in and 1 when fully out. For example, with min_zoom 500
            // and size 300, temp = 200/400 = 0.5. Markers shrink to zero when zoomed in, and the
            // freetrain guide shrinks to its minimal scale.
            cam.orthographicSize = Mathf.Clamp(zoom_value, max_zoom, min_zoom);
            temp = (cam.orthographicSize - max_zoom) / (min_zoom - max_zoom);
            rend.material.SetFloat("_Amount", Mathf.Lerp(-1.5f, min_zoom * 0.003f, temp));
            main_transform.localScale = Vector3.Lerp(Vector3.zero, main_scale, temp);
            target_transform.localScale = Vector3.Lerp(Vector3.zero, target_scale, temp);
            target_freetrain_diplay_transform.localScale = Vector3.Lerp(target_freetrain_diplay_minimal_scale, target_freetrain_diplay_scale, temp);

    }

    //метод для зума камеры
    public void zoom(float zoom_value)
    {

        cam.orthographicSize = Mathf.Clamp(cam.orthographicSize + zoom_value, max_zoom, min_zoom);
        temp = (cam.orthographicSize - max_zoom) / (min_zoom - max_zoom);
        rend.material.SetFloat("_Amount", Mathf.Lerp(-1.5f, min_zoom * 0.003f, temp));
        main_transform.localScale = Vector3.Lerp(Vector3.zero, main_scale, temp);
        target_transform.localScale = Vector3.Lerp(Vector3.zero, target_scale, temp);
        target_freetrain_diplay_transform.localScale = Vector3.Lerp(target_freetrain_diplay_minimal_scale, target_freetrain_diplay_scale, temp);

    }

    //метод для зума камеры с десктопа
    public void zoom_to_point(float zoom_value)
    {

        // The same rescaling as zoom, but the camera also slides from pos_memory towards
        // point_memory. It is 0% of the way at the zoom saved by zoom_mem and 100% at max_zoom.
        cam.orthographicSize = Mathf.Clamp(cam.orthographicSize + zoom_value, max_zoom, min_zoom);
        temp = (cam.orthographicSize - max_zoom) / (min_zoom - max_zoom);
        float temp_memory_camera_size = (zoom_memory - cam.orthographicSize) / (zoom_memory - max_zoom);
        rend.material.SetFloat("_Amount", Mathf.Lerp(-1.5f, min_zoom * 0.003f, temp));
        main_transform.localScale = Vector3.Lerp(Vector3.zero, main_scale, temp);
        target_transform.localScale = Vector3.Lerp(Vector3.zero, target_scale, temp);
        target_freetrain_diplay_transform.localScale = Vector3.Lerp(target_freetrain_diplay_minimal_scale, target_freetrain_diplay_scale, temp);

        // At the closest zoom the position is left as it is.
        if (cam.orthographicSize > max_zoom)
        {
            transform.position = Vector3.Lerp(pos_memory, point_memory, temp_memory_camera_size);
        }
    }

    //метод для зума камеры с мобайла
    public void zoom_to_point_touch(float zoom_value)
    {

        // The factor multiplies the size saved by zoom_mem, not the current size, so pinch
        // gestures do not compound. For example, 400 * 0.5 gives 200.
        cam.orthographicSize = Mathf.Clamp(zoom_memory * zoom_value, max_zoom, min_zoom);
        temp = (cam.orthographicSize - max_zoom) / (min_zoom - max_zoom);
        float temp_memory_camera_size = (zoom_memory - cam.orthographicSize) / (zoom_memory - max_zoom);
        rend.material.SetFloat("_Amount", Mathf.Lerp(-1.5f, min_zoom * 0.003f, temp));
        main_transform.localScale = Vector3.Lerp(Vector3.zero, main_scale, temp);
        target_transform.localScale = Vector3.Lerp(Vector3.zero, target_scale, temp);
        target_freetrain_diplay_transform.localScale = Vector3.Lerp(target_freetrain_diplay_minimal_scale, target_freetrain_diplay_scale, temp);

        if (cam.orthographicSize > max_zoom)
        {
            transform.position = Vector3.Lerp(pos_memory, point_memory, temp_memory_camera_size);
        }
    }

    //метод для установки стартовой позиции при зуме в точку
    public void zoom_mem(Vector3 point)
    {
        // The point is expected in 0..1 viewport units. It is offset from the centre with the
        // signs flipped, then scaled by the visible world width (2 * aspect * size) and height (2
        // * size). For example, x 0.75, aspect 2 and size 100 give (0.5 - 0.75) * 400 = -100.
        point_memory.x = 0.5f - point.x;
        point_memory.z = 0.5f - point.y;
        point_memory.y = 0;
        point_memory.x *= 2f * cam.aspect * cam.orthographicSize;
        point_memory.z *= 2f * cam.orthographicSize;
        point_memory += transform.position;

        // The target stays inside the map renderer's bounds.
        point_memory.x = Mathf.Clamp(point_memory.x, rend.bounds.min.x, rend.bounds.max.x);
        point_memory.z = Mathf.Clamp(point_memory.z, rend.bounds.min.z, rend.bounds.max.z);

        // zoom_to_point and zoom_to_point_touch measure progress from this size and position, so
        // this must be called before them.
        zoom_memory = cam.orthographicSize;
        pos_memory = transform.position;
    }

    //метод для движения камеры путем перетаскивания
    public void move(Vector3 move_value)
    {
        // The drag's screen y maps to world z, and the drag is scaled to world units the same way
        // as in zoom_mem. The camera moves opposite to the drag.
        move_value.z = move_value.y;
        move_value.y = 0;
        move_value.x *= 2f * cam.aspect * cam.orthographicSize;
        move_value.z *= 2f * cam.orthographicSize;
        pos = transform.position;
        pos -= move_value;

        // Panning is limited to the map bounds.
        pos.x = Mathf.Clamp(pos.x, rend.bounds.min.x, rend.bounds.max.x);
        pos.z = Mathf.Clamp(pos.z, rend.bounds.min.z, rend.bounds.max.z);

        transform.position = pos;
    }

    //делегат для выбора метода в Апдейте в зависимости от стадии игры
    public delegate void delegate_minimap_camera_position();
    /// <summary>
    /// Update calls this each frame. It starts as the empty free-camera method, and other code
    /// switches it to a follow method.
    /// </summary>
    public delegate_minimap_camera_position minimap_camera_position;

    //в старте
    void Start()
    {
        // This must be assigned before the first Update, or the call there fails on a null
        // delegate.
        minimap_camera_position = minimap_camera_position_to_free;
        cam = GetComponent<Camera>();
        objgen = GameObject.Find("objects").GetComponent<ObjectsGenerator>();
        string level_scheme = GameObject.Find("objects").GetComponent<ObjectsGenerator>().Level_name + "_scheme(Clone)";
        rend = GameObject.Find(level_scheme).GetComponentInChildren<Renderer>();

        //центрирование камеры на переданную карту
        Vector3 posa = rend.bounds.center;
        // The camera sits at a fixed height above the map. Only x and z change after this.
        posa.y = 500;
        transform.position = posa;
        pos = transform.position;
        //дефолтный ортографик сайз
        float ortho_size = rend.bounds.size.z;
        // The size is chosen so that both map dimensions fit. For example, with an 800x600 map and
        // aspect 2, z 600 beats 800/2 = 400, so min_zoom = 600/2 + 200 = 500.
        if (ortho_size < (rend.bounds.size.x / cam.aspect))
        {
            ortho_size = rend.bounds.size.x / cam.aspect;
        }

        min_zoom = ortho_size / 2 + 200;

        cam.orthographicSize = min_zoom;

        //трансфомы и скейлы для таргет-маркеров позиции поезда и цели на карте
        main_transform = GameObject.Find("minimapMainTrain").GetComponentInChildren<Transform>();
        // Marker base scales grow with min_zoom, so larger maps get larger markers at full
        // zoom-out.
        main_scale = main_transform.localScale * min_zoom * 0.0003f;
        target_transform = transform.parent.Find("minimap_target").GetComponent<Transform>();
        target_scale = target_transform.localScale * min_zoom * 0.0003f;

        //трансформ и скейлы для таргет-маркера для фрии-поезда
        target_freetrain_diplay_transform = GameObject.Find("interface(Clone)").transform.Find("minimap_freetrain_disp_target").GetComponentInChildren<Transform>();
        target_freetrain_diplay_scale = target_transform.localScale * min_zoom * 0.0002f;
        target_freetrain_diplay_minimal_scale = new Vector3(30, 30, 30); 

        //установка параметров для шейдера затемнения
        temp = (cam.orthographicSize - max_zoom) / (min_zoom - max_zoom);
        rend.material.SetFloat("_Amount", Mathf.Lerp(-1.5f, min_zoom * 0.003f, temp));
        main_transform.localScale = Vector3.Lerp(Vector3.zero, main_scale, temp);
        target_transform.localScale = Vector3.Lerp(Vector3.zero, target_scale, temp);
        target_freetrain_diplay_transform.localScale = Vector3.Lerp(target_freetrain_diplay_minimal_scale, target_freetrain_diplay_scale, temp);
    }

    //в апдейте
    void Update()
    {
        minimap_camera_position();
    }
}
