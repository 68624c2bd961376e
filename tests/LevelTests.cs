/*
 * Checks the level-wide systems around play: the start point from saved checkpoints, pausing and
 * its settings, the menu buttons, language switching and the finale's scene change. Tests set
 * PlayerPrefs before building a level so its start-up code reads them, then step the host loop and
 * assert on the player, screens, prefs and active scene. Press gives a key one frame down and one
 * frame up.
 */
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Xunit;

public class LevelTests : SceneTest
{
    /// <summary>
    /// Held for one frame and released for the next, so each call is a single press; two calls on
    /// Escape open and then close the pause screen.
    /// </summary>
    static void Press(InputControl key)
    {
        key.Set(1);
        HostLoop.Frame();
        key.Set(0);
        HostLoop.Frame();
    }

    // Level start: the saved checkpoint places the player, the white screen fades out, a checkpoint entered is saved, RestartLevel reloads.
    [Fact]
    public void LevelStartsAtSavedCheckpoint()
    {
        // Set before Build so the level's start reads checkpoint 2.
        PlayerPrefs.SetInt("LastCheckpoint", 2);
        Level l = Level.Build();
        HostLoop.Run(0.05f);
        Assert.True(Vector3.Distance(l.Checkpoints[2].transform.position, l.Body.position) < 0.1f);
        // By 2.55 s the opening white fade is done and its screen is off.
        HostLoop.Run(2.5f);
        Assert.False(l.WhiteScreen.gameObject.activeSelf);

        l.Checkpoints[1].SendMessage("OnTriggerEnter", l.Player.GetComponent<Collider>());
        Assert.Equal(1, PlayerPrefs.GetInt("LastCheckpoint"));

        // Restart locks movement and shows the white screen at once; about a second later the
        // scene has reloaded and the old player is gone.
        l.Initializer.RestartLevel();
        Assert.False(l.Move.enabled);
        Assert.True(l.WhiteScreen.gameObject.activeSelf);
        HostLoop.Run(1.2f);
        Assert.True(l.Player == null);
    }

    [Fact]
    public void InitializerStartCheckpointRangeAndMansion()
    {
        Level l = Level.Build();
        PlayerPrefs.SetInt("LastCheckpoint", 0);
        // The initializer's StartCheckpoint of 1 wins over the saved 0 and is saved back.
        Add<GameInitializer>(Vector3.zero, "StartCheckpoint", 1, "PlayerRB", l.Body, "whiteScreen", l.WhiteScreen);
        HostLoop.Run(0.05f);
        Assert.True(Vector3.Distance(l.Checkpoints[1].transform.position, l.Body.position) < 0.1f);
        Assert.Equal(1, PlayerPrefs.GetInt("LastCheckpoint"));

        PlayerPrefs.SetInt("LastCheckpoint", 3);
        // With 3 saved and no StartCheckpoint set, the player ends at checkpoint 1 again.
        Add<GameInitializer>(Vector3.zero, "PlayerRB", l.Body, "whiteScreen", l.WhiteScreen);
        HostLoop.Run(0.05f);
        Assert.True(Vector3.Distance(l.Checkpoints[1].transform.position, l.Body.position) < 0.1f);

        // A saved mansion checkpoint of 2 makes a new initializer load the MansonFirst scene on
        // its first frame.
        PlayerPrefs.SetInt("MansonCheckpoint", 2);
        Add<GameInitializer>(Vector3.zero);
        HostLoop.Frame();
        Assert.Equal("MansonFirst", SceneManager.GetActiveScene().name);
    }

    // Pause menu: saved settings restored at start; Escape opens and closes the pause screen; EnableAutoScroll saves.
    [Fact]
    public void PauseMenuAndSettings()
    {
        PlayerPrefs.SetFloat("SensitivityModifier", 0.3f);
        PlayerPrefs.SetInt("isAutoScrollEnabled", 1);
        Speech.isAutoScrollEnabled = false;
        Level l = Level.Build();
        // Cleared after Build but before the first frame, so the assertion shows the start
        // restoring it from the saved 1.
        l.Toggle.isOn = false;
        HostLoop.Frame();
        Assert.Equal(0.3f, l.Slider.value);
        Assert.True(l.Toggle.isOn && Speech.isAutoScrollEnabled);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);

        Press(Keyboard.current["escape"]);
        Assert.True(l.PauseScreen.activeSelf);
        // Pausing stops time and audio and frees the cursor; unpausing undoes all three.
        Assert.True(Time.timeScale == 0 && AudioListener.pause && Cursor.lockState == CursorLockMode.None);
        Press(Keyboard.current["escape"]);
        Assert.False(l.PauseScreen.activeSelf);
        Assert.True(Time.timeScale == 1 && !AudioListener.pause && Cursor.lockState == CursorLockMode.Locked);

