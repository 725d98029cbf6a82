/*
 * Shows the menu's animal list and announces a newly unlocked animal. Each animal shows its saved
 * count, or "locked" while its unlock level is above GameController's current level. Refresh
 * rebuilds the whole text from AnimalUnlockManager on each call. Start hides the menu object
 * unless the player is in the animal-unlock test group.
 */
using UnityEngine;
using UnityEngine.UI;

public class AnimalMenu : MonoBehaviour
{
    public static AnimalMenu instance;
    public Text animalList;
    public GameObject newAnimalPopup;
    public Text newAnimalText;

    void Awake()
    {
        instance = this;
    }

    void Start()
    {
        gameObject.SetActive(ABTestManager.TestingAnimalUnlocks);
        Refresh();
    }

    /// <summary>
    /// Announces at most one animal per call: the first one flagged new. Its flag is cleared, so it
    /// is shown only once. Returns false when no animal is new.
    /// </summary>
    public bool ConditionalShowNewAnimalPopup()
    {
        foreach (AnimalUnlockManager.Unlockable unlockable in AnimalUnlockManager.instance.unlockables)
        {
            if (unlockable.isNew)
            {
                unlockable.isNew = false;
                newAnimalText.text = "New animal: " + unlockable.name;
                newAnimalPopup.SetActive(true);
                return true;
            }
        }

        return false;
    }

    public void Refresh()
    {
        string list = string.Empty;
        foreach (AnimalUnlockManager.Unlockable unlockable in AnimalUnlockManager.instance.unlockables)
        {
            if (unlockable.unlockLevel <= GameController.instance.levelNumber)
            {
                list += unlockable.name + ": " + unlockable.numSaved + "\n";
            }
            else
            {
                list += unlockable.name + ": locked\n";
            }
        }

        // TrimEnd drops the newline after the last animal.
        animalList.text = list.TrimEnd();
    }
}
