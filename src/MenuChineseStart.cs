/*
 * Shows two start-up panels when AD.Is_Chinese and AD.first_start are both true, and otherwise
 * disables its own GameObject. Until terms have been recorded, it also shows a question dialog. A
 * coroutine fades the two panels out one after the other. The dialog's toggle controls whether its
 * second button can be pressed. AcceptTerms stores a key so that later starts skip the dialog.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using static Advertisment;

public class MenuChineseStart : MonoBehaviour {

    /// <summary>
    /// PlayerPrefs key whose presence alone, checked with HasKey, suppresses the question dialog;
    /// its stored value is not read.
    /// </summary>
    private string chinese_terms_are_accepted = "terms_are_accepted";

    void Start () {
		if (AD.Is_Chinese && AD.first_start) {
            transform.Find("Panel_Chinese").gameObject.SetActive(true);
            transform.Find("Panel_Chinese_Health").gameObject.SetActive(true);
            //Animate
            StartCoroutine("Animate_Start_Screens");
            //Question dialog
            if (!PlayerPrefs.HasKey(chinese_terms_are_accepted)) {                
                transform.Find("Panel_Chinese_Question").gameObject.SetActive(true);
                // The listener is added only when the dialog is shown, so the toggle drives the
                // button only in that case.
                transform.Find("Panel_Chinese_Question").transform.Find("Image_DIALOG_Chinese").transform.Find("Toggle_User_Agree_CQ").GetComponent<Toggle>().onValueChanged.AddListener(delegate { Toggle_User_Agree_CQ_value_changed(); });
            }
        } else {
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Copies the toggle's isOn state onto CQ_Button_2's interactable flag, so that button works
    /// only while the toggle is on.
    /// </summary>
    void Toggle_User_Agree_CQ_value_changed() {        
        if (transform.Find("Panel_Chinese_Question").transform.Find("Image_DIALOG_Chinese").transform.Find("Toggle_User_Agree_CQ").GetComponent<Toggle>().isOn) {
            transform.Find("Panel_Chinese_Question").transform.Find("Image_DIALOG_Chinese").transform.Find("CQ_Button_2").GetComponent<Button>().interactable = true;
        } else {
            transform.Find("Panel_Chinese_Question").transform.Find("Image_DIALOG_Chinese").transform.Find("CQ_Button_2").GetComponent<Button>().interactable = false;
        }
    }

    /// <summary>
    /// Writes the key without calling PlayerPrefs.Save, so it reaches disk when Unity next saves
    /// prefs.
    /// </summary>
    public void AcceptTerms() {
        PlayerPrefs.SetInt(chinese_terms_are_accepted, 1);
    }

    IEnumerator Animate_Start_Screens() {
        CanvasGroup panel_ChineseCG = transform.Find("Panel_Chinese").GetComponent<CanvasGroup>();
        CanvasGroup panel_ChineseHealthCG = transform.Find("Panel_Chinese_Health").GetComponent<CanvasGroup>();

        // At 0.5 alpha per second, an alpha of 1 takes about two seconds to pass below 0.001. The
        // first panel therefore stays about 3 s plus 2 s, and the health panel waits 2 more
        // seconds before its own fade.
        yield return new WaitForSeconds(3);
        while (panel_ChineseCG.alpha > 0.001f) {
            panel_ChineseCG.alpha -= Time.deltaTime * 0.5f;
            yield return null;
        }
        transform.Find("Panel_Chinese").gameObject.SetActive(false);
        yield return new WaitForSeconds(2);
        while (panel_ChineseHealthCG.alpha > 0.001f) {
            panel_ChineseHealthCG.alpha -= Time.deltaTime * 0.5f;
            yield return null;
        }
        transform.Find("Panel_Chinese_Health").gameObject.SetActive(false);
    }
}
