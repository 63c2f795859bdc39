using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Loads a scene additively and mirrors its progress on a slider.
/// </summary>
public class LoadSceneWithProgress : MonoBehaviour
{
    public Slider slider;
    private StreamReader reader;
    GameObject mainparent;
    /// <summary>
    /// Scene progress
    /// </summary>
    public float progress;
    /// <summary>
    /// Load scene
    /// </summary>
    /// <param name="scenename">Scene name</param>
    public void LoadScene(string scenename)
    {
        StartCoroutine(LoadSceneCoroutine(scenename));
    }
    /// <summary>
    /// Coroutine that handles loading of the scene progress and UI
    /// </summary>
    /// <param name="scenename">Scene name</param>
    /// <returns></returns>
    IEnumerator LoadSceneCoroutine(string scenename)
    {
        
        slider = GameObject.Find("Slider_Progress").GetComponent<Slider>();
        slider.value = 0;
        AsyncOperation operation = SceneManager.LoadSceneAsync(scenename,LoadSceneMode.Additive);
        
        while (!operation.isDone)
        {
            
            // Async progress stops at 0.9 until activation, so dividing by 0.9 lets the bar reach
            // 1; e.g. 0.45 shows 0.5.
            slider.value = operation.progress / 0.9f;

            yield return null;
        }
        
    }
}
