/*
 * At Start, lays the level's roads end to end along z; each SetNumLanes returns the length its
 * road took. The farm goes past the last road. Lane counts are random from 1 to min(1 + level/3,
 * 4), the int upper bound being left out: level 4 gives 1 or 2.
 */
using UnityEngine;

public class Spawner : MonoBehaviour
{
    public static int targetNumSegs;
    public GameObject roadPrefab;

    void Start()
    {
        int level = GameController.instance.levelNumber;
        targetNumSegs = GameController.GetNumSegs(level);

        float z = 0;
        for (int i = 0; i < targetNumSegs; i++)
        {
            int lanes = Random.Range(1, Mathf.Min(2 + level / 3, 5));
            bool stars = ABTestManager.TestingStarLane && i == 1;
            // Trains appear from level 3 on every third road (indices 2, 5, 8 and on). A river
            // appears only on the fourth road, from level 8 on.
            bool train = level >= 3 && i % 3 == 2;
            bool river = level >= 8 && i == 3;

            Road road = Instantiate(roadPrefab).GetComponent<Road>();
            z += road.SetNumLanes(lanes, z, train, stars, river);
        }

        // the farm's target is far enough past the last road that the whole line stands on the farm
        float farmTarget = z + 1 + Road.numBalls * GameController.instance.GetAnimalGap();
        GameController.instance.lastSeg.position = new Vector3(0, 0, farmTarget + 7);
        GameController.instance.targets.Add(farmTarget);
    }
}
