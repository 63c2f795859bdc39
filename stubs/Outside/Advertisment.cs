// Stand-in for outside code that is not rebuilt: the ad service (shows nothing).
using UnityEngine;

public class Advertisment : MonoBehaviour
{
    public static Advertisment AD;

    // Regional build flag, first launch, release build: false unless the scene or a test sets them.
    public bool Is_Chinese;
    public bool first_start;
    public bool For_Distribution;

    void Awake()
    {
        AD = this;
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
