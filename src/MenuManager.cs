/*
 * Runs the pause menu and player settings. The Pause action toggles a pause screen that freezes
 * time, pauses audio and frees the cursor. UI callbacks store language and auto-scroll choices in
 * PlayerPrefs, raise the language event, and reload scenes. MyControls is built in Awake so that
 * OnEnable can enable it and hook the pause callback.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class MenuManager : MonoBehaviour
{
    public delegate void ChangeLanguageDelegate(int languageID);
    public static event ChangeLanguageDelegate onChangeLanguage;

    [SerializeField] private GameObject PauseScreen;
    [SerializeField] private Slider SensitivitySlider;
    [SerializeField] private Toggle AutoScrollToggle;

    private MyControls Inputs;

    private void Awake()
    {
        Inputs = new MyControls();
    }

    private void OnEnable()
    {
        Inputs.Enable();
        Inputs.PlayerControl.Pause.performed += OnPauseClick;
    }

    private void OnDisable()
    {
        Inputs.PlayerControl.Pause.performed -= OnPauseClick;
        Inputs.Disable();
    }

    private void Start()
    {
        Cursor.lockState = CursorLockMode.Locked;

        // SETTINGS
        if (PlayerPrefs.HasKey("SensitivityModifier"))
        {
            float val = PlayerPrefs.GetFloat("SensitivityModifier");
            SensitivitySlider.value = val;
        }

        // A missing key defaults to 0, so auto-scroll starts off. Both the static Speech flag and
        // the toggle are set from this value.
        int isEnabled = PlayerPrefs.GetInt("isAutoScrollEnabled", 0);
        Speech.isAutoScrollEnabled = isEnabled == 1;
        UpdateSensitivityToggle(isEnabled == 1);
    }

    private void OnPauseClick(InputAction.CallbackContext context)
    {
        bool isOpen = !PauseScreen.activeSelf;
        PauseScreen.SetActive(isOpen); 

        if (isOpen)
        {
            Time.timeScale = 0;
            AudioListener.pause = true;
            Cursor.lockState = CursorLockMode.None;
        }
        else
        {
            Time.timeScale = 1;
            AudioListener.pause = false;
            Cursor.lockState = CursorLockMode.Locked;
            // Settings are written to disk only when the menu closes.
            PlayerPrefs.Save();
        }
    }

    public void SwitchLanguage(int languageID)
    {
        PlayerPrefs.SetInt("Language", languageID);   
        onChangeLanguage(languageID);
    }

    public void UpdateSensitivityToggle(bool isOn)
    {
        AutoScrollToggle.isOn = isOn;
    }

    public void EnableAutoScroll(bool value)
    {
        Speech.isAutoScrollEnabled = value;
        int valueInt = value ? 1 : 0; 
        PlayerPrefs.SetInt("isAutoScrollEnabled", valueInt);
    }

    public void RestartFromCheckpoint()
    {
        // Time scale and audio pause are static and survive a scene load. Both are reset first, or
        // the reloaded scene would stay frozen and silent.
        Time.timeScale = 1;
        AudioListener.pause = false;
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
    }

    public void ReturnToMainMenu()
    {
        Time.timeScale = 1;
        AudioListener.pause = false;
        SceneManager.LoadScene(0);
    }
}
