/*
 * Keeps the animal roster with the level at which each animal unlocks. Each animal's progress is
 * stored in PlayerPrefs under its name plus "Saved" or "New". An animal counts as unlocked once
 * GameController's levelNumber reaches its unlockLevel. ReportNewLevel flags the animals whose
 * unlock level equals the level just reached, for AnimalMenu to announce.
 */
using System.Collections.Generic;
using UnityEngine;

public class AnimalUnlockManager : MonoBehaviour
{
    [System.Serializable]
    public class Unlockable
    {
        public string name;
        public GameObject model;
        public int unlockLevel;

        public int numSaved
        {
            get { return PlayerPrefs.GetInt(name + "Saved", 0); }
        }

        public bool isNew
        {
            get { return PlayerPrefs.GetInt(name + "New", 0) == 1; }
            set { PlayerPrefs.SetInt(name + "New", value ? 1 : 0); }
        }

        public void AddNumSaved(int n)
        {
            // Reads the count, then writes it back with n added: 3 saved plus 2 stores 5.
            // Unlockables with the same name share one count.
            PlayerPrefs.SetInt(name + "Saved", numSaved + n);
        }
    }

    public static AnimalUnlockManager instance;
    public List<Unlockable> unlockables;

    void Awake()
    {
        instance = this;
    }

    public List<Unlockable> GetUnlockedUnlockables()
    {
        return unlockables.FindAll(u => u.unlockLevel <= GameController.instance.levelNumber);
    }

    public List<GameObject> GetUnlockedAnimalModels()
    {
        return GetUnlockedUnlockables().ConvertAll(u => u.model);
    }

    public void ReportNewLevel(int level)
    {
        foreach (Unlockable unlockable in unlockables)
        {
            if (unlockable.unlockLevel == level)
            {
                unlockable.isNew = true;
            }
        }
    }
}
