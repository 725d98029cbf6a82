/*
 * Holds the farm's upgrade pieces and how many of them are built, saved in PlayerPrefs as
 * upgradeNumber. Awake shows the first upgradeNumber pieces, and Upgrade shows the next one and
 * saves the count. The cost rises by 5 per step: 5, 10, 15. Upgrade needs upgradeNumber below
 * GetMaxUpgradeNumber.
 */
using System.Collections.Generic;
using UnityEngine;

public class FarmController : MonoBehaviour
{
    public static FarmController instance;
    public List<GameObject> upgrades;
    public int upgradeNumber;

    void Awake()
    {
        instance = this;
        upgradeNumber = PlayerPrefs.GetInt("upgradeNumber", 0);

        for (int i = 0; i < upgrades.Count; i++)
        {
            upgrades[i].SetActive(i < upgradeNumber);
        }
    }

    public int GetUpgradeCost()
    {
        return 5 * (upgradeNumber + 1);
    }

    public int GetMaxUpgradeNumber()
    {
        return upgrades.Count;
    }

    public void Upgrade()
    {
        upgrades[upgradeNumber].SetActive(true);
        upgradeNumber++;
        PlayerPrefs.SetInt("upgradeNumber", upgradeNumber);
    }

    public void SetFarmName(string farmName)
    {
        PlayerPrefs.SetString("farmName", farmName);
    }
}