        l.Menu.EnableAutoScroll(false);
        Assert.False(Speech.isAutoScrollEnabled);
        Assert.Equal(0, PlayerPrefs.GetInt("isAutoScrollEnabled"));
    }

    // The slider at 2 makes the same mouse movement turn the camera twice as far as at 1, is saved and shown again after a reload;
    // paused, the mouse turns nothing.
    [Fact]
    public void SensitivitySliderScalesLookAndPauseStopsIt()
    {
        Level l = Level.Build();
        HostLoop.Frame();
        PlayerTests.Look(10, 10);
        float once = l.Pivot.transform.rotation.eulerAngles.y;
        l.Slider.value = 2;
        Assert.Equal(2, PlayerPrefs.GetFloat("SensitivityModifier"));
        PlayerTests.Look(10, 10);
        // Worked: the first look at sensitivity 1 turns once; the second at 2 turns 2 × once, 3 ×
        // once in all, compared to one decimal.
        Assert.Equal(3 * once, l.Pivot.transform.rotation.eulerAngles.y, 1);

        Press(Keyboard.current["escape"]);
        // Paused by Escape, the same look leaves the angle at 3 × once.
        PlayerTests.Look(10, 10);
        Assert.Equal(3 * once, l.Pivot.transform.rotation.eulerAngles.y, 1);
        // Restarting reloads the scene; the new level's slider starts at the saved 2.
        l.Menu.RestartFromCheckpoint();
        HostLoop.Frame();
        l = Level.Build();
        HostLoop.Frame();
        Assert.Equal(2, l.Slider.value);
    }

    [Fact]
    public void MenuButtonsUnpauseAndLoad()
    {
        // Build index 3 is loaded first so a restart, which reloads it, can be told apart from the
        // main menu at index 0.
        SceneManager.LoadScene(3);
        HostLoop.Frame();
        foreach (bool toMenu in new[] { false, true })
        {
            Level l = Level.Build();
            HostLoop.Frame();
            Press(Keyboard.current["escape"]);
            if (toMenu)
            {
                l.Menu.ReturnToMainMenu();
            }
            else
            {
                l.Menu.RestartFromCheckpoint();
            }
            // Both buttons unpause at once, before the scene changes on the next frame.
            Assert.True(Time.timeScale == 1 && !AudioListener.pause);
            HostLoop.Frame();
            Assert.True(l.Player == null);
            Assert.Equal(toMenu ? 0 : 3, SceneManager.GetActiveScene().buildIndex);
        }
    }

    // Languages: texts follow the saved language at start and the menu's switch (unknown id: English); a Mistake text follows the main menu only.
    [Fact]
    public void Languages()
    {
        PlayerPrefs.SetInt("Language", 1);
        Level l = Level.Build();
        TMP_Text[] texts = new TMP_Text[2];
        for (int i = 0; i < 2; i++)
        {
            var t = new GameObject("Text");
            // Inactive while its fields are set, then switched on so TextLanguages starts with
            // them.
            t.SetActive(false);
            texts[i] = t.AddComponent<TextMeshProUGUI>();
            var tl = t.AddComponent<TextLanguages>();
            // Only the second text is a Mistake text.
            HostLoop.Set(tl, "Mistake", i == 1);
            HostLoop.Set(tl, "En", "Yes");
            HostLoop.Set(tl, "Ru", "Да");
            t.SetActive(true);
        }
        HostLoop.Frame();
        Assert.Equal("Да", texts[0].text);

        // Id 7 is saved as given but shows English; the Mistake text ignores the level menu and
        // keeps the Russian line.
        l.Menu.SwitchLanguage(7);
        Assert.Equal(7, PlayerPrefs.GetInt("Language"));
        Assert.Equal("Yes", texts[0].text);
        Assert.Equal("Да", texts[1].text);

        // A main menu's switch to 0 does reach the Mistake text.
        new GameObject("MainMenu").AddComponent<MainMenu>().SwitchLanguage(0);
        Assert.Equal("Yes", texts[1].text);
    }

    // Finale: the player entering the finale locks PlayerMove, fades to white and loads "MansonFirst".
    [Fact]
    public void FinaleLoadsMansion()
    {
        Level l = Level.Build();
        // Waiting out the opening fade means the white screen seen after entering comes from the
        // finale.
        HostLoop.Run(2.5f);
        var finale = Add<FinaleForNow>(Vector3.zero, "whiteScreen", l.WhiteScreen);
        finale.SendMessage("OnTriggerEnter", l.Player.GetComponent<Collider>());
        Assert.True(l.Move.isLocked);
        Assert.True(l.WhiteScreen.gameObject.activeSelf);
        // About a second after entering, MansonFirst is the active scene.
        HostLoop.Run(1.1f);
        Assert.Equal("MansonFirst", SceneManager.GetActiveScene().name);
    }
}
