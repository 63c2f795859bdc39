/*
 * Holds freeplay session choices. The train generators read difficulty, and they restore saved
 * trains when loadFromFile is non-empty.
 */
using UnityEngine;

public class Freeplay_link : MonoBehaviour {

	public string task;
	public string loadFromFile = "";

    public string train;
    public int train_color_version;
    public int train_power_type;

    public int difficulty;
    public int season;
    public int time_of_day;
    public int sediment;

}
