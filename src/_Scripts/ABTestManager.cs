/*
 * Puts the player in an A or B group for each feature test. Every property passes its own name,
 * through CallerMemberName, to IsInGroup. IsInGroup draws the group on the first read and stores
 * it in PlayerPrefs under that name, so later reads and later sessions give the same answer.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

public class ABTestManager
{
    public static bool TestingAnimalUnlocks => IsInGroup();
    public static bool TestingCameraBehind => IsInGroup();
    public static bool TestingGameplaySpeedAndDifficultyIncrease => IsInGroup();
    public static bool TestingHarderBalancing => IsInGroup();
    public static bool TestingNewCars => IsInGroup();
    public static bool TestingNoBuses => IsInGroup();
    public static bool TestingNoFarmNaming => IsInGroup();
    public static bool TestingSounds => IsInGroup();
    public static bool TestingStages => IsInGroup();
    public static bool TestingStagesResetOnComplete => IsInGroup();
    public static bool TestingStarLane => IsInGroup();
    public static bool TestingTinyLoops => IsInGroup();
    public static bool TestingTryAgainButton => IsInGroup();

    // the player's group is drawn once, then kept under the test's name
    static bool IsInGroup([CallerMemberName] string test = null)
    {
        // With ints, Random.Range leaves out the upper bound, so the draw is 0 or 1 at even odds,
        // and 1 means the player is in the test group.
        if (!PlayerPrefs.HasKey(test))
        {
            PlayerPrefs.SetInt(test, Random.Range(0, 2));
        }

        return PlayerPrefs.GetInt(test) == 1;
    }
}
