using UnityEngine;

/// <summary>
/// Holds performance limits that scale with train length. The values for 60 wagons are the base.
/// </summary>
public class DataSettings : MonoBehaviour
{
    [HideInInspector]
    public static DataSettings DS;

    public int Max_wagon_count = 60;

    public int points_passed_count = 240;
    public int steps_to_refresh_objects = 30;
    public float freetrain_dist_to_main_for_refresh = 1500000;
    public float dummy_dist_to_main_for_refresh = 1440000;


    private void Awake()
    {
        if (DS == null)
        {
            DS = this;
        }
    }
    // Start is called before the first frame update
    void Start()
    {
        // Default is 100 wagons. LoadInit later replaces this with the count stored in the save.
        SetWagonCount(100); //Устанавливаем действие игровых параметров в соответствии с количеством вагонов в поезде по умолчанию
    }

    //Устанавливаем действие игровых параметров в соответствии с количеством вагонов в поезде
    public void SetWagonCount(int wagon_count_to_set)
    {
        if (wagon_count_to_set == 60)  //Значения для 60 вагонов
        {
            points_passed_count = 240; //Количество последних пройденых точек
            steps_to_refresh_objects = 30; //Сколько объектов deactivate/activate за один цикл FixedUpdate в сумме обоих направлений
            freetrain_dist_to_main_for_refresh = 1500 * 1000; //Максимальная дистанция от игрока до свободного поезда
            dummy_dist_to_main_for_refresh = 1440 * 1000; //Максимальная дистанция от игрока до поезда созданного командой TD
        }
        else //Считаем все на основе множителя определенного по соотношению с 60 вагонами
        {
            // Example: 120 wagons gives a multiplier of 2, so 480 points, 60 steps and a
            // free-train distance of 6,000,000.
            float wagon_multiplier = (float)wagon_count_to_set / 60;


            points_passed_count = (int)Mathf.Round(wagon_multiplier * 240);
            steps_to_refresh_objects = (int)(wagon_multiplier * 30);
            // The distances are squared values, so the root is scaled before squaring. Doubling
            // the multiplier makes the value four times larger, which doubles the real distance.
            freetrain_dist_to_main_for_refresh = Mathf.Pow(Mathf.Sqrt(1500 * 1000) * wagon_multiplier, 2);
            dummy_dist_to_main_for_refresh = Mathf.Pow(Mathf.Sqrt(1440 * 1000) * wagon_multiplier, 2);
        }


        Max_wagon_count = wagon_count_to_set;
    }
    
}
