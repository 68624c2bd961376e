/*
 * Holds an English and a Russian string and picks one whenever a language-change event fires. It
 * also picks one at Start from the saved preference. The choice goes into the public text field
 * and, when a TMP_Text sits on the same object, onto that component too.
 */
using TMPro;
using UnityEngine;

public class TextLanguages : MonoBehaviour
{
    [SerializeField] private bool Mistake;
    [SerializeField][TextArea(5, 5)] private string En;
    [SerializeField][TextArea(5, 5)] private string Ru;
    public string text;

    private TMP_Text TMPtext;
    private bool textOnly;

    private void OnEnable()
    {
        // Mistake chooses which menu's static event to listen to, and OnDisable must remove the
        // handler from the same event.
        if (Mistake)
        {
            MainMenu.onChangeLanguage += SwitchLanguage;
        }
        else
        {
            MenuManager.onChangeLanguage += SwitchLanguage;
        }
    }

    private void OnDisable()
    {
        if (Mistake)
        {
            MainMenu.onChangeLanguage -= SwitchLanguage;
        }
        else
        {
            MenuManager.onChangeLanguage -= SwitchLanguage;
        }
    }

    private void Start()
    {
        // Without a TMP_Text component only the text field is updated, so other code can read it.
        textOnly = !TryGetComponent(out TMPtext);

        // PlayerPrefs returns 0 for a missing key, so English is used until a language is saved.
        SwitchLanguage(PlayerPrefs.GetInt("Language"));
    }

    private void SwitchLanguage(int languageID)
    {
        switch (languageID)
        {
            case 0:
                text = En;
                break;
            case 1:
                text = Ru;
                break;
            // Any unknown ID falls back to English.
            default:
                text = En;
                break;
        }

        if (!textOnly)
        {
            TMPtext.text = text;
        }
    }

    /// <summary>
    /// The new strings are not displayed until SwitchLanguage runs again.
    /// </summary>
    public void SetLanguagesText(string En, string Ru)
    {
        this.En = En;
        this.Ru = Ru;
    }
}
