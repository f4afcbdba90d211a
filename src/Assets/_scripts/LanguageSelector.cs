/*
 * Keeps a language dropdown alive across scene loads. It fills the options from the supported
 * language list and selects the current language. When the user picks another entry, it saves the
 * choice and quits the application.
 */
using UnityEngine;
using UnityEngine.UI;

public class LanguageSelector : MonoBehaviour {

    public Dropdown languageDrop;

    void Awake() {
        DontDestroyOnLoad(gameObject);
        
        var list = new System.Collections.Generic.List<Dropdown.OptionData>();

        for(var i = 0; i < SupportedLanguages.List.Length; i++) {
            var option = new Dropdown.OptionData();
            option.text = SupportedLanguages.List[i];
            list.Add(option);
        }
        
        languageDrop.options = list;

        // This runs in Awake, before OnEnable attaches the listener, so setting the initial value
        // cannot fire OnValueChanged and quit.
        languageDrop.value = System.Array.IndexOf( SupportedLanguages.List, Language.CurrentLanguage );

    }

    void OnEnable() {
        languageDrop.onValueChanged.AddListener(OnValueChanged);
    }

    void OnDisable() {
        languageDrop.onValueChanged.RemoveListener(OnValueChanged);
    }

    void OnValueChanged(int value) {
        Language.CurrentLanguage = SupportedLanguages.List[ value ];

        Application.Quit();
    }

    /// <summary>
    /// Destroying the object also runs OnDisable, which removes the listener, and the feedback
    /// panel's flag is cleared.
    /// </summary>
    public void OnClose() {
        GameObject.Destroy(gameObject);
        FeedbackPanel.Commond.showLanguage = false;
    }
}
