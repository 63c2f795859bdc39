// Stand-in for outside code that is not rebuilt: the ad service (shows nothing, grants nothing).
using System;
using UnityEngine;

public class Advertisment : MonoBehaviour
{
    public static Advertisment AD;

    // The regional build flag, from the environment variable GAME_REGION ("CN" sets it).
    public bool Is_Chinese = string.Equals(Environment.GetEnvironmentVariable("GAME_REGION"), "CN", StringComparison.OrdinalIgnoreCase);
    // True until the service has stored that it started once.
    public bool first_start;
    // The release build: false unless the scene or a test sets it.
    public bool For_Distribution;

    const string StartedKey = "Advertisment_Started";

    // On a first start the menu's consent dialog shows.
    void Awake()
    {
        AD = this;
        first_start = !PlayerPrefs.HasKey(StartedKey);
        PlayerPrefs.SetInt(StartedKey, 1);
        GameObject canvas = GameObject.Find("Canvas");
        Transform consent = canvas != null ? canvas.transform.Find("Panel_Dialog_GDPR") : null;
        if (first_start && consent != null)
            consent.gameObject.SetActive(true);
    }

    public void ShowBanner()
    {
    }

    public void HideBanner()
    {
    }

    public void ShowInterstitial()
    {
    }
}
