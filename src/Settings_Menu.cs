/*
 * Each next_ button raises one value in the shared prefs object and then calls show. show wraps
 * every value back into its range and writes it to its Text, so a value is only out of range
 * between those two steps. OnEnable refreshes the panel's locale and calls show, so the panel
 * reflects prefs each time it opens. Escape saves prefs, hides this panel and shows the main menu
 * panel.
 */
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The settings panel of the main menu ("Panel_Settings_Menu"): anti-aliasing, shadows, the sound
/// and music volumes, realistic mode, simple terrain, wagon colour variation, post-processing and
/// depth quality, shown each time the panel opens. Back stores them and returns to the main menu
/// panel.
/// </summary>
public class Settings_Menu : MonoBehaviour
{
    public MenuPlayerPrefs prefs;
    public Text antialiasing_text;
    public Text shadowquality_text;
    public Text fxvolume_text;
    public Text musicvolume_text;
    public Text realistic_mode_text;
    public Text simple_terrain_shader_text;
    public Text wagon_color_variation_text;
    public Text postprocess_text;
    public Text z_depth_quality_text;

    void OnEnable()
    {
        // Locale text is refreshed before show writes the values, on every enable and not just the
        // first.
        Panel_Menu.update_locale(gameObject);
        show();
    }

    public void next_antialiasing()
    {
        // The increment may pass the top of the range; show wraps it at once, e.g. 2 -> 3 ->
        // Repeat(3, 3) = 0.
        prefs.antialiasing_value++;
        show();
    }

    public void next_shadowquality()
    {
        prefs.shadowquality_value++;
        show();
    }

    public void next_fxvolume()
    {
        prefs.fxvolume_value = next_volume(prefs.fxvolume_value);
        show();
    }

    public void next_musicvolume()
    {
        prefs.musicvolume_value = next_volume(prefs.musicvolume_value);
        show();
    }

    public void next_realistic_mode()
    {
        prefs.realistic_mode_value++;
        show();
    }

    public void next_simple_terrain_shader()
    {
        prefs.simple_terrain_shader_value++;
        show();
    }

    public void next_wagon_color_variation()
    {
        prefs.use_different_wagon_color_multiplier_value++;
        show();
    }

    public void next_postprocess()
    {
        prefs.use_postprocess_value++;
        show();
    }

    public void next_z_depth_quality()
    {
        prefs.z_depth_quality_value++;
        show();
    }

    // A quarter up, and from full back to silence.
    static float next_volume(float volume)
    {
        // Steps: 0 -> 0.25 -> 0.5 -> 0.75 -> 1 -> 0; 0.9 goes to Min(1, 1.15) = 1, and any value
        // of 1 or more goes to 0.
        return volume >= 1f ? 0f : Mathf.Min(1f, volume + 0.25f);
    }

    // Keeps each value in its range (anti-aliasing and shadows 0-2, the rest off/on) and shows them.
    void show()
    {
        // Repeat also wraps negative values upward, e.g. Repeat(-1, 3) = 2, so a value loaded
        // below zero lands in range.
        prefs.antialiasing_value = (int)Mathf.Repeat(prefs.antialiasing_value, 3);
        prefs.shadowquality_value = (int)Mathf.Repeat(prefs.shadowquality_value, 3);
        prefs.realistic_mode_value = (int)Mathf.Repeat(prefs.realistic_mode_value, 2);
        prefs.simple_terrain_shader_value = (int)Mathf.Repeat(prefs.simple_terrain_shader_value, 2);
        prefs.use_different_wagon_color_multiplier_value = (int)Mathf.Repeat(prefs.use_different_wagon_color_multiplier_value, 2);
        prefs.use_postprocess_value = (int)Mathf.Repeat(prefs.use_postprocess_value, 2);
        prefs.z_depth_quality_value = (int)Mathf.Repeat(prefs.z_depth_quality_value, 2);
        antialiasing_text.text = prefs.antialiasing_value.ToString();
        shadowquality_text.text = prefs.shadowquality_value.ToString();
        // Invariant culture keeps a point as the separator; "0.##" shows 0.25 as 0.25 and 1 as 1.
        fxvolume_text.text = prefs.fxvolume_value.ToString("0.##", CultureInfo.InvariantCulture);
        musicvolume_text.text = prefs.musicvolume_value.ToString("0.##", CultureInfo.InvariantCulture);
        realistic_mode_text.text = prefs.realistic_mode_value.ToString();
        simple_terrain_shader_text.text = prefs.simple_terrain_shader_value.ToString();
        wagon_color_variation_text.text = prefs.use_different_wagon_color_multiplier_value.ToString();
        postprocess_text.text = prefs.use_postprocess_value.ToString();
        z_depth_quality_text.text = prefs.z_depth_quality_value.ToString();
    }

    public void Escape()
    {
        // Saving before the panel is hidden, so the stored values are the ones just shown.
        prefs.SavePrefs();
        gameObject.SetActive(false);
        // transform.Find also finds an inactive child, so Panel_Menu is found while hidden;
        // GameObject.Find needs Canvas to be active.
        GameObject.Find("Canvas").transform.Find("Panel_Menu").gameObject.SetActive(true);
    }
}
