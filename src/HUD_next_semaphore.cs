using UnityEngine;

/// <summary>
/// Colours the driver's panel lamp for the next signal: red if its block or path is taken, yellow
/// if the block after it is taken, otherwise green.
/// </summary>
public class HUD_next_semaphore : MonoBehaviour {
    public Color color_red_on;
    public Color color_green_on;

    public Color color_yellow_on;

    private Color curcolor;

    private MaterialPropertyBlock propBlock;
    private int colorID;

    private MainTrain maintrain;
    private int block;
    private int path;
    private int point1;
    private int point2;
    private int[] points_block;
    private int[] points_path;

    public int status = -1;
    private int laststatus = -1;

    public bool next_block_status;
    private bool last_next_block_status = false;

    private int[] blocks;
    private int[] paths;

    private Renderer rend_light;

    private int block_point_to_check;
    private int block_point_to_check_increment;

    private PathAnalizer pathanalizer;

    void Start()
    {
       
        pathanalizer = GameObject.Find("path").GetComponent<PathAnalizer>();

        maintrain = GameObject.Find("train").GetComponent<MainTrain>();
        blocks = pathanalizer.GetComponent<PathAnalizer>().blocks;
        points_block = pathanalizer.GetComponent<PathAnalizer>().points_block;
        paths = pathanalizer.GetComponent<PathAnalizer>().paths;
        points_path = pathanalizer.GetComponent<PathAnalizer>().points_path;

        rend_light = this.GetComponent<Renderer>();
        propBlock = new MaterialPropertyBlock();
        colorID = Shader.PropertyToID("_Color");
        rend_light.GetPropertyBlock(propBlock);
    }



    void Update()
    {
        block_point_to_check = maintrain.block_point_to_check;
        block_point_to_check_increment = maintrain.block_point_to_check_increment;
        pathanalizer.find_next_2_block_point(block_point_to_check, block_point_to_check_increment, out point1, out point2);

        block = points_block[point1];
        path = points_path[point1];
        // The track holds -1 for a free block or path, hence the +2: only exactly 0 (both free)
        // allows green or yellow, and any value above 0 means red.
        status = blocks[block] + paths[path] + 2;//0 - зелёный, больше 0 - красный
        // The property block is written only when the state changes, not every frame.
        if (laststatus != status) //смена красного/зелёного
        {
            if (status > 0) //если стоим перед светофором
            {
                curcolor = color_red_on; //красный свет на панели
                propBlock.SetColor(colorID, curcolor);
                rend_light.SetPropertyBlock(propBlock);
            }
            else
            {
                // Resets the remembered yellow state so the yellow check below runs again in this
                // frame and sets yellow if it is needed.
                last_next_block_status = false; //сбрасываем состояние "жёлтого", ибо при появлении "красного" уже наверняка прошли 2-ой ЭД даже жёлтый горел, и это условие выполнилось бы
                curcolor = color_green_on; //при отсутствии красного
                propBlock.SetColor(colorID, curcolor);
                rend_light.SetPropertyBlock(propBlock);
            }
            laststatus = status;
        }
        next_block_status = pathanalizer.checkoccupation(point2); //проверка занятости маршрута перед нами

        // Yellow is evaluated only while the signal is not red, so red always takes priority.
        if (status == 0 && last_next_block_status != next_block_status) //включение жёлтого
        {
            if (next_block_status)
            {
                curcolor = color_yellow_on; //желтый на панели, если есть красный впереди
                propBlock.SetColor(colorID, curcolor);
                rend_light.SetPropertyBlock(propBlock);
            }
            else
            {
                curcolor = color_green_on; // если нет, то зелёный
                propBlock.SetColor(colorID, curcolor);
                rend_light.SetPropertyBlock(propBlock);
            }
            last_next_block_status = next_block_status;
        }
    }
}
