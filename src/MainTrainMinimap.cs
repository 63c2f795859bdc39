using UnityEngine;

public class MainTrainMinimap : MonoBehaviour
{
    private ObjectsGenerator objgen;
    private Vector3 tempPos;
    void Start()
    {
        objgen = GameObject.Find("objects").GetComponent<ObjectsGenerator>();
        // Calling Update here places the marker on the train before the first frame renders.
        Update();
    }

    // Update is called once per frame
    void Update()
    {
        // Shifting right by one halves the count, so 6 wagons give index 3, the middle wagon.
        tempPos = objgen.maintrain.wagon[objgen.maintrain.Real_wagon_count >> 1].position;
        tempPos.y+= 40;

        transform.position = tempPos;
        transform.rotation = objgen.maintrain.averageQuat;
    }
}
