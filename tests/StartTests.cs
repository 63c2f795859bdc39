/*
 * Starts a mission from the menu with its two buttons, then holds the up axis for five seconds and
 * checks that the train moves and the speed display leaves its zero reading.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class StartTests
{
    [Fact]
    public void A_mission_started_from_the_menu_is_driven_by_the_keyboard()
    {
        Game.Load(Scenes.Menu);
        GameObject.Find("Button_Missions").GetComponent<Button>().onClick.Invoke();
        PlayerLoop.Frame(0.02f);
        GameObject.Find("Button_Start_Mission").GetComponent<Button>().onClick.Invoke();
        PlayerLoop.Run(2f);
        Assert.Equal(Scenes.Mission, SceneManager.GetActiveScene().name);

        Input.SetAxis("Vertical", 1);
        PlayerLoop.Run(5f);
        Assert.True(controls.CTRL.train.speed > 0);
        Assert.NotEqual("000", GameObject.Find("Text_SPEED").GetComponent<Text>().text);
        Assert.Empty(PlayerLoop.Exceptions);
    }
}
