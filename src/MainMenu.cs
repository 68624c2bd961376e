/*
 * Stores the chosen language ID in PlayerPrefs and passes it to subscribers of the static
 * onChangeLanguage event.
 */
using UnityEngine;

public class MainMenu : MonoBehaviour
{
    public static event MenuManager.ChangeLanguageDelegate onChangeLanguage;

    public void SwitchLanguage(int languageID)
    {
        PlayerPrefs.SetInt("Language", languageID);
        onChangeLanguage?.Invoke(languageID);
    }
}
