/// <summary>
/// Codes of Targets.type. Targets.type is a plain int (it is saved as an int and read from the
/// targets text files, whose first field is this code), so these are int constants rather than
/// an enum. Codes without a name here are used as literals by the scripts: 3 minimap target,
/// 4 stop the crazy train, 5 stop at a place, 6 train to take over, 7 speed limit, 8 crashed
/// wagon recovery, 9 last target, -100 empty slot.
/// </summary>
public static class TargetType
{
    public const int checkpoint = 0;            // stop at a station with the doors (timetable stop)
    public const int station = 1;               // bring wagons to a station track span
    public const int spot_to_target = 2;        // go to a train or wagons and couple them
    public const int train_switch = 10;         // only throw the wagons over the sorting hill
    public const int clear_snow_by_train = 11;  // clear the snowdrifts with the snowplow
}
