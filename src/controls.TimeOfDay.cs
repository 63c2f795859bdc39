/*
 * Runs the scene's four-phase day/night cycle and its weather. timeOfDay goes from 0 up to 4 and
 * wraps: its whole part picks an entry in timeOfDaySettingsArray and its fraction blends toward
 * the next entry, with entry 3 blending into entry 0. TimeOfTheDayCoroutine advances the clock,
 * applies light, ambient and fog colours through SetTimeOfTheDay, then steps
 * SetMaterialsByTimeOfDay until material fades settle, and raises the light events when the
 * IsTimeTo windows change. SedimentControl reads TimeOfDayLightnessMultiplier, which
 * SetMaterialsByTimeOfDay writes, to drive fog distance, precipitation opacity and lightning.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Events;
using Slider = UnityEngine.UI.Slider;
using Image = UnityEngine.UI.Image;
using Button = UnityEngine.UI.Button;
using DateTime = System.DateTime;
using Random = UnityEngine.Random;


public partial class controls : MonoBehaviour, IDataPersistence
{
    void LoadUserPrefs()
    {
        // The stored value is multiplied by two, so a stored 2 gives 4x antialiasing and a stored
        // 0 turns it off.
        QualitySettings.antiAliasing = PlayerPrefs.GetInt(antialiasing) * 2;
        // Values other than 0, 1 or 2 leave the current shadow settings unchanged.
        switch (PlayerPrefs.GetInt(shadowquality))
        {
            case 0:
                QualitySettings.shadows = ShadowQuality.Disable;
                break;
            case 1:
                QualitySettings.shadows = ShadowQuality.HardOnly;
                QualitySettings.shadowResolution = ShadowResolution.Medium;
                break;
            case 2:
                QualitySettings.shadows = ShadowQuality.HardOnly;
                QualitySettings.shadowResolution = ShadowResolution.VeryHigh;
                break;
        }
        mission_complete_value = PlayerPrefs.GetInt(mission_complete);
        time_of_day_missions_value = PlayerPrefs.GetInt(time_of_day_missions);
        // In freeplay, sediment mode and difficulty keep whatever values they already hold.
        if (!freeplay)
        {
            sediment_mode_value = PlayerPrefs.GetInt(sediment_missions);
            difficulty = PlayerPrefs.GetInt(mission_difficulty);
        }
        fxvolume_value = PlayerPrefs.GetFloat(fxvolume);
        musicvolume_value = PlayerPrefs.GetFloat(musicvolume);
        cameraangle_value = PlayerPrefs.GetFloat(cameraangle);
        realistic_mode_value = Convert.ToBoolean(PlayerPrefs.GetInt(realistic_mode));
        // When the game was loaded from a save, its realistic mode replaces the preference read
        // just above.
        if (loadedFromSave)
        {
            realistic_mode_value = DataPersistenceManager.DPM.GetRealisticModeValue();
        }
        simple_terrain_shader_value = Convert.ToBoolean(PlayerPrefs.GetInt(simple_terrain_shader));
        use_different_wagon_color_multiplier_value = Convert.ToBoolean(PlayerPrefs.GetInt(use_different_wagon_color_multiplier));
        use_postprocess_value = Convert.ToBoolean(PlayerPrefs.GetInt(use_postprocess));
        z_depth_quality_value = PlayerPrefs.GetInt(z_depth_quality);
        // The best score is stored under the full level name, so each level keeps its own.
        best_score = PlayerPrefs.GetInt(Full_level_name);
        available_points_value = PlayerPrefs.GetInt(available_points);
        // With post-processing off, the camera effect is disabled; with it on, the named image is
        // tinted white at about 0.86 alpha.
        if (!use_postprocess_value)
        {
            maincamera.GetComponent<CameraPostProcess>().enabled = false;
        }
        else
        {
            GameObject.Find("Image_VINETKA").GetComponent<Image>().color = new Color(1, 1, 1, 0.8627451f);
        }
    }


    /// <summary>
    /// The four IsTimeTo windows nest around 2 with exclusive bounds: station 1.25–2.75, station
    /// inside 1.15–2.85, headlights 1.1–2.9 and inside 1.0–3.0.
    /// </summary>
    public bool IsTimeToLight()
    {
        if (timeOfDay > 1.1f && timeOfDay < 2.9f)
        {
            return true;
        }
        return false;
    }

    public bool IsTimeToInsideLight()
    {
        if (timeOfDay > 1.0f && timeOfDay < 3.0f)
        {
            return true;
        }
        return false;
    }


    public bool IsTimeToStationLight()
    {
        if (timeOfDay > 1.25f && timeOfDay < 2.75f)
        {
            return true;
        }
        return false;
    }
    public bool IsTimeToStationInsideLight()
    {
        if (timeOfDay > 1.15f && timeOfDay < 2.85f)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// timeOfTheDay must be in [0,4), or the array index goes out of range. For 3.4, index is 3,
    /// nextIndex wraps to 0 and t is 0.4, so mult is 40% of the way from entry 3 to entry 0.
    /// Returns true while any material's target is more than 0.05 from its value before this step,
    /// so the caller keeps calling it frame by frame until every material converges.
    /// </summary>
    bool SetMaterialsByTimeOfDay(float timeOfTheDay, bool once)
    {
        float t = timeOfTheDay % 1f;
        int index = (int)Mathf.Floor(timeOfTheDay);
        int nextIndex = index == 3 ? 0 : index + 1;
        bool updated = false;
        float mult = Mathf.Lerp(timeOfDaySettingsArray[index].materialOpacityMultiplier, timeOfDaySettingsArray[nextIndex].materialOpacityMultiplier, t);
        TimeOfDayLightnessMultiplier = mult;
        float lightMult;
        Color Emis;
        float Opac;
        float animTime;
        // once=true makes the Lerp snap straight to the target; otherwise each frame closes a
        // deltaTime*4 share of the gap, about 0.067 at 60 fps.
        if (once) { animTime = 1f; }
        else { animTime = Time.deltaTime * 4f; }
        for (int i = 0; i < MaterialChangedByTimeofDay.Length; ++i)
        {
            lightMult = 0.0f;
            // Switchable materials get a zero target outside their window, so they fade out;
            // timeCheckType 0 uses the narrower station window.
            if (MaterialChangedByTimeofDay[i].needToSwitchOnOff)
            {
                if (MaterialChangedByTimeofDay[i].timeCheckType == 0)
                {
                    if (IsTimeToStationLight())
                    {
                        lightMult = mult;
                    }
                }
                else
                {
                    if (IsTimeToStationInsideLight())
                    {
                        lightMult = mult;
                    }
                }
            }
            else
            {
                lightMult = mult;
            }
            if (MaterialChangedByTimeofDay[i].paramToChangeType == 0)
            {
                Opac = MaterialChangedByTimeofDay[i].Opacity * lightMult;
                float currentOpacity = MaterialChangedByTimeofDay[i].material.GetFloat(_Opacity);
                float newOpacity = Mathf.Lerp(currentOpacity, Opac, animTime);
                MaterialChangedByTimeofDay[i].material.SetFloat(_Opacity, newOpacity);
                // The check compares the target with the opacity before this frame's step, not
                // with newOpacity.
                if (Mathf.Abs(Opac - currentOpacity) > 0.05f)
                {
                    updated = true;
                }
                // The "Always" pass is turned off when the material is nearly transparent and back
                // on otherwise. Each state is read first, so the pass is only set when it changes.
                if (newOpacity < 0.01f)
                {
                    if (MaterialChangedByTimeofDay[i].material.GetShaderPassEnabled("Always"))
                    {
                        MaterialChangedByTimeofDay[i].material.SetShaderPassEnabled("Always", false);
                    }
                }
                else if (!MaterialChangedByTimeofDay[i].material.GetShaderPassEnabled("Always"))
                {
                    MaterialChangedByTimeofDay[i].material.SetShaderPassEnabled("Always", true);
                }
            }
            else
            {
                Emis = MaterialChangedByTimeofDay[i].Emission * lightMult;
                Color currentEmission = MaterialChangedByTimeofDay[i].material.GetColor(_Emission);
                Color newEmission = Color.Lerp(currentEmission, Emis, animTime);
                MaterialChangedByTimeofDay[i].material.SetColor(_Emission, newEmission);
                // Convergence of emission is judged by the red channel alone.
                if (Mathf.Abs(Emis.r - currentEmission.r) > 0.05f)
                {
                    updated = true;
                }
            }
        }
        return updated;
    }

    /// <summary>
    /// Uses the same index and fraction scheme as SetMaterialsByTimeOfDay; for example, 1.5 blends
    /// entries 1 and 2 halfway for intensity, light, ambient and fog colour.
    /// </summary>
    void SetTimeOfTheDay(float timeOfTheDay)
    {
        float t = timeOfTheDay %1f;
        int index = (int)Mathf.Floor(timeOfTheDay);
        int nextIndex = index == 3 ? 0 : index + 1;
        dirLight.intensity = Mathf.Lerp(timeOfDaySettingsArray[index].lightIntensity, timeOfDaySettingsArray[nextIndex].lightIntensity, t);
        dirLight.color = Color.Lerp(timeOfDaySettingsArray[index].lightColor, timeOfDaySettingsArray[nextIndex].lightColor, t);
        RenderSettings.ambientLight = Color.Lerp(timeOfDaySettingsArray[index].environmentColor, timeOfDaySettingsArray[nextIndex].environmentColor, t);
        RenderSettings.fogColor = Color.Lerp(timeOfDaySettingsArray[index].fogColor, timeOfDaySettingsArray[nextIndex].fogColor, t);
    }

    IEnumerator SedimentControl()
    {
        WaitForSeconds waitTime = new WaitForSeconds(1.0f);
        // Casting to object skips Unity's overloaded null check, so only a truly unassigned
        // reference creates a new Sediment; a destroyed one is not replaced. Frames are yielded
        // before and after the AddComponent call.
        if ((object)sediment == null)
        {
            yield return null;
            bool _isWinter = season == 2;
            sediment = gameObject.AddComponent<Sediment>();
            sediment.isWinter = _isWinter;
            yield return null;
        }
        // Fresh games get random Perlin offsets; a load keeps the offsets the fields already hold.
        if (!loadedFromSave)
        {
            offsetX = Random.Range(0, 1000);
            offsetY = Random.Range(0, 1000);
            offsetXRain = Random.Range(0, 1000);
            offsetYRain = Random.Range(0, 1000);
        }
        float contrastCenter = 0.3f;
        Vector3 soundPos = Vector3.zero;
        // Seasons other than 0–3 keep the default centre of 0.3.
        switch (season)
        {
            case 0: contrastCenter = 0.45f; break;
            case 1: contrastCenter = 0.30f; break;
            case 2: contrastCenter = 0.33f; break;
            case 3: contrastCenter = 0.40f; break;
        }
        Color dirLightLightningColor = new Color(0.54f, 0.87f, 1f);
        float noiseVal1;
        float noiseVal2;
        float fogRatio;
        float opacityMult;
        while (true)
        {
            noiseVal1 = Mathf.PerlinNoise(Time.time * 0.0035f+offsetX, offsetY);
            // The noise is stretched around 0.5 and clamped, so a raw 0.6 gives 1.0 and a raw 0.45
            // gives 0.25. Low values give short, dense fog distances.
            noiseVal1 = Mathf.Clamp01(0.5f + (noiseVal1 - 0.5f) * 5.0f);
            // fog
            RenderSettings.fogStartDistance = Mathf.Lerp(50.0f, 100.0f, noiseVal1);
            RenderSettings.fogEndDistance = Mathf.Lerp(320.0f, 600.0f, noiseVal1);

            noiseVal2 = Mathf.PerlinNoise(Time.time * 0.002f+offsetXRain, offsetYRain);
            // The rain noise is stretched around the season's centre. With a centre of 0.3, a raw
            // 0.4 gives 1.0 and a raw 0.25 clamps to 0.
            noiseVal2 = Mathf.Clamp01(contrastCenter + (noiseVal2 - contrastCenter) * 7.0f);
            // fogRatio is 1 while noiseVal1 is at or below 0.5 and falls to 0 at 1.0, so
            // precipitation only shows with denser fog.
            fogRatio = 1.0f-Mathf.Clamp01(noiseVal1 - 0.5f) * 2.0f;
            // A lightness multiplier of 1 halves the opacity, and 0 leaves it whole. Example:
            // fogRatio 1, noiseVal2 0.8 and a multiplier of 0.6 give 0.8 * 0.7 = 0.56.
            float lightnessMult = 1.0f - TimeOfDayLightnessMultiplier*0.5f;
            opacityMult = Mathf.Min(fogRatio, noiseVal2) * lightnessMult;
            
            sediment.opacityMult = opacityMult;
            if (opacityMult < 0.01f)
            {
                if (sediment.sedimentEnabled)
                {
                    sediment.disableSediment();
                }
            }
            else
            {
                if (!sediment.sedimentEnabled)
                {
                    sediment.enableSediment();
                }
                // Lightning needs a non-winter sediment and an opacity above 0.1, and then happens
                // on roughly 2% of the one-second ticks.
                if (!sediment.isWinter && Random.value > 0.98f && opacityMult > 0.1f  )
                {
                    // The light's colour and intensity are saved before the flashes, so each flash
                    // returns to them.
                    Color dirLightColor = dirLight.color;
                    float dirLightIntensity = dirLight.intensity;
                    // The integer Random.Range excludes its upper bound, giving one to three
                    // flashes.
                    int numOfLighning = Random.Range(1,4);
                    for (int i = 0; i < numOfLighning; i++)
                    {
                        float dirLightLightningIntensity = dirLightIntensity * Random.Range(1.2f,1.9f);
                        
                        float anim = 0f;
                        while (anim < 1f)
                        {
                            // anim grows by 12*deltaTime and each Lerp starts from the light's
                            // current value, so the change compounds quickly. After the loop the
                            // light is snapped to the exact flash values.
                            anim += Time.deltaTime * 12f;
                            dirLight.color = Color.Lerp(dirLight.color, dirLightLightningColor, anim);
                            dirLight.intensity = Mathf.Lerp(dirLight.intensity, dirLightLightningIntensity, anim);
                            yield return null;
                        }
                        dirLight.color = dirLightLightningColor;
                        dirLight.intensity = dirLightLightningIntensity;
                        yield return null;
                        anim = 0f;
                        while (anim < 1f)
                        {
                            // The fade back uses a slower rate of 9 and then snaps to the saved
                            // values.
                            anim += Time.deltaTime * 9f;
                            dirLight.color = Color.Lerp(dirLight.color, dirLightColor, anim);
                            dirLight.intensity = Mathf.Lerp(dirLight.intensity, dirLightIntensity, anim);
                            yield return null;
                        }
                        yield return null;
                        dirLight.color = dirLightColor;
                        dirLight.intensity = dirLightIntensity;
                    }
                    // Thunder comes 0.1–0.8 s after the flashes, at a random x/z offset within
                    // ±300 of the camera. Three flashes choose the long thunder clip.
                    yield return new WaitForSeconds(Random.Range(0.1f, 0.8f));
                    soundPos.x= Random.Range(-300, 300);
                    soundPos.z = Random.Range(-300, 300);
                    if (numOfLighning < 3)
                    {
                        audiomanager.Play_Positional_Sound(audiomanager.thunder, cameracontrol.curpos + soundPos, 1000, 0.85f);
                        
                    }
                    else
                    {
                        audiomanager.Play_Positional_Sound(audiomanager.thunder_long, cameracontrol.curpos + soundPos, 1000, 0.9f);
                    }
                }
            }
            // Weather is re-evaluated once per second.
            yield return waitTime;   
        }
    }

    IEnumerator TimeOfTheDayCoroutine()
    {
        // checkTime scales the clock step; each wait lasts half of it, and two waits per loop plus
        // the fade frames make a loop take at least about 2 s.
        float checkTime = 2f;
        WaitForSeconds waitTime = new WaitForSeconds(checkTime * 0.5f);
        // Snaps materials to the current time so the first frame starts without a fade.
        SetMaterialsByTimeOfDay(timeOfDay, true);
        bool _isTimeToLight = IsTimeToLight();
        bool _isTimeToInsideLight = IsTimeToInsideLight();
        // After a load the flags are inverted, so the first comparison below finds a mismatch and
        // invokes both events, matching the lights to the current time.
        if (loadedFromSave)
        {
           _isTimeToLight = !_isTimeToLight;
           _isTimeToInsideLight = !_isTimeToInsideLight;
        }

        while (true)
        {
            // Within 0.5 of 1 or 3, that is (0.5,1.5) and (2.5,3.5), the clock advances at the
            // sunrise/sunset rate; elsewhere at the day/night rate.
            if (Mathf.Abs(timeOfDay - 1f) < 0.5f || Mathf.Abs(timeOfDay - 3f) < 0.5f)
            {
                timeOfDay += checkTime * sunriseSunsetDuration;
            }
            else
            {
                timeOfDay += checkTime * dayNightDuration;
            }
            // Wrapping keeps the settings index in 0–3; for example, 4.03 becomes 0.03.
            if (timeOfDay >= 4f)
            {
                timeOfDay = timeOfDay % 4f;
            }
            SetTimeOfTheDay(timeOfDay);
            // After a one-second wait, the materials are stepped each frame until every target is
            // within 0.05.
            yield return waitTime;
            //lerping lights opacity
            while (SetMaterialsByTimeOfDay(timeOfDay, false))
            {
                yield return null;
            }

            yield return null;
            // Each event fires on every crossing of its window, in either direction, and the flag
            // then flips to match.
            if (_isTimeToLight != IsTimeToLight())
            {
                TurnOnOffHeadLightsEvent.Invoke();
                _isTimeToLight = !_isTimeToLight;
            }
            if (_isTimeToInsideLight != IsTimeToInsideLight())
            {
                TurnOnOffInsideLightsEvent.Invoke();
                _isTimeToInsideLight = !_isTimeToInsideLight;
            }
            yield return waitTime;
        }
    }


}
