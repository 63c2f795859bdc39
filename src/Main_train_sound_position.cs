/*
 * Keeps this object at the main train's average position, updated every frame.
 */
using UnityEngine;



public class Main_train_sound_position : MonoBehaviour {

    ObjectsGenerator objgen;
	void Start () {
        objgen = GameObject.Find("objects").GetComponent<ObjectsGenerator>();
	}
	
	void Update () {
        transform.position = objgen.maintrain.averagePos;
	}
}
