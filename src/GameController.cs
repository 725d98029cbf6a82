/*
 * Runs one round of the animal-rescue game. Awake loads the saved level, stars and farm name from
 * PlayerPrefs and picks the ball count and tuning from ABTestManager flags; Start then spawns the
 * animals through Setup and lays out the UI and camera. Each frame, Update calls Shoot while the
 * pointer is held and shooting is allowed; after the last animal of a row, the camera tween's
 * completion pops the front of targets and roads and then either calls Complete or re-enables
 * shooting. MakeGameOver and Complete both set isGameOver to stop input, and a revive from the
 * Android activity runs Success_video, which restores the snapshot score and puts the animals
 * back. Static fields such as score, stagesCompleted, stagesPerLevel, lastNumBalls and startAtFarm
 * outlive the scene reload in Retry, so progress carries from one round into the next.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using UnityEngine.SceneManagement;


public class GameController : MonoBehaviour {
    /// <summary>
    /// Set in Awake. The static GetNumSegs and the farm branch of Start read through it, so it
    /// always points at the most recently awakened controller.
    /// </summary>
    public static GameController instance;
    public Transform cam;
    public GameObject ball;
    public List<GameObject> ballModels;
    public GameObject gameOverPopup;
    public GameObject completedPopup;
    public Text currLvlText;
    public Text nextLvlText;
    public GameObject progressParent;
    public Image progressFill;
    public RectTransform progressOverlay;
    public Text scoreText;
    public GameObject gameUI;
    public Text gameOverScore;
    public Text gameOverBest;
    public Text bestText;
    public GameObject textPopupPrefab;
    public Transform canvas;
    public GameObject farmPregameUI;
    public Text starText;
    public Text pregameLevelText;
    public Text pregameDescText;
    public GameObject farmTutPopup;
    public GameObject menuUI;
    public RectTransform stageBkground;
    public RectTransform stageFill;
    public GameObject stageParent;
    public RectTransform stageBkgroundComplete;
    public RectTransform stageFillComplete;
    public GameObject stageParentComplete;
    public GameObject farmNameParent;
    /// <summary>
    /// Z positions the animal rows run to, used front first. Setup or GoToStart removes the first
    /// entry, and each finished row in Shoot removes another; Complete runs when the list becomes
    /// empty. Start reads the last entry to place the farm camera.
    /// </summary>
    public List<float> targets;
    /// <summary>
    /// Kept in step with targets: Shoot removes roads[0] together with targets[0], and
    /// roads[0].cage decides whether a rescued animal joins the line.
    /// </summary>
    public List<Road> roads;
	public GameObject pregamePopup;
	public Text completedText;

	public Text upgradeButtonText;
	public GameObject starPopupPrefab;
	public InputField nameInput;
	public Text tempNameText;
	public Text farmNameText;
	public Button upgradeButton;
    public GameObject reviveButton;
    public Text reviveTimerText;
    public AudioSource scoreSound;
    public AudioSource gameOverSound;
    public Text retryButtonText;
    public GameObject farmStar;
    /// <summary>
    /// Static, so it survives scene reloads. MakeGameOver and Complete clear it, and Awake clears
    /// it on level 1, so a reload from Retry opens the menu instead of the farm.
    /// </summary>
    public static bool startAtFarm = true;
    bool hasRevived;


    /// <summary>
    /// Ordered front to back: index 0 is the animal nearest the target. AddBall and cage rescues
    /// insert at 0, which shifts every other index up by one.
    /// </summary>
    List<GameObject> balls = new List<GameObject>();
    float reviveTimer = 5;
    float shootSpeed = 5;
    /// <summary>
    /// Next animal to shoot. It returns to 0 after a full row and is set to numBallsAcross on
    /// revive.
    /// </summary>
    int ballIdx;
    bool canShoot = true;
    // at the start of each level
	int numBalls = 5;
    public int levelNumber = 1;
    
    /// <summary>
    /// Z distance the camera keeps behind the current target. Setup copies cameraOffset.z into it;
    /// on the final target Shoot widens it to fit the whole group, e.g. 5 animals give 5 * 0.4 +
    /// 4.75 = 6.75.
    /// </summary>
    float camOffset = 3.6f;
    public Vector3 cameraOffset;
    public Vector3 cameraAngle;

    float animalGap = 0.4f;
    float shotDelay = 0.15f;
    int numCompleted;
    public bool isGameOver = false;
    

	/// <summary>
	/// Animal count at the end of the last Complete, including rescued cage animals. Under
	/// TestingTinyLoops, Awake starts the next round with it.
	/// </summary>
	public static int lastNumBalls = 5;
    /// <summary>
    /// Static, so points accumulate across stage reloads. MakeGameOver zeroes it after taking a
    /// snapshot.
    /// </summary>
    private static int score = 0;
    Vector3 camAdjustment;

    Vector3 camStartPos;
    bool readyToPlay;
    int numStars;
    float lastTargetZ;
    /// <summary>
    /// stagesCompleted, stagesPerLevel and numAnimalsInFarm are static so stage progress holds
    /// across the scene reload between stages.
    /// </summary>
    static int stagesCompleted;
    static int stagesPerLevel;
    static int numAnimalsInFarm;
    /// <summary>
    /// One entry per spawned animal under TestingAnimalUnlocks, in spawn order. Complete credits
    /// each entry with one save.
    /// </summary>
    List<AnimalUnlockManager.Unlockable> unlockables = new List<AnimalUnlockManager.Unlockable>();

    void Awake() {
        Debug.LogError(gameObject.name + "$$$$");
        // Cache the current Android activity. Android_method and IsRewardAd make all of their Java
        // calls through jo.
        jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
        instance = this;
        // A first run has no saved level and starts at 1; level 1 never opens on the farm view.
        levelNumber = PlayerPrefs.GetInt("levelNumber", 1);
        if (levelNumber == 1)
        {
            startAtFarm = false;
        }

        // A first run starts with 10 stars.
        numStars = PlayerPrefs.GetInt("stars", 10);
        starText.text = numStars.ToString("n0");
        string farmName = PlayerPrefs.GetString("farmName", "玩家");
        farmNameText.text = LocalizationManager.instance.GetLocalizedValueReplace("players_farm", "[Player Name]", farmName);

        // levels start at 1

        if (ABTestManager.TestingGameplaySpeedAndDifficultyIncrease)
        {
            shootSpeed = 6.25f;
            shotDelay = 0.12f;
            // Example: level 10 gives 6.25 + 3 = 9.25, truncated to 9 animals, then clamped to the
            // range 5 to 25.
            numBalls = Mathf.Clamp((int) (6.25f + levelNumber * 0.3f), 5, 25);
        }
        else if (ABTestManager.TestingTinyLoops)
        {
            // start level 1 off with 5 balls since tiny stage is bigger
            if (score == 0 || (ABTestManager.TestingStagesResetOnComplete && stagesCompleted == 0))
            {
                numBalls = 5;
            }
            else
            {
                // after that use the number of balls from the last stage on the next one
                numBalls = lastNumBalls;
            }
        }
        else
        {
            // Example: level 1 gives 5.55, so 5 animals; level 10 gives 8.25, so 8. The 15 cap is
            // reached at level 33 (15.15).
            numBalls = Mathf.Clamp((int) (5.25f + levelNumber * 0.3f), 5, 15);
        }

        // stage stuff
        if (stagesPerLevel == 0)
        {
            stagesPerLevel = GetStagesPerLevel();
        }

        Road.numBalls = numBalls;
        Road.Reset();
        

        pregameLevelText.text = LocalizationManager.instance.GetLocalizedValueReplace("level", "#", levelNumber.ToString());
        // Unlike the level line, this text is built from a literal English string rather than
        // LocalizationManager.
        pregameDescText.text = "Rescue " + numBalls.ToString() + " animals";
        
        
        DOTween.Init();

        if (ABTestManager.TestingSounds)
        {
            // Static flag; ReportScore and MakeGameOver play sounds only when both this and
            // SettingsController.soundOn are true.
            hasSounds = true;
        }
        else
        {
            hasSounds = false;
        }

        if (ABTestManager.TestingCameraBehind)
        {
            // Replaces the inspector values before the angle is applied below; Start and Setup
            // place the camera from cameraOffset.
            cameraOffset = new Vector3(0, 5, 3.6f);
            cameraAngle = new Vector3(50, 0, 0);
        }
        
        
        cam.transform.eulerAngles = cameraAngle;
    }

    public void SetReadyToPlay(bool b)
    {
        readyToPlay = b;
    }

    int GetStagesPerLevel()
    {
        // The integer Random.Range excludes its upper bound. Level 1 gives (int)3.72 = 3, so
        // Range(2,3) always returns 2. From level 12 on, (int)5.04 = 5, so 2 to 4 stages.
        int maxStagesPerLevel = (int) (3.6f + Mathf.Min(2, levelNumber * 0.12f));
    return Random.Range(2, maxStagesPerLevel);
    }

    public float GetAnimalGap()
    {
        return animalGap;
    }

    /// <summary>
    /// Saves the new total at once and launches a star popup flying toward the counter.
    /// </summary>
    public void AddStars(int amt)
    {
        numStars += amt;
        PlayerPrefs.SetInt("stars", numStars);
        starText.text = numStars.ToString("n0");
        InitStarPopup();
    }

    public void UpdateFarmName()
    {
        tempNameText.text = LocalizationManager.instance.GetLocalizedValueReplace("players_farm", "[Player Name]", nameInput.text);
    }

    /// <summary>
    /// An empty name falls back to the default farm name before it is stored and shown.
    /// </summary>
    public void DoneWithFarmTut()
    {
        // save name pref
        string farmName = nameInput.text;
        if (farmName == string.Empty)
        {
            farmName = "玩家";
        }
        FarmController.instance.SetFarmName(farmName);
        farmNameText.text = LocalizationManager.instance.GetLocalizedValueReplace("players_farm", "[Player Name]", farmName);

        farmTutPopup.SetActive(false);
    }

    

    /// <summary>
    /// Reads instance.levelNumber. Example for level 8: 4 + 2 = 6 segments. In stage mode, Range(4,
    /// Clamp(7, 5, 8)) gives 4 to 6, because the upper bound is excluded.
    /// </summary>
    public static int GetNumSegs(int lvl)
    {
        if (!ABTestManager.TestingStages)
        {
            return Mathf.Clamp((int) (4 + instance.levelNumber * 0.25f), 4, 6);
        }
        else
        {
            return Random.Range(4, Mathf.Clamp((int) (5 + instance.levelNumber * 0.25f), 5, 8));
        }
    }

    /// <summary>
    /// Pans from the farm view to the first target. DOKill stops any running pan first so two
    /// tweens don't fight. Only when the move ends are the pregame popup and readyToPlay enabled
    /// and targets[0] consumed; this matches what Setup does directly when the round does not start
    /// at the farm.
    /// </summary>
    public void GoToStart()
    {
        farmPregameUI.SetActive(false);
        CameraPan.instance.transform.DOKill();
        CameraPan.instance.transform.DOMove(new Vector3(camStartPos.x, camStartPos.y, targets[0] - camOffset), 1f).OnComplete(() =>
        {
            pregamePopup.SetActive(true);
            readyToPlay = true;

            lastTargetZ = targets[0];
            targets.RemoveAt(0);
        });

        CameraPan.instance.DisablePan();
    }

    /// <summary>
    /// The hasStarted guard makes this run once per scene, on the first shot Update fires.
    /// </summary>
    void StartGame()
    {
        if (hasStarted)
        {
            return;
        }

        hasStarted = true;
        bestText.gameObject.SetActive(false);
        pregamePopup.SetActive(false);

    }

    void Start() {
        // GameObject.Find only finds active objects, so both buttons must be active here; a null
        // result would throw on SetActive.
        GameObject.Find("NoAdsButton").SetActive(false);
        GameObject.Find("GameCenterButton").SetActive(false);
        Application.targetFrameRate = 60;
        
        
        // Setup consumes targets[0] when not starting at the farm, so later reads of targets in
        // Start see the remaining entries.
        Setup();

        gameOverPopup.SetActive(false);
        completedPopup.SetActive(false);
        gameUI.SetActive(true);
        farmTutPopup.SetActive(false);
        menuUI.SetActive(false);

        

        if (!ABTestManager.TestingStages)
        {
            progressParent.SetActive(true);
            stageParent.SetActive(false);
            progressFill.fillAmount = 0;
        }
        else
        {
            stageParent.SetActive(true);
            progressParent.SetActive(false);
            // Each stage is 122 units wide, e.g. 3 stages give a 366-wide background and the fill
            // grows by 122 per completed stage.
            stageBkground.sizeDelta = new Vector2(122 * stagesPerLevel, stageBkground.sizeDelta.y);
            stageFill.sizeDelta = new Vector2(122 * stagesCompleted, stageFill.sizeDelta.y);
            progressFill.fillAmount = 1f * stagesCompleted / stagesPerLevel;
        }



        int numSegs = GetNumSegs(levelNumber);
        // The overlay is 40 units per segment and then scaled so it always shows 128 wide, e.g. 4
        // segments give a width of 160 and a scale of 0.8.
        float s = 128f/(numSegs * 40f);
        progressOverlay.sizeDelta = new Vector2(40 * numSegs, progressOverlay.sizeDelta.y);
        progressOverlay.localScale = new Vector2(s, progressOverlay.localScale.y);

        currLvlText.text = LocalizationManager.instance.GetLocalizedValueReplace("level", "#", levelNumber.ToString());
        nextLvlText.text = (levelNumber + 1).ToString();
        scoreText.text = score.ToString("n0");
        bestText.gameObject.SetActive(true);
        int best = PlayerPrefs.GetInt("best", 0);
        bestText.text = LocalizationManager.instance.GetLocalizedValueReplace("best", "#", best.ToString("n0"));

        camAdjustment = new Vector3(0, 0f, 0);
        // Tall screens (height/width above 1.9, e.g. 2340/1080 ≈ 2.17) lift the camera by 0.7 and
        // pull it back by 0.4 along its own local axes.
        if ((float) Screen.height/ Screen.width > 1.9f)
        {
            camAdjustment = new Vector3(0, .7f, -.4f);
        }

        cam.transform.Translate(Vector3.up * camAdjustment.y);
        cam.transform.Translate(Vector3.right * camAdjustment.x);
        cam.transform.Translate(Vector3.forward * camAdjustment.z);

        // Captured after the aspect adjustment; GoToStart keeps these x and y values when it pans.
        camStartPos = cam.transform.position;
        
        // Setup has scheduled CanShootTrue in 2 seconds, but Update also needs readyToPlay, which
        // only PlayGame or GoToStart sets.
        canShoot = false;

        if (startAtFarm)
        {
            // The farm sits past the last target, so the camera parks behind that position with
            // panning enabled.
            float lastZ = instance.targets[instance.targets.Count - 1];
            if (ABTestManager.TestingCameraBehind)
            {
                CameraPan.instance.transform.position = new Vector3(cameraOffset.x, cameraOffset.y, lastZ - cameraOffset.z);
            }
            else
            {
                CameraPan.instance.transform.position = new Vector3(cameraOffset.x + 1, cameraOffset.y, lastZ - cameraOffset.z);
            }

            CameraPan.instance.EnablePan();
            farmPregameUI.SetActive(true);
            // Children 3 and 4 are hidden by sibling index, so reordering this UI's children
            // changes what gets hidden.
            farmPregameUI.transform.GetChild(3).gameObject.SetActive(false);
            farmPregameUI.transform.GetChild(4).gameObject.SetActive(false);

            pregamePopup.SetActive(false);
            RefreshUpgradeButton();
        }
        else
        {
            farmPregameUI.SetActive(false);
            pregamePopup.SetActive(false);
            menuUI.SetActive(true);
        }

        upgradeButtonText.text = FarmController.instance.GetUpgradeCost().ToString();

        if (ABTestManager.TestingStarLane)
        {
            farmStar.SetActive(false);
        }
    }

    /// <summary>
    /// Menu path: Setup has already consumed targets[0], so play can start at once.
    /// </summary>
    public void PlayGame()
    {
        pregamePopup.SetActive(true);
        menuUI.SetActive(false);
        readyToPlay = true;
        


        Android_method("hideBanner");    
    }

    public void UpgradeFarm()
    {
        // The cost is read again after Upgrade, so the label shows the next tier's price.
        // RefreshUpgradeButton runs even when the player can't afford it, to keep the pulse and
        // interactable state in sync.
        if (FarmController.instance.GetUpgradeCost() <= numStars)
        {
            
            numStars -= FarmController.instance.GetUpgradeCost();
            PlayerPrefs.SetInt("stars", numStars);

            FarmController.instance.Upgrade();
            upgradeButtonText.text = FarmController.instance.GetUpgradeCost().ToString();
            starText.text = numStars.ToString();
        }

        RefreshUpgradeButton();
    }

    /// <summary>
    /// Spawns numBalls animals 5 units behind the first target, 0.5 apart, and tweens them over 2 s
    /// into a queue spaced by animalGap. Example: animal 2 starts at target − 6 and ends at target
    /// − 0.8. Shooting unlocks after the same 2 s.
    /// </summary>
    void Setup() {
        for (int i = 0; i < numBalls; i++)
        {
            GameObject b;

            if (ABTestManager.TestingAnimalUnlocks)
            {
                List<AnimalUnlockManager.Unlockable> unlocks = AnimalUnlockManager.instance.GetUnlockedUnlockables();
                List<GameObject> unlockedModels = AnimalUnlockManager.instance.GetUnlockedAnimalModels();

                // One random index is used in both lists, so the unlockables and models lists must
                // line up entry for entry.
                int rand = Random.Range(0, unlockedModels.Count);

                unlockables.Add(unlocks[rand]);

                b = Instantiate(unlockedModels[rand], 
                    new Vector3(0, 0.055f, targets[0] - 0.5f * i - 5), Quaternion.identity);
            }
            else
            {
                b = Instantiate(ballModels[Random.Range(0, ballModels.Count)], 
                    new Vector3(0, 0.055f, targets[0] - 0.5f * i - 5), Quaternion.identity);
            }

            

            // b is declared inside the loop, so each completion callback sets Idle on its own
            // animal.
            b.transform.DOMoveZ(targets[0] - animalGap * i, 2f).OnComplete(() => {
                b.GetComponent<Animator>().SetTrigger("Idle");
            });
            
            balls.Add(b);
            AnimateRun(b);
            
        }
        canShoot = false;
        Invoke("CanShootTrue", 2f);
        cam.position = new Vector3(cameraOffset.x, cameraOffset.y, targets[0] - cameraOffset.z);
        camOffset = cameraOffset.z;
        // A farm start leaves the first target in place for GoToStart to consume after its pan.
        if (!startAtFarm)
        {
            lastTargetZ = targets[0];
            targets.RemoveAt(0);
        }
        if (ABTestManager.TestingStages)
        {
            // Adds up to 30 decorative animals, one for each animal rescued in earlier stages of
            // this level.
            AddAnimalsToFarm(Mathf.Min(30, numAnimalsInFarm));
        }

    }

    /// <summary>
    /// Called once per animal that gets across. The counter goes up even after game over, and
    /// Success_video restores animals from that index onward. Each animal scores levelNumber
    /// points.
    /// </summary>
    public void ReportScore()
    {
        numBallsAcross++;
        if (isGameOver)
        {
            return;
        }

        score += levelNumber;
        InitText("+" + levelNumber.ToString(), -125);
        if (SettingsController.hapticEnabled)
		{
			iOSHapticFeedback.Instance.Trigger(iOSHapticFeedback.iOSFeedbackType.ImpactLight);
		}
        if (hasSounds && SettingsController.soundOn)
        {
            // Pitch rises 0.03 per animal in the row, e.g. the 10th gives 1.05, and reaches its
            // 1.55 cap from the 27th.
            scoreSound.pitch = 0.75f + Mathf.Min(0.8f, numBallsAcross * 0.03f);
            scoreSound.Play();
        }

    }

    /// <summary>
    /// Inserting at 0 moves every existing animal up one index.
    /// </summary>
    public void AddBall(GameObject b)
    {
        balls.Insert(0, b);
    }

    /// <summary>
    /// The star flies from (0, −200) to (90, −40) over 0.75 s, fades out during its last 0.25 s,
    /// and is destroyed on arrival.
    /// </summary>
    void InitStarPopup()
    {
        GameObject t = Instantiate(starPopupPrefab);
        t.transform.SetParent(canvas, false);
        t.transform.localScale = Vector3.one;
        RectTransform rt = t.GetComponent<RectTransform>();
        rt.anchoredPosition = new Vector2(0, -200);
        DOTween.To(() => rt.anchoredPosition, x => rt.anchoredPosition = x, new Vector2(90, -40) , .75f)
        .OnComplete(() => {Destroy(t); });
        t.GetComponent<CanvasGroup>().DOFade(0, 0.25f).SetDelay(0.5f);
    }

    /// <summary>
    /// The text rises 50 units over 1 s, fades to clear from 0.7 s, and is destroyed when the rise
    /// ends.
    /// </summary>
    void InitText(string s, float startY)
    {
        GameObject t = Instantiate(textPopupPrefab);
        t.transform.SetParent(canvas, false);
        t.transform.localScale = Vector3.one;
        RectTransform rt = t.GetComponent<RectTransform>();
        Text text = t.GetComponent<Text>();
        rt.anchoredPosition = new Vector2(0, startY);
        DOTween.To(() => rt.anchoredPosition, x => rt.anchoredPosition = x, new Vector2(0, startY + 50) , 1f)
        .OnComplete(() => {Destroy(t); });
        text.DOColor(Color.clear, 0.3f).SetDelay(0.7f);

        t.GetComponent<Text>().text = s;
    }

    /// <summary>
    /// Places static decoration under lastSeg, which must be assigned before Start runs Setup. Each
    /// animal lands between 8.5 and 5 units before the segment in Z and within ±2 in X, faces
    /// backward, and has its Ball script, collider and rigidbody removed so it takes no part in
    /// play.
    /// </summary>
    void AddAnimalsToFarm(int n)
    {
        for (int i = 0; i < n; i++)
        {
            GameObject ball = Instantiate(ballModels[Random.Range(0, ballModels.Count)]);
            Vector3 pos = new Vector3(0, 0, lastSeg.position.z - 8.5f) + Vector3.forward * 3.5f * Random.value + Vector3.right * Random.Range(-2f, 2f);
            ball.transform.position = pos;
            ball.transform.eulerAngles = new Vector3(0,180,0);

            ball.transform.parent = lastSeg;
            ball.GetComponent<Ball>().enabled = false;
            ball.GetComponent<Collider>().enabled = false;
            Destroy(ball.GetComponent<Rigidbody>());
            
        }
    }

    public Transform lastSeg;

    /// <summary>
    /// The guard makes repeated calls harmless. Score and stage count are copied into the snapshot
    /// fields and then zeroed, so Retry starts fresh while Success_video can still restore them.
    /// reviveTimer is reset to 5 for the countdown in Update.
    /// </summary>
    public void MakeGameOver() {
        if (isGameOver)
        {
            return;
        }
        
		print("make game over");

        isGameOver = true;
        cam.transform.DOKill();

        // In stage mode the stage bar stays visible and only the score text is hidden.
        if (!ABTestManager.TestingStages)
        {
            gameUI.SetActive(false);
        }
        else
        {
            scoreText.gameObject.SetActive(false);
        }
        
        gameOverScore.text = score.ToString("n0");
        
        int best = PlayerPrefs.GetInt("best", 0);
        if (score > best)
        {   
            best = score;
            PlayerPrefs.SetInt("best", best);
        }

        gameOverBest.text = LocalizationManager.instance.GetLocalizedValueReplace("best", "#", best.ToString("n0")); 
        
        Invoke("ShowGameOverPopup", 0.5f);
        bestText.gameObject.SetActive(false);

        scoreBeforeGameOver = score;
        stagesCompleteBeforeGameOver = stagesCompleted;
        score = 0;
        stagesCompleted = 0;
        if (SettingsController.hapticEnabled)
		{
			iOSHapticFeedback.Instance.Trigger(iOSHapticFeedback.iOSFeedbackType.Failure);
		}

        startAtFarm = false;

        // Revive is offered at most once per scene (hasRevived) and only when the activity reports
        // a video ad.
        if (IsRewardAd() && !hasRevived)
        {
            reviveButton.SetActive(true);
        }
        else
        {
            reviveButton.SetActive(false);
        }

        reviveTimer = 5;
        numAnimalsInFarm = 0;

        // Reports the snapshot, because score has already been zeroed above.
        Social.ReportScore(scoreBeforeGameOver, 
						"animalrescue.bestscore", ReportScoreCallback);

        if (hasSounds && SettingsController.soundOn)
        {
            gameOverSound.Play();
        }

        if (LocalizationManager.instance.GetCurrentLanguage() == "en" && ABTestManager.TestingTryAgainButton)
        {
            retryButtonText.GetComponent<LocalizedText>().enabled = false;
            retryButtonText.text = "Try again";
        }
    }

    void ReportScoreCallback(bool success)
	{
		if (success)
		{
			print("score submission sucessfull");
		}
		else
		{
			print("score submission failed");
		}
	}

    void ShowGameOverPopup()
    {
        gameOverPopup.SetActive(true);
    }

    /// <summary>
    /// Example: level 3 awards +30 and shows the popup at −200, below the per-animal popups at
    /// −125.
    /// </summary>
    public void NearMiss()
    {
        string text = LocalizationManager.instance.GetLocalizedValue("near_miss"); 
        InitText(text + "\n+" + (10 * levelNumber).ToString(), -200);
        
        score += 10 * levelNumber;
        if (SettingsController.hapticEnabled)
		{
			iOSHapticFeedback.Instance.Trigger(iOSHapticFeedback.iOSFeedbackType.ImpactMedium);
		}
    }

    /// <summary>
    /// Also sets isGameOver, which stops Update firing. Outside stage mode every completion raises
    /// the level; in stage mode the level rises only after stagesPerLevel stages. Both paths then
    /// open the farm view for the next round.
    /// </summary>
    public void Complete() {

        if (isGameOver)
        {
            return;
        }
        
        isGameOver = true;
        completedPopup.SetActive(true);
        Android_method("showInters");

        

        if (!ABTestManager.TestingStages)
        {
            if (ABTestManager.TestingAnimalUnlocks)
            {
                AnimalUnlockManager.instance.ReportNewLevel(levelNumber + 1);
            }

            if (levelNumber == 1 && !ABTestManager.TestingNoFarmNaming)
            {
                farmTutPopup.SetActive(true);
                farmTutPopup.transform.GetChild(5).GetComponent<Text>().text = "玩家农场";
            }
            else if (ABTestManager.TestingAnimalUnlocks)
            {
                bool newAnimalPopup = AnimalMenu.instance.ConditionalShowNewAnimalPopup();
                if (newAnimalPopup)
                {
                    AnimalMenu.instance.Refresh();
                }
            }

            levelNumber++;
            PlayerPrefs.SetInt("levelNumber", levelNumber);

            stageParentComplete.SetActive(false);
            farmNameParent.SetActive(true);
            
            

            if (LocalizationManager.instance.GetCurrentLanguage() == "en")
            {
                completedText.text = "You rescued " + balls.Count + " animals!";
            }
            else
            {
                completedText.text = string.Empty;
            }
        }
        else
        {
            
            farmNameParent.SetActive(false);
            stageParentComplete.SetActive(false);

            // The tween end is computed before stagesCompleted is incremented, so the fill grows
            // by one 122 step, e.g. from 0 to 122 over 1.5 s after the first stage.
            int xSize = 122 * stagesCompleted;
            

            DOTween.To(() => xSize, x => xSize = x, 122 * (1 + stagesCompleted), 1.5f)
            .OnUpdate(()=>
            {
                stageFill.sizeDelta = new Vector2(xSize, stageFill.sizeDelta.y);
            });

            // The static count carries this stage's survivors into the next scene, where Setup
            // decorates the farm with them.
            numAnimalsInFarm += balls.Count;

            stagesCompleted++;
            progressFill.fillAmount = 1f * stagesCompleted / stagesPerLevel;
            

            if (LocalizationManager.instance.GetCurrentLanguage() == "en")
            {
                completedText.text = "Stage " + stagesCompleted + "/" + stagesPerLevel + " Completed";
            }
            else
            {
                completedText.text = stagesCompleted + "/" + stagesPerLevel;
            }

            // On the final stage the counters reset and a new stage count is drawn; on level 1 the
            // naming popup appears only at this point.
            if (stagesCompleted >= stagesPerLevel)
            {
                if (levelNumber == 1)
                {
                    farmTutPopup.SetActive(true);
                    farmTutPopup.transform.GetChild(5).GetComponent<Text>().text = "玩家农场";
                }

                // reset stages and next level
                stagesCompleted = 0;
                levelNumber++;
                PlayerPrefs.SetInt("levelNumber", levelNumber);
                stagesPerLevel = GetStagesPerLevel();

                numAnimalsInFarm = 0;
            }
        }

        CameraPan.instance.EnablePan();
        farmPregameUI.SetActive(true);
        farmPregameUI.transform.GetChild(3).gameObject.SetActive(false);
        farmPregameUI.transform.GetChild(4).gameObject.SetActive(false);
        startAtFarm = false;
        RefreshUpgradeButton();

        // Includes animals freed from cages, so a TinyLoops round can start larger than the
        // previous one.
        lastNumBalls = balls.Count;
        if (ABTestManager.TestingAnimalUnlocks)
        {
            foreach (AnimalUnlockManager.Unlockable unlockable in unlockables)
            {
                unlockable.AddNumSaved(1);
            }
        }

    }

    DG.Tweening.Sequence upgradeButtonSeq;

    /// <summary>
    /// Kills any previous pulse first so the loops don't stack. The button is hidden at the maximum
    /// upgrade; when affordable it pulses 1 → 1.15 → 1 once per second with no end.
    /// </summary>
    void RefreshUpgradeButton()
    {
        if (upgradeButtonSeq != null)
        {
            upgradeButtonSeq.Kill();
        }

        if (FarmController.instance.upgradeNumber >= FarmController.instance.GetMaxUpgradeNumber())
        {
            upgradeButton.gameObject.SetActive(false);
            return;
        }

        if (numStars >= FarmController.instance.GetUpgradeCost())
        {
            upgradeButton.interactable = true;

            upgradeButtonSeq = DOTween.Sequence();
            upgradeButton.transform.localScale = Vector3.one;
            upgradeButtonSeq.Append(upgradeButton.transform.DOScale(Vector3.one * 1.15f, 0.5f));
            upgradeButtonSeq.Append(upgradeButton.transform.DOScale(Vector3.one, 0.5f));
            upgradeButtonSeq.SetLoops(-1);
        }
        else
        {
            upgradeButton.interactable = false;
        }
        
        

    }

    

    /// <summary>
    /// Counts down in Update; a shot is allowed only at 0 or below.
    /// </summary>
    float shootTimer = 0f;
    /// <summary>
    /// Sends balls[ballIdx] toward the current target and moves the rest of the queue forward.
    /// </summary>
    public void Shoot() {
        GameObject ball = balls[ballIdx];
        int bIdx = ballIdx;
        this.lastRoad = roads[0];

        // Each animal stops one gap further back than the previous one, e.g. target 20, gap 0.4,
        // index 2 gives 19.2. On the final target, all of them stop at the back of the group plus
        // 0.5: with 5 animals, 20 − 1.6 + 0.5 = 18.9.
        float z = targets[0] - ballIdx * animalGap;
        if (targets.Count==1)
        {
            z = targets[0] - (balls.Count-1) * animalGap + 0.5f;
        }
        // Duration is distance over speed, and with the linear ease every animal runs at
        // shootSpeed units per second.
        float time = (z - balls[ballIdx].transform.position.z) / shootSpeed;
        // Captured now, because the camera tween may shrink targets before this run finishes.
        bool isFinalRoad = targets.Count==1;

        balls[ballIdx].transform.DOMoveZ(z, time).SetEase(Ease.Linear).OnComplete(()=>
        {
            ball.GetComponent<Animator>().SetTrigger("Idle");

            // On the final target the animal wanders to a random point up to 3.5 ahead and ±2
            // sideways; the duration is half the distance, so it moves at 2 units per second, then
            // turns around and jumps.
            if (isFinalRoad)
            {
                Vector3 v = balls[bIdx].transform.position + Vector3.forward * 3.5f * Random.value + Vector3.right * Random.Range(-2f, 2f);
                float d = (v - balls[bIdx].transform.position).magnitude / 2f;

                this.balls[bIdx].transform.DOLookAt(v, 0.1f);
                this.balls[bIdx].transform.DOMove(v, d).OnComplete(() =>
                {
                    ball.transform.DORotate(new Vector3(0, 180, 0), 0.5f);
                    ball.GetComponent<Animator>().SetTrigger("Jump");
                    
                });
            }
            else if (bIdx != (this.balls.Count - 1))
            {
                ball.transform.DORotate(new Vector3(0, 180, 0), .5f);
            }
            else if (targets.Count > 0)
            {
                for (int i = balls.Count-2; i >= 0; i--)
                {
                    this.balls[i].transform.DOKill();
                    
                    this.balls[i].transform.DORotate(new Vector3(0, 0, 0), .35f).SetDelay((balls.Count-i-2) * 0.12f);
                }
            }
            else if (targets.Count == 0)
            {   
                // all animals jump
                StartCoroutine(AllAnimalsJump());
            }

            
            scoreText.text = score.ToString("n0");
            
        });
        AnimateRun(balls[ballIdx]);

        // Every animal still waiting steps forward one gap within shotDelay to fill the space.
        for (int i = ballIdx + 1; i < balls.Count; i++) {
            this.balls[i].transform.DOMoveZ(this.balls[i].transform.position.z + animalGap, shotDelay).SetEase(Ease.Linear);
        }

        ballIdx++;

        // last ball shot, wait for all of them, then go to next target
        if (ballIdx >= this.balls.Count) {

            ballIdx = 0;
            canShoot = false;

            if (targets.Count == 1)
            {
                // The final target pulls the camera back far enough to frame the whole group.
                camOffset = balls.Count * animalGap + 4.75f;
            }
            else
            {
                camOffset = this.cameraOffset.z;
            }

            // 0.12 s per animal with a 1 s minimum, e.g. 10 animals give 1.2 s; the final target
            // uses the 1 s minimum.
            float camMoveTime = balls.Count * 0.12f;
            if (targets.Count == 1)
            {
                camMoveTime = 0.5f;
            }
            this.cam.DOMoveZ(this.targets[0] - camOffset, Mathf.Max(1f, camMoveTime))
            .SetDelay(0.5f)
            .OnComplete(()=> {
                // Pops the target and its road together so roads[0] keeps matching targets[0].
                lastTargetZ = targets[0];
                targets.RemoveAt(0);
                roads.RemoveAt(0);
                lastWasCage = false;

                if (targets.Count == 0)
                {
                    Complete();
                }
                else if (roads[0].cage != null)
                {
                    // save animal
                    roads[0].cage.transform.DOMoveY(15, 3f);
                    this.roads[0].savedAnimal.transform.DORotate(new Vector3(0,0,0), 0.5f).SetDelay(0.1f);
                    balls.Insert(0, this.roads[0].savedAnimal);

                    Invoke("CanShootTrue", 0.6f);
                    lastWasCage = true;

                    
                }
                else
                {   
                    canShoot = true;
                }

                numCompleted++;

                if (!ABTestManager.TestingStages)
                {
                    // Outside stage mode, progress is rows done out of Spawner.targetNumSegs.
                    progressFill.fillAmount = 1f * numCompleted / Spawner.targetNumSegs;
                }

                // Reset per row so a revive restores animals counted from the start of the current
                // row.
                numBallsAcross = 0;

            });
        }

    }

    

    /// <summary>
    /// After 0.25 s, each animal jumps in turn, 0.15 s apart.
    /// </summary>
    IEnumerator AllAnimalsJump()
    {
        yield return new WaitForSeconds(0.25f);
        for (int i = 0; i < balls.Count; i++)
        {
            balls[i].GetComponent<Animator>().SetTrigger("Jump");
            yield return new WaitForSeconds(0.15f);
        }
    }

    /// <summary>
    /// Sets whichever of the Run, Fly or Walk triggers the animator declares; an animator with
    /// several of them gets each one set.
    /// </summary>
    void AnimateRun(GameObject animal)
    {
        Animator animator = animal.GetComponent<Animator>();

        for (int i = 0; i < animator.parameters.Length; i++)
        {
            if (animator.parameters[i].name == "Run")
            {
                animator.SetTrigger("Run");
            }
            else if (animator.parameters[i].name == "Fly")
            {
                animator.SetTrigger("Fly");
            }
            else if (animator.parameters[i].name == "Walk")
            {
                animator.SetTrigger("Walk");
            }
        }
    }

    

    /// <summary>
    /// A finished video runs the revive; anything else just removes the revive button.
    /// </summary>
    public void ReviveRVCallback(bool completedRV)
    {
        if (completedRV)
        {
            Success_video();
            return;
        }
        reviveButton.SetActive(false);
    }

    
    /// <summary>
    /// Asks the activity to play a video; Success_video runs later from ReviveRVCallback or
    /// Android_video.
    /// </summary>
    public void Revive()
    {   
        Android_method("showVideo");
        
    }

     

    /// <summary>
    /// A full scene reload. Static progress remains, and MakeGameOver has already zeroed score and
    /// stages.
    /// </summary>
    public void Retry()
    {   
        SceneManager.LoadScene("PlayScene");
    }

    void MyInterstitialCompleteCallback()
    {
        
    }

    /// <summary>
    /// Called by name through Invoke, so renaming it breaks Setup and the cage rescue in Shoot.
    /// </summary>
    void CanShootTrue()
    {
        canShoot = true;
    }

    /// <summary>
    /// Holding the button fires repeatedly, once every shotDelay, e.g. 0.15 s allows about 6.7
    /// shots per second.
    /// </summary>
    void Update() {
        if (Input.GetMouseButton(0) && canShoot && !isGameOver && shootTimer <= 0 && readyToPlay)
        {
            if (!hasStarted)
            {
                StartGame();
            }
            Shoot();
            shootTimer = shotDelay;
        }

        shootTimer -= Time.deltaTime;

        if (isGameOver)
        {
            reviveTimer -= Time.deltaTime;
            // The display rounds up, e.g. 4.3 seconds left shows 5; the button hides once the
            // timer drops below 0.
            reviveTimerText.text = Mathf.CeilToInt(reviveTimer).ToString();
            if (reviveTimer < 0)
            {
                reviveButton.SetActive(false);
            }
        }

        
    }


    // ANDROID FUNCTIONS

     AndroidJavaClass jc ;
     AndroidJavaObject jo;
    
    private void Query(GameObject obj)
    {
        for(int i = 0; i < obj.transform.childCount; i++)
        {
            Debug.LogError(obj.transform.GetChild(i).name);
        }
    }

    /// <summary>
    /// Calls a no-argument Java method with this name on the current activity.
    /// </summary>
    public void Android_method(string name)
    {
        jo.Call (name);
    }

    /// <summary>
    /// Asks the activity whether a rewarded video is available; MakeGameOver uses the answer to
    /// decide whether to show revive.
    /// </summary>
    private bool IsRewardAd()
    {
        return jo.Call<bool>("hasVideoAds");
    }
    
    /// <summary>
    /// "1" revives, "0" reloads the scene, and any other code is ignored.
    /// </summary>
    private void Android_video(string code)
    {
        if (code == "1")
            Success_video();
        if (code == "0") // fail
            SceneManager.LoadScene("PlayScene");
        
        
    }
    /// <summary>
    /// Puts every animal that had not yet crossed back in line behind lastTargetZ, while those
    /// already across stay where they are. Example: numBallsAcross 2 and lastTargetZ 20 put ball 2
    /// at 20 and ball 3 at 19.6. After a cage row everything shifts forward one gap. Shooting
    /// resumes from the first restored animal, with the snapshot score and stage count.
    /// </summary>
    private void Success_video()
    {
        float cageOffset = 0;

        if (lastWasCage)
        {
            cageOffset = animalGap;
        }
        for (int i = numBallsAcross; i < balls.Count; i++)
        {
            balls[i].transform.DOKill();
            balls[i].transform.position = new Vector3(0, balls[i].transform.position.y, 
                lastTargetZ - (i - numBallsAcross) * animalGap + cageOffset);
            balls[i].GetComponent<Animator>().SetTrigger("Idle");
            balls[i].transform.eulerAngles = Vector3.zero;
            balls[i].GetComponent<Ball>().Revive();
        }

        // roads[0] is still the road of the row being played, because Shoot removes it only after
        // a row is finished.
        roads[0].ClearSpawned();

        Vector3 cameraTarget = new Vector3(this.cam.position.x, this.cam.position.y, lastTargetZ - camOffset);

        // The camera snaps back to its offset behind the restored row, with no tween.
        cam.position = cameraTarget;
            
        this.ballIdx = numBallsAcross;

        isGameOver = false;
        gameUI.SetActive(true);
        gameOverPopup.SetActive(false);
        canShoot = true;
        hasRevived = true;

        score = scoreBeforeGameOver;
        stagesCompleted = stagesCompleteBeforeGameOver;

        scoreText.gameObject.SetActive(true);
        scoreText.text = score.ToString("n0");
        stageFill.sizeDelta = new Vector2(122 * stagesCompleted, stageFill.sizeDelta.y);
    }


    public static bool hasSounds;
    bool hasStarted = false;
    int numBallsInRow = 0;
    /// <summary>
    /// Animals that finished the current row; ReportScore counts up and Shoot resets it per row.
    /// </summary>
    int numBallsAcross;

    Road lastRoad;
    /// <summary>
    /// True when the current row began with a freed cage animal inserted at index 0, which moves
    /// revive positions forward one gap.
    /// </summary>
    bool lastWasCage = false;

    /// <summary>
    /// Values kept by MakeGameOver so a revive can put back the score and stage progress it zeroed.
    /// </summary>
    int scoreBeforeGameOver;
    int stagesCompleteBeforeGameOver;
    
}
