/*
 * Drives the settings and no-ads popups and keeps haptic and sound on/off flags. The flags are
 * static so other code can read them, and they are stored in PlayerPrefs under "haptic" and
 * "sound" as 1 or 0. Start loads them and hides both popups, Show repaints the buttons from the
 * current flags, and each toggle flips its flag, swaps the sprite and saves.
 */
using UnityEngine;
using UnityEngine.UI;

public class SettingsController : MonoBehaviour
{
    public GameObject settingsPopup;
    public GameObject privacyButton;
    public Button hapticButton;
    public Sprite hapticOn;
    public Sprite hapticOff;

    public GameObject noAdsPopup;
    public Button noAdsButton;

    public Button soundButton;
    public Sprite soundOnSprite;
    public Sprite soundOffSprite;

    public static bool hapticEnabled;
    public static bool soundOn;

    void Start ()
    {
        noAdsPopup.SetActive(false);
        settingsPopup.SetActive(false);

        // A missing key defaults to 1, so haptics and sound start enabled on first run.
        hapticEnabled = PlayerPrefs.GetInt("haptic", 1) == 1;
        soundOn = PlayerPrefs.GetInt("sound", 1) == 1;
    }

    public void Show()
    {
        settingsPopup.SetActive(true);
        // The privacy button is hidden while the settings popup is open.
        privacyButton.SetActive(false);

        if(hapticEnabled)
        {
            hapticButton.image.sprite = hapticOn;
        }
        else
        {
            hapticButton.image.sprite = hapticOff;
        }

        // The sound toggle shows only under this test flag. soundOn still loads and toggles
        // regardless.
        if (ABTestManager.TestingSounds)
        {
            soundButton.gameObject.SetActive(true);

            if (soundOn)
            {
                soundButton.image.sprite = soundOnSprite;
            }
            else
            {
                soundButton.image.sprite = soundOffSprite;
            }
        }
        else
        {
            soundButton.gameObject.SetActive(false);
        }
    }

    public void EditPrivacy()
    {
    }

    public void ToggleHaptic()
    {
        // The saved value is written in the same step as the flip, so the stored setting matches
        // the flag.
        hapticEnabled = !hapticEnabled;

        if(hapticEnabled)
        {
            hapticButton.image.sprite = hapticOn;
            PlayerPrefs.SetInt("haptic", 1);
        }
        else
        {
            hapticButton.image.sprite = hapticOff;
            PlayerPrefs.SetInt("haptic", 0);
        }
    }

    public void ToggleSound()
    {
        soundOn = !soundOn;

        if (soundOn)
        {
            soundButton.image.sprite = soundOnSprite;
            PlayerPrefs.SetInt("sound", 1);
        }
        else
        {
            soundButton.image.sprite = soundOffSprite;
            PlayerPrefs.SetInt("sound", 0);
        }
    }

    public void RestorePurchases()
    {
    }

    public void Hide()
    {
        settingsPopup.SetActive(false);
    }

    public void ShowNoAdsMenu()
    {
        noAdsPopup.SetActive(true);
    }

    public void BuyNoAds()
    {
        HideNoAdsMenu();
    }

    public void HideNoAdsMenu()
    {
        noAdsPopup.SetActive(false);
    }

    public void ShowDebugMenu()
    {
    }

    public void ShowGameCenter()
    {
    }

    void Update ()
    {
		
	}
}
