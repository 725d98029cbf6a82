/*
 * Builds one stretch of the level along z and then keeps its lanes supplied with moving traffic.
 * SetNumLanes sizes and places the segment and its scenery (a lane strip with lines, train tracks
 * or a river, grass, props, an optional caged animal, stars and a scorer), and registers the
 * stretch and a target z with GameController. It also fills the per-lane lists speeds, spawnTimers
 * and largeObstacles, which Update reads every frame to launch movers that tween across x and
 * destroy themselves. spawned holds the live movers so ClearSpawned can remove them early. The
 * static counters numSegs and numBalls carry over from one segment to the next.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class Road : MonoBehaviour
{
    public GameObject obstacle;
    public List<GameObject> obstacles;
    public List<GameObject> obstaclesLarge;

    public List<GameObject> newObstacles;
    public List<GameObject> newObstaclesLarge;
    public GameObject lanePrefab;
    public GameObject stripedLine;
    public GameObject line;
    public GameObject cagePrefab;
    public GameObject cage;
    public GameObject savedAnimal;
    public GameObject grassCubePrefab;

    public List<GameObject> props;
    public Vector3 propOffset = Vector3.zero;
    public GameObject scorerPrefab;

    public GameObject trainTrackPrefab;
    public GameObject trainPrefab;

    public GameObject starPrefab;

    public GameObject logPrefab;
    public GameObject riverPrefab;

    public bool shouldRotateProp = false;

    /// <summary>
    /// Created only for plain road segments. The solid and striped line placement later in
    /// SetNumLanes reads its z, so it stays null on train and river segments.
    /// </summary>
    GameObject lane;

    /// <summary>
    /// Counts SetNumLanes calls since Reset. It is incremented before the ball roll, so the first
    /// segment after Reset always gets numSegs == 1 and never holds an animal.
    /// </summary>
    static int numSegs;

    /// <summary>
    /// Running total of caged animals. Each one lengthens later segments by animalGap and sets the
    /// number of stars laid out; Reset leaves it untouched.
    /// </summary>
    public static int numBalls;

    public int numLanes = 1;

    /// <summary>
    /// Per-lane speed; a mover's travel time is 10 / speed, because movers cover 10 units of x.
    /// </summary>
    List<float> speeds = new List<float>();

    /// <summary>
    /// Movers still in flight. Each removes itself in its tween's OnComplete, and ClearSpawned
    /// destroys whatever remains.
    /// </summary>
    List<GameObject> spawned = new List<GameObject>();

    /// <summary>
    /// Per-lane countdown in seconds. Its Count is also the lane count that Update and the spawn
    /// methods use to centre lanes and stretch the respawn gaps.
    /// </summary>
    List<float> spawnTimers = new List<float>();
    List<bool> largeObstacles = new List<bool>();

    bool hasTrain;
    bool hasStars;
    bool hasRiver;

    /// <summary>
    /// World z of the middle of the lane band, which sits at the far end of the segment.
    /// </summary>
    float centerLane;

    void Start ()
    {
        // Roughly a 70% chance of dir = 1; otherwise it keeps its default of 0. Update compares i
        // % 2 with dir, so this flips which lanes run left-to-right.
        if(UnityEngine.Random.value > 0.3f)
        {
            dir = 1;
        }
    }

    int dir;

    public static void Reset()
    {
        numSegs = 0;
    }

    /// <summary>
    /// Returns the segment's z extent. With num=3, numBalls=2 and animalGap=1: length=1.5,
    /// dist=0.5+1.5+2=4, the segment centre is at startZ+2, and centerLane is startZ+3.25.
    /// </summary>
    public float SetNumLanes(int num, float startZ, bool train = false, bool stars = false, bool river = false)
    {
        // A river always gets two timer and speed entries (one per log row). num is zeroed again
        // below, so it adds no lane length.
        if (river)
        {
            num = 2;
        }

        hasRiver = river;

        numSegs++;
        numLanes = num;

        hasTrain = train;
        hasStars = stars;

        bool hasBall = false;

        float animalGap = GameController.instance.GetAnimalGap();
        if (ABTestManager.TestingTinyLoops)
        {
            // Ball chances here are 75%, or 50% in the other branch; the 75% only applies while
            // GameController.lastNumBalls is under 25.
            if (UnityEngine.Random.value < 0.75f && numSegs > 1 && GameController.lastNumBalls < 25)
            {
                numBalls++;
                hasBall = true;
            }
        }
        else
        {
            if (UnityEngine.Random.value < 0.5f && numSegs > 1)
            {
                numBalls++;
                hasBall = true;
            }
        }

        bool buses = true;
        if(ABTestManager.TestingNoBuses)
        {
            buses = false;
        }

        for (int i = 0;i < num;i++)
        {
            // A random 0–2 s initial delay staggers each lane's first spawn.
            spawnTimers.Add(UnityEngine.Random.Range(0, 2f));

            if (ABTestManager.TestingGameplaySpeedAndDifficultyIncrease)
            {//Harder balancing - increased speeds further
                // The cap grows by 0.02 per level. For example, level 20 gives 1.75+0.4=2.15, and
                // it is clamped at 2.8.
                float max = Mathf.Clamp(1.75f + GameController.instance.levelNumber / 50f, 1.75f, 2.8f);

                speeds.Add(UnityEngine.Random.Range(1.65f, max));
            }
            else if (ABTestManager.TestingHarderBalancing)
            {//Harder balancing - increased speeds slightly
                // Adds 0.2 for lane 0, then 0.15, 0.1 and 0.05, and nothing from lane 4 onward, so
                // lower-index lanes can run faster.
                float addon = Mathf.Max(0, 0.2f - i * 0.05f);
                float max = Mathf.Clamp(1.7f + GameController.instance.levelNumber / 50f, 1.7f, 2.6f);

                speeds.Add(UnityEngine.Random.Range(1.6f, max + addon));
            }
            else
            {
                // For example, level 20 gives a range of 1.6–2.1; from level 35 on, the cap stays
                // at 2.4.
                float max = Mathf.Clamp(1.7f + GameController.instance.levelNumber / 50f, 1.7f, 2.4f);

                speeds.Add(UnityEngine.Random.Range(1.6f, max));
            }

            bool large = false;

            // A 10% chance at level 6, rising by 0.4% per level to a 20% ceiling from level 31.
            // Below level 6, no lane is large.
            float chance = 0.1f + Mathf.Clamp((GameController.instance.levelNumber - 6) / 250.0f, 0f, 0.1f);
            if (GameController.instance.levelNumber >= 6 && UnityEngine.Random.value < chance)
            {
                if(buses)
                    large = true;
            }

            largeObstacles.Add(large);
        }

        if (river)
        {
            num = 0;
        }

        // Each lane is 0.5 units deep.
        float length = (num) * 0.5f;

        float dist = 0.5f + length + numBalls * animalGap;

        // The segment spans startZ to startZ+dist, so its centre is offset by half that distance.
        transform.position = new Vector3(0, 0, startZ + dist / 2.0f);

        float dif = 0;

        // The z scale is dist/10, which suggests the mesh is 10 units deep at scale 1.
        transform.localScale = new Vector3(1.75f, 1, dist / 10.0f);
        
        // The lane band occupies the last `length` units of the segment, so its centre lies half a
        // band back from the far end.
        centerLane = transform.position.z + dist / 2.0f - (length) / 2.0f;

        if (!hasTrain && !river)
        {
            lane = Instantiate(lanePrefab);
            lane.transform.localScale = new Vector3((length), 0.1f, 17.5f);
            lane.transform.position = new Vector3(0, 0, centerLane);
            lane.transform.parent = transform;
        }

        if (grassCubePrefab != null)
        {
            // Grass sits at z startZ+(dist-length)/2, which centres it on the part of the segment
            // before the lane band. Props use the same z.
            GameObject g1 = Instantiate(grassCubePrefab, new Vector3(4.6f, 0.05f, startZ + dist / 2.0f - (length) / 2.0f), Quaternion.identity);
            GameObject g2 = Instantiate(grassCubePrefab, new Vector3(-4.6f, 0.05f, startZ + dist / 2.0f - (length) / 2.0f), Quaternion.identity);

            Renderer r1 = g1.GetComponent<MeshRenderer>();
            // The texture repeat count is the grass depth truncated to an int, giving whole tiles
            // along z.
            r1.material.mainTextureScale = new Vector2(10, (int)(dist - length - 0.25f));

            Renderer r2 = g2.GetComponent<MeshRenderer>();
            r2.material.mainTextureScale = new Vector2(10, (int)(dist - length - 0.25f));

            g1.transform.localScale = new Vector3(8.125f, 0.15f, (dist - (length) - 0.25f));
            g2.transform.localScale = new Vector3(8.125f, 0.15f, (dist - (length) - 0.25f));
        }

        // Tiling scales with the z/x aspect ratio so the road texture keeps square tiles at any
        // length.
        GetComponent<MeshRenderer>().material.mainTextureScale = new Vector2(3, 3 * (transform.localScale.z / transform.localScale.x));

        if (props.Count > 0)
        {
            if(UnityEngine.Random.value > 0.4f)
            {
                GameObject prop = Instantiate(props[UnityEngine.Random.Range(0, props.Count)]);
                prop.transform.position = new Vector3(-1.5f, 0, (startZ + dist / 2.0f - (length) / 2.0f));
                prop.transform.localScale = Vector3.one;
            }

            if (UnityEngine.Random.value > 0.4f)
            {
                GameObject prop = Instantiate(props[UnityEngine.Random.Range(0, props.Count)]);
                prop.transform.position = new Vector3(1.5f, 0, (startZ + dist / 2.0f - (length) / 2.0f));
                prop.transform.localScale = Vector3.one;
                // A negative x scale mirrors this prop so it faces the road from the other side.
                prop.transform.localScale = new Vector3(-1, 1, 1);
            }
        }

        if (hasBall)
        {//Setup cage
            // Moves the target below back by one animalGap, in front of the cage.
            dif = animalGap;
            // The cage sits just before the lane band, at startZ+dist-length-0.45.
            cage = Instantiate(cagePrefab, new Vector3(0, 0, transform.position.z + dist / 2.0f - (length) - 0.45f), Quaternion.identity);

            GameObject ball;
            if (ABTestManager.TestingAnimalUnlocks)
            {
                var models = AnimalUnlockManager.instance.GetUnlockedAnimalModels();

                ball = Instantiate(models[UnityEngine.Random.Range(0, models.Count)], new Vector3(0, 0.55f / 10.0f, transform.position.z + dist / 2.0f - (length) - 0.5f), Quaternion.identity);
            }
            else
            {
                ball = Instantiate(GameController.instance.ballModels[UnityEngine.Random.Range(0, GameController.instance.ballModels.Count)], new Vector3(0, 0.55f / 10.0f, transform.position.z + dist / 2.0f - (length) - 0.5f), Quaternion.identity);
            }

            // Turns the animal 180° around y.
            ball.transform.eulerAngles = new Vector3(0, 180, 0);
            savedAnimal = ball;
        }

        float targetZ = transform.position.z + dist / 2.0f - (length) - 0.5f - dif;

        // The target and this road are appended together, one entry each per call.
        GameController.instance.targets.Add(targetZ);
        GameController.instance.roads.Add(this);

        if (!hasTrain && !river)
        {
            GameObject g1 = Instantiate(line);
            GameObject g2 = Instantiate(line);

            g1.transform.position = new Vector3(0, 0.051f, lane.transform.position.z + (length) / 2.0f - ((0.02f)));
            g2.transform.position = new Vector3(0, 0.051f, lane.transform.position.z - (length) / 2.0f + ((0.02f)));

            // Adds num-1 striped dividers, spaced 0.5 apart from the near edge.
            for (int i = 1; i < num; i++)
            {
                GameObject other = Instantiate(stripedLine);
                other.transform.position = new Vector3(0, 0.051f, lane.transform.position.z - (length) / 2.0f + (0.5f * i));
            }
        }
        else
        {
            // Puts one track at the centre of each lane. A river has num = 0 here, so it gets
            // none.
            for(int i = 0;i < num;i++)
            {
                Instantiate(trainTrackPrefab, new Vector3(0, 0, transform.position.z + dist / 2.0f - (length) + 0.25f + i * 0.5f), Quaternion.identity);
            }
        }

        if (hasStars)
        {
            StarController.ResetStars();

            // One star per animal collected so far, spread along +x at the lane centre.
            for (int i = 0; i < numBalls; i++)
            {
                GameObject other = Instantiate(starPrefab, new Vector3(i * 0.75f, 0.2f, centerLane), Quaternion.identity);

                StarController.AddStar(other);
            }
        }

        if (river)
        {
            // The river prefab is placed 0.5 units past the segment's far end.
            Instantiate(riverPrefab, new Vector3(0, 0, transform.position.z + dist / 2.0f + 0.5f), Quaternion.identity);
        }

        if (river)
        {
            // The extra 2 units both push the scorer 1 unit further and lengthen the returned
            // extent.
            dist += 2;
        }

        Instantiate(scorerPrefab, new Vector3(0, 0, transform.position.z + dist / 2.0f), Quaternion.identity);

        return dist;
    }
    
    void SpawnObstacleLargeLeft(int idx)
    {
        GameObject o;

        // Centres the lanes around centerLane. With 3 lanes the offsets are -0.5, 0 and 0.5.
        float xOff = -(0.5f * (spawnTimers.Count - 1)) / 2.0f + idx * 0.5f;

        if (ABTestManager.TestingNewCars)
        {
            // The new and old car sets get opposite yaw for the same travel direction.
            o = Instantiate(newObstaclesLarge[UnityEngine.Random.Range(0, newObstaclesLarge.Count)], new Vector3(-5, 0.05f, centerLane + xOff), Quaternion.identity);
            o.transform.eulerAngles = new Vector3(0, 90, 0);
        }
        else
        {
            o = Instantiate(obstaclesLarge[UnityEngine.Random.Range(0, obstaclesLarge.Count)], new Vector3(-5, 0.05f, centerLane + xOff), Quaternion.identity);
            o.transform.eulerAngles = new Vector3(0, -90, 0);
        }

        // Large vehicles take a fixed 6 s to cross from x=-5 to 5, whatever the lane speed.
        o.transform.DOMoveX(5, 6).SetEase(Ease.Linear).OnComplete(() => {

            spawned.Remove(o);
            Destroy(o);
        });

        spawned.Add(o);
    }

    void SpawnObstacleLargeRight(int idx)
    {
        GameObject o;

        float xOff = -(0.5f * (spawnTimers.Count - 1)) / 2.0f + idx * 0.5f;

        if (ABTestManager.TestingNewCars)
        {
            o = Instantiate(newObstaclesLarge[UnityEngine.Random.Range(0, newObstaclesLarge.Count)], new Vector3(5, 0.05f, centerLane + xOff), Quaternion.identity);
            o.transform.eulerAngles = new Vector3(0, -90, 0);
        }
        else
        {
            o = Instantiate(obstaclesLarge[UnityEngine.Random.Range(0, obstaclesLarge.Count)], new Vector3(5, 0.05f, centerLane + xOff), Quaternion.identity);
            o.transform.eulerAngles = new Vector3(0, 90, 0);
        }

        o.transform.DOMoveX(-5, 6).SetEase(Ease.Linear).OnComplete(() => {

            spawned.Remove(o);
            Destroy(o);
        });

        spawned.Add(o);
    }

    void SpawnObstacleLeft(int idx)
    {
        GameObject o;
        float xOff = -(0.5f * (spawnTimers.Count - 1)) / 2.0f + idx * 0.5f;

        if(ABTestManager.TestingNewCars)
        {
            o = Instantiate(newObstacles[UnityEngine.Random.Range(0, newObstacles.Count)], new Vector3(-5, 0.05f, centerLane + xOff), Quaternion.identity);
            o.transform.eulerAngles = new Vector3(0, 90, 0);
        }
        else
        {
            o = Instantiate(obstacles[UnityEngine.Random.Range(0, obstacles.Count)], new Vector3(-5, 0.05f, centerLane + xOff), Quaternion.identity);
            o.transform.eulerAngles = new Vector3(0, -90, 0);
        }

        // For example, speed 2 gives 5 s to cover the 10 units.
        float dur = 10 / speeds[idx];

        o.transform.DOMoveX(5, dur).SetEase(Ease.Linear).OnComplete(() => {

            spawned.Remove(o);
            Destroy(o);
        });

        spawned.Add(o);
    }

    void SpawnObstacleRight(int idx)
    {
        GameObject o;
        float xOff = -(0.5f * (spawnTimers.Count - 1)) / 2.0f + idx * 0.5f;

        if (ABTestManager.TestingNewCars)
        {
            o = Instantiate(newObstacles[UnityEngine.Random.Range(0, newObstacles.Count)], new Vector3(5, 0.05f, centerLane + xOff), Quaternion.identity);
            o.transform.eulerAngles = new Vector3(0, -90, 0);
        }
        else
        {
            o = Instantiate(obstacles[UnityEngine.Random.Range(0, obstacles.Count)], new Vector3(5, 0.05f, centerLane + xOff), Quaternion.identity);
            o.transform.eulerAngles = new Vector3(0, 90, 0);
        }

        float dur = 10 / speeds[idx];

        o.transform.DOMoveX(-5, dur).SetEase(Ease.Linear).OnComplete(() => {

            spawned.Remove(o);
            Destroy(o);
        });

        spawned.Add(o);
    }

    void SpawnLogRight(int idx)
    {
        // Log rows are offset 0.45 apart from centerLane+0.25. On a river segment centerLane is
        // the segment's far end, which places the logs around the river prefab.
        float xOff = idx * 0.45f;

        GameObject o = Instantiate(logPrefab,
            new Vector3(5, -0.35f, centerLane + 0.25f + xOff), Quaternion.identity);
        // Logs move 1.2 times faster than the lane speed.
        float dur = 10 / (speeds[idx] * 1.2f);

        o.transform.DOMoveX(-5, dur).SetEase(Ease.Linear).OnComplete(()=> {

            spawned.Remove(o);
            Destroy(o);
        });

        spawned.Add(o);
    }

    void SpawnLogLeft(int idx)
    {
        float xOff = idx * 0.45f;

        GameObject o = Instantiate(logPrefab, new Vector3(-5, -0.35f, centerLane + 0.25f + xOff), Quaternion.identity);
        float dur = 10 / (speeds[idx] * 1.2f);

        o.transform.DOMoveX(5, dur).SetEase(Ease.Linear).OnComplete(() => {

            spawned.Remove(o);
            Destroy(o);
        });

        spawned.Add(o);
  
    }

    void SpawnTrainLeft(int idx)
    {
        float xOff = -(0.5f * (spawnTimers.Count-1)) / 2.0f + idx * 0.5f;

        GameObject o = Instantiate(trainPrefab, new Vector3(-8, 0.05f, centerLane + xOff), Quaternion.identity);
        // Trains start further out, at x=-8, and cross 16 units in a fixed 6 s.
        o.transform.DOMoveX(8, 6).SetEase(Ease.Linear).OnComplete(() => {

            spawned.Remove(o);
            Destroy(o);
        });

        spawned.Add(o);
    }

    void SpawnTrainRight(int idx)
    {
        float xOff = -(0.5f * (spawnTimers.Count - 1)) / 2.0f + idx * 0.5f;

        GameObject o = Instantiate(trainPrefab, new Vector3(8, 0.05f, centerLane + xOff), Quaternion.identity);
        o.transform.DOMoveX(-8, 6).SetEase(Ease.Linear).OnComplete(()=> {

            spawned.Remove(o);
            Destroy(o);
        });

        spawned.Add(o);
    }

    void SpawnStarRight(int idx)
    {
        float xOff = -(0.5f * (spawnTimers.Count - 1)) / 2.0f + idx * 0.5f;

        GameObject o = Instantiate(starPrefab, new Vector3(8, 0.25f, centerLane + xOff), Quaternion.identity);
        o.transform.DOMoveX(-8, 8).SetEase(Ease.Linear).OnComplete(() => {
            
            Destroy(o);
        });
    }

    void SpawnStarLeft(int idx)
    {
        float xOff = -(0.5f * (spawnTimers.Count - 1)) / 2.0f + idx * 0.5f;

        GameObject o = Instantiate(starPrefab, new Vector3(-8, 0.25f, centerLane + xOff), Quaternion.identity);
        o.transform.DOMoveX(8, 8).SetEase(Ease.Linear).OnComplete(() => {

            Destroy(o);
        });
    }

    public void ClearSpawned()
    {
        // The list is emptied after the loop, because removing items inside foreach would throw.
        foreach(var g in spawned)
        {
            Destroy(g);
        }

        spawned.Clear();
    }

    void Update ()
    {
        // Once the game is over, timers freeze and nothing new spawns.
        if(GameController.instance.isGameOver)
        {
            return;
        }

        for(int i = 0;i < spawnTimers.Count;i++)
        {
            spawnTimers[i] -= Time.deltaTime;

            if (spawnTimers[i] <= 0)
            {
                if (hasTrain)
                {
                    // Adjacent lanes run in opposite directions. With dir=1, odd lanes spawn from
                    // the left and even lanes from the right.
                    if (i % 2 == dir)
                        SpawnTrainLeft(i);
                    else
                        SpawnTrainRight(i);
                    // More lanes mean longer train gaps. With 2 lanes, start is 1.75+1.6=3.35, so
                    // the next train comes in 3.35–5.1 s.
                    float start = 1.75f + spawnTimers.Count / 1.25f;
                    spawnTimers[i] = UnityEngine.Random.Range(start, start + 1.75f);
                }
                else if (hasStars)
                {
                    // Star segments only rearm their timers; nothing is spawned from here.
                    spawnTimers[i] = 10.25f;
                }
                else if (hasRiver)
                {
                    if (i % 2 == dir)
                        SpawnLogRight(i);
                    else
                        SpawnLogLeft(i);

                    float start = 0.75f;
                    spawnTimers[i] = UnityEngine.Random.Range(start, start + 1.75f);
                }
                else
                {
                    if (largeObstacles[i])
                    {
                        if (i % 2 == dir)
                            SpawnObstacleLargeLeft(i);
                        else
                            SpawnObstacleLargeRight(i);

                        // With 3 lanes, start is about 1+2.22=3.22, giving a 3.22–5.97 s wait.
                        float start = 1 + spawnTimers.Count / 1.35f;
                        spawnTimers[i] = UnityEngine.Random.Range(start, start + 2.75f);
                    }
                    else
                    {
                        if (i % 2 == dir)
                            SpawnObstacleLeft(i);
                        else
                            SpawnObstacleRight(i);

                        // With 3 lanes, start is about 0.35+2.07=2.42, giving a 2.42–5.17 s wait
                        // for ordinary cars.
                        float start = 0.35f + spawnTimers.Count / 1.45f;
                        spawnTimers[i] = UnityEngine.Random.Range(start, start + 2.75f);
                    }
                }
            }
        }
    }
}
