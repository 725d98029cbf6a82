/*
 * Scenario tests that drive the whole game through the host Engine, frame by frame. Start wipes
 * PlayerPrefs, seeds Random, pins every A/B group and the level, then Restart resets the game's
 * statics and loads the Setup scene. Play also stops all traffic and walks to the start line,
 * HoldUntil keeps the pointer pressed until a condition holds, and GameOver sends the front animal
 * into a placed car. The tests then check UI texts, saved prefs and statics, so each one begins
 * from Start or Restart.
 */
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// The game keeps static state, so its tests run one after another in this one class.
public class GameTests
{
    // A new player at the given level, in the given A/B groups only, with a seeded Random.
    static GameController Start(int level = 1, params string[] groups)
    {
        // Clearing comes first: otherwise the previous test's best score, stars, farm name and
        // settings would stay beside the keys written below.
        PlayerPrefs.DeleteAll();
        // A fixed seed makes the level layout and any random draws repeat from run to run.
        Random.InitState(7);
        foreach (PropertyInfo test in typeof(ABTestManager).GetProperties())
        {
            // Every public property of ABTestManager gets a saved value under its own name (1
            // inside the listed groups, 0 outside), so no group is left to a random draw.
            PlayerPrefs.SetInt(test.Name, groups.Contains(test.Name) ? 1 : 0);
        }
        PlayerPrefs.SetInt("levelNumber", level);
        return Restart();
    }

    // As a new run of the program: the game's statics as they start, then the Setup scene.
    static GameController Restart()
    {
        GameController.startAtFarm = true;
        // Five matches the five animals that StartLaysOutTheLevelAndLinesUpTheAnimalsAtTheMenu
        // finds waiting at the start line.
        GameController.lastNumBalls = 5;
        foreach (string field in new[] { "score", "stagesCompleted", "stagesPerLevel", "numAnimalsInFarm" })
        {
            // These counters are private statics that outlive a scene load, so they are zeroed by
            // reflection to look like a fresh program start.
            typeof(GameController).GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, 0);
        }
        Scenes.Register();
        SceneManager.LoadScene("Setup");
        // LoadScene only records the name and the scene changes once frames run, so the instance
        // is read only after 2.1 s of play.
        Engine.Run(2.1f);
        return GameController.instance;
    }

    // To the start line, from the menu or the farm, with the traffic stopped so that every crossing is safe.
    static GameController Play(int level = 1, params string[] groups)
    {
        GameController gc = Start(level, groups);
        foreach (Road road in Object.FindObjectsOfType<Road>())
        {
            road.enabled = false;
            // Disabling each road stops new traffic, and ClearSpawned removes what is already on
            // it, so the only obstacles left are the ones a test places.
            road.ClearSpawned();
        }
        // After Start the flag tells which screen is up: GoToStart leaves the farm shown from
        // level 2 on, and PlayGame leaves the menu shown at level 1.
        if (GameController.startAtFarm)
        {
            gc.GoToStart();
        }
        else
        {
            gc.PlayGame();
        }
        // 1.1 s covers the walk to the start line; TheFarmPans… waits the same time before
        // checking the pregame popup and camera.
        Engine.Run(1.1f);
        return gc;
    }

    static void HoldUntil(System.Func<bool> done)
    {
        Input.held = true;
        // The cap of 3600 frames is one simulated minute at the stub's 1/60 s deltaTime, so a
        // condition that never comes true ends the loop and the caller's assertions fail instead
        // of hanging.
        for (int i = 0; i < 3600 && !done(); i++)
        {
            Engine.Frame();
        }
        Input.held = false;
        // One more frame lets the game see the release before the test goes on.
        Engine.Frame();
    }

    /// <summary>
    /// Parsed with thousands separators under the invariant culture, so a display of "1,234" reads
    /// as 1234.
    /// </summary>
    static int Score => int.Parse(GameController.instance.scoreText.text, NumberStyles.AllowThousands, CultureInfo.InvariantCulture);

    /// <summary>
    /// Reads the private static field directly, without going through scoreText.
    /// </summary>
    static int HiddenScore => (int)typeof(GameController).GetField("score", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

    // The animals waiting at the start line, front first.
    static Ball[] Line(GameController gc)
    {
        // An animal still counts as waiting while its z is below the first target's; sorting by z
        // descending puts the one nearest the road at index 0.
        return Object.FindObjectsOfType<Ball>().Where(b => b.transform.position.z < gc.targets[0]).OrderByDescending(b => b.transform.position.z).ToArray();
    }

    static GameObject Car(GameController gc, Vector3 position)
    {
        // Road 0's first obstacle prefab serves as a car that tests can put anywhere.
        return Object.Instantiate(gc.roads[0].obstacles[0], position, Quaternion.identity);
    }

    // Crosses the first road, then the front animal runs into a car in the second.
    static GameController GameOver(out Ball hit, params string[] groups)
    {
        GameController gc = Play(2, groups);
        // Waiting for one target fewer than the spawner's count lets the line cross the first road
        // before the car is placed.
        HoldUntil(() => gc.targets.Count == Spawner.targetNumSegs - 1);
        hit = Line(gc)[0];
        // The car sits 0.7 ahead of the front animal in z, on the road it goes to next, so holding
        // on runs it in.
        GameObject car = Car(gc, new Vector3(0, 0.05f, hit.transform.position.z + 0.7f));
        HoldUntil(() => gc.isGameOver);
        // The car is removed so that it is not still in the way after a revive, and the 0.6 s lets
        // the game-over screen come up.
        Object.Destroy(car);
        Engine.Run(0.6f);
        return gc;
    }

    [Fact]
    public void StartLaysOutTheLevelAndLinesUpTheAnimalsAtTheMenu()
    {
        GameController gc = Start();

        Assert.Equal(4, gc.roads.Count);
        Assert.All(gc.roads, road => Assert.Equal(1, road.numLanes));
        Assert.Equal(gc.roads.Count, gc.targets.Count);
        Assert.True(gc.lastSeg.position.z > gc.targets.Last());
        // Five animals stand 0.4 apart in z behind the front one; rounding to 2 places absorbs
        // float error in the offsets.
        Assert.Equal(new[] { 0f, 0.4f, 0.8f, 1.2f, 1.6f }, Line(gc).Select(b => (float)System.Math.Round(Line(gc)[0].transform.position.z - b.transform.position.z, 2)));
        Assert.True(gc.menuUI.activeSelf);
        Assert.Equal("Level 1", gc.currLvlText.text);
        Assert.Equal("Best: 0", gc.bestText.text);
        // A new player starts with 10 stars; TheFarmPans… spends them from this count.
        Assert.Equal("10", gc.starText.text);
        Assert.Equal("玩家's Farm", gc.farmNameText.text);
    }

    [Fact]
    public void CrossingARoadScoresTheLevelForEachAnimalAndACagedAnimalJoins()
    {
        GameController gc = Play(3);

        HoldUntil(() => gc.targets.Count == 3);
        // Each animal that crosses adds the level number: 6 × 3 = 18 on the first road, and with
        // the caged animal added, 7 × 3 = 21 more on the next.
        Assert.Equal(6 * 3, Score);
        // One road crossed out of four fills a quarter of the bar.
        Assert.Equal(0.25f, gc.progressFill.fillAmount);

        Assert.NotNull(gc.roads[0].cage);
        HoldUntil(() => gc.targets.Count == 2);
        Assert.Equal(6 * 3 + 7 * 3, Score);
    }

    [Fact]
    public void TrafficRunsEachLaneOneWayAndIsClearedAway()
    {
        GameController gc = Start(9);
        // Eight seconds fill the lanes with traffic; the x positions are taken before one more
        // frame so that each obstacle's direction can be read from its sign.
        Engine.Run(8);
        BoxCollider[] obstacles = Object.FindObjectsOfType<BoxCollider>().Where(c => c.gameObject.tag == "Obstacle").ToArray();
        float[] x = obstacles.Select(o => o.transform.position.x).ToArray();
        Engine.Frame();

        Assert.Equal(new[] { "Bus", "Car", "Log", "Train" }, obstacles.Select(o => o.name).Distinct().OrderBy(n => n));
        // Obstacles grouped by z share a lane, and in every lane all of them move the same way.
        Assert.All(obstacles.Select((o, i) => (o, i)).GroupBy(p => p.o.transform.position.z),
            lane => Assert.Single(lane.Select(p => System.Math.Sign(p.o.transform.position.x - x[p.i])).Distinct()));
        Engine.Run(12);
        // After 12 more seconds, none of the obstacles seen earlier still exists.
        Assert.Empty(Object.FindObjectsOfType<BoxCollider>().Intersect(obstacles));

        gc.roads.ForEach(road => road.ClearSpawned());
        Engine.Frame();
        Assert.DoesNotContain(Object.FindObjectsOfType<BoxCollider>(), c => c.gameObject.tag == "Obstacle");
    }

    [Fact]
    public void NearMissPaysTenTimesTheLevel()
    {
        GameController gc = Play(2);
        Ball front = Line(gc)[0];
        // The car starts 0.7 to the side of the front animal and 0.3 ahead without touching it,
        // then is moved 3 away in x; the pass pays 10 × level 2 = 20.
        GameObject car = Car(gc, front.transform.position + new Vector3(0.7f, 0, 0.3f));
        Engine.Frame();
        car.transform.position += new Vector3(3, 0, 0);
        Engine.Frame();

        Assert.Equal(20, HiddenScore);
        Assert.False(gc.isGameOver);
    }

    [Fact]
    public void NoNearMissForAHitAnimalNorAfterTheRunEnds()
    {
        GameController gc = Play(2);
        Ball[] line = Line(gc);
        GameObject car = Car(gc, line[0].transform.position);
        Engine.Frame();
        // The first car sits on the front animal and ends the run; the second passes beside
        // line[3] only afterwards, and the first car also passes the animal it hit, so neither
        // scores.
        Car(gc, line[3].transform.position + new Vector3(0.7f, 0, 0)).transform.position += new Vector3(3, 0, 0);
        car.transform.position += new Vector3(3, 0, 0);
        Engine.Run(0.1f);

        Assert.True(gc.isGameOver);
        Assert.Equal(0, HiddenScore);
    }

    [Fact]
    public void CompletingALevelSavesTheNextAndAsksForTheFarmName()
    {
        GameController gc = Play();
        HoldUntil(() => gc.completedPopup.activeSelf);

        Assert.Equal(2, PlayerPrefs.GetInt("levelNumber"));
        // The count includes every Ball object in the scene, not only those in the line.
        Assert.Equal("You rescued " + Object.FindObjectsOfType<Ball>().Length + " animals!", gc.completedText.text);
        Assert.True(gc.farmTutPopup.activeSelf);
    }

    [Fact]
    public void CompletingAStageCountsTowardsTheLevelInTheStagesGroup()
    {
        GameController gc = Play(1, "TestingStages");
        HoldUntil(() => gc.completedPopup.activeSelf);

        // In the stages group a level has 2 or 3 stages, and finishing one keeps levelNumber at 1
        // and shows no farm tutorial.
        Assert.Matches("^Stage 1/[23] Completed$", gc.completedText.text);
        Assert.Equal(1, PlayerPrefs.GetInt("levelNumber"));
        Assert.False(gc.farmTutPopup.activeSelf);
    }

    [Fact]
    public void GameOverShowsTheScoreTheBestAndTheReviveCountdown()
    {
        GameController gc = GameOver(out _, "TestingTryAgainButton");

        Assert.True(gc.gameOverPopup.activeSelf);
        // Five animals crossing the first road at level 2 give 5 × 2 = 10, which also becomes the
        // saved best.
        Assert.Equal("10", gc.gameOverScore.text);
        Assert.Equal("Best: 10", gc.gameOverBest.text);
        Assert.Equal(10, PlayerPrefs.GetInt("best"));
        Assert.Equal("Try again", gc.retryButtonText.text);
        Assert.True(gc.reviveButton.activeSelf);
        Assert.Equal("5", gc.reviveTimerText.text);
        // The revive countdown starts at 5 and the button is hidden once 5 seconds have passed.
        Engine.Run(5);
        Assert.False(gc.reviveButton.activeSelf);
    }

    [Fact]
    public void ReviveResumesTheRunWithTheScore()
    {
        GameController gc = GameOver(out Ball hit);
        gc.Revive();

        Assert.False(gc.isGameOver);
        Assert.False(gc.gameOverPopup.activeSelf);
        Assert.Equal("10", gc.scoreText.text);
        // The animal that was hit is back at the front of the line.
        Assert.Same(hit, Line(gc)[0]);
        HoldUntil(() => gc.targets.Count == Spawner.targetNumSegs - 2);
        Assert.True(Score > 10);
        Car(gc, hit.transform.position);
        Engine.Frame();
        Assert.True(gc.isGameOver);

        gc = GameOver(out _);
        // Sending "0" instead of the "1" sent when a video finishes gives no revive; a new
        // controller instance takes over.
        GameObject.Find("GameController").SendMessage("Android_video", "0");
        Engine.Frame();
        Assert.NotSame(gc, GameController.instance);
    }

    [Fact]
    public void RetryStartsAgainWithTheScoreReset()
    {
        GameController gc = GameOver(out _);
        gc.Retry();
        Engine.Run(0.1f);

        Assert.NotSame(gc, GameController.instance);
        // Retry creates a new controller, with the score back to 0 and the menu showing.
        Assert.Equal("0", GameController.instance.scoreText.text);
        Assert.True(GameController.instance.menuUI.activeSelf);
    }

    [Fact]
    public void TheFarmPansUpgradesWithEnoughStarsAndGoesToTheStart()
    {
        GameController gc = Start(2);
        Assert.True(gc.farmPregameUI.activeSelf);
        float z = gc.cam.position.z;
        Input.held = true;
        Engine.Frame();
        Input.mousePosition.y += 100;
        Engine.Frame();
        Input.held = false;
        // Dragging the pointer up 100 pixels moves the camera 1 unit back in z, checked to 3
        // decimal places.
        Assert.Equal(z - 1, gc.cam.position.z, 3);

        gc.UpgradeFarm();
        // The first upgrade costs 5 of the 10 stars; the next costs 10, so with 5 stars left the
        // second call changes nothing and the button turns non-interactive.
        Assert.Equal("5", gc.starText.text);
        Assert.True(FarmController.instance.upgrades[0].activeSelf);
        Assert.Equal("10", gc.upgradeButtonText.text);
        gc.UpgradeFarm();
        Assert.Equal("5", gc.starText.text);
        Assert.False(FarmController.instance.upgrades[1].activeSelf);
        Assert.False(gc.upgradeButton.interactable);

        gc.GoToStart();
        Engine.Run(1.1f);
        Assert.True(gc.pregamePopup.activeSelf);
        // At the start line the camera sits 3.6 behind the front animal in z.
        Assert.Equal(Line(gc)[0].transform.position.z - 3.6f, gc.cam.position.z, 3);
    }

    [Fact]
    public void TheFarmNameIsKeptAndAnEmptyOneIsTheDefault()
    {
        GameController gc = Play();
        HoldUntil(() => gc.completedPopup.activeSelf);
        gc.DoneWithFarmTut();
        // With no name entered, closing the tutorial keeps the default farm name.
        Assert.Equal("玩家's Farm", gc.farmNameText.text);

        gc.nameInput.text = "Bob";
        gc.UpdateFarmName();
        Assert.Equal("Bob's Farm", gc.tempNameText.text);
        gc.DoneWithFarmTut();
        Assert.False(gc.farmTutPopup.activeSelf);
        // Restart keeps PlayerPrefs, so the saved name is shown after the reload.
        Assert.Equal("Bob's Farm", Restart().farmNameText.text);
    }

    [Fact]
    public void TheStarLanePaysOneStarAnAnimal()
    {
        GameController gc = Play(1, "TestingStarLane");
        HoldUntil(() => gc.targets.Count == 3);
        int animals = Line(gc).Length;
        HoldUntil(() => gc.targets.Count == 2);

        // Each animal crossing the star lane adds one star to the starting 10, both on screen and
        // in the saved "stars" value.
        Assert.Equal((10 + animals).ToString(), gc.starText.text);
        Assert.Equal(10 + animals, PlayerPrefs.GetInt("stars"));
    }

    [Fact]
    public void AnAnimalStandingOnTheStarLaneTakesOneStar()
    {
        GameController gc = Start(1, "TestingStarLane");
        Transform star = Object.FindObjectsOfType<StarController>().OrderBy(s => s.transform.position.x).First().transform;
        // An animal placed on the leftmost star collects it, taking the count from 10 to 11.
        Object.Instantiate(gc.ballModels[0], star.position, Quaternion.identity);
        Engine.Run(1);

        Assert.Equal("11", gc.starText.text);
    }

    [Fact]
    public void SettingsAreKeptAndTheSoundButtonIsOnlyInTheSoundsGroup()
    {
        Start(1, "TestingSounds");
        SettingsController settings = Object.FindObjectsOfType<SettingsController>()[0];
        settings.Show();
        Assert.True(settings.soundButton.gameObject.activeSelf);
        settings.ToggleHaptic();
        settings.ToggleSound();
        Assert.Equal("haptic off", settings.hapticButton.image.sprite.name);
        Assert.Equal("sound off", settings.soundButton.image.sprite.name);
        settings.ShowNoAdsMenu();
        Assert.True(settings.noAdsPopup.activeSelf);
        settings.HideNoAdsMenu();
        Assert.False(settings.noAdsPopup.activeSelf);

        // The statics are set true just before Restart, so two false values afterwards show they
        // are read back from the saved settings.
        SettingsController.hapticEnabled = SettingsController.soundOn = true;
        Restart();
        Assert.False(SettingsController.hapticEnabled);
        Assert.False(SettingsController.soundOn);

        Start();
        settings = Object.FindObjectsOfType<SettingsController>()[0];
        settings.Show();
        // Without the TestingSounds group the sound button stays hidden.
        Assert.False(settings.soundButton.gameObject.activeSelf);
    }

    [Fact]
    public void OnlyUnlockedAnimalsLineUpAndANewOneIsAnnounced()
    {
        GameController gc = Play(2, "TestingAnimalUnlocks");
        Assert.All(Object.FindObjectsOfType<Ball>(), b => Assert.Contains(b.name, new[] { "Chick", "Pig", "Cow" }));
        HoldUntil(() => gc.completedPopup.activeSelf);

        Assert.True(AnimalMenu.instance.newAnimalPopup.activeInHierarchy);
        Assert.Equal("New animal: Sheep", AnimalMenu.instance.newAnimalText.text);
        // The five animals that were saved are counted across the unlockables.
        Assert.Equal(5, AnimalUnlockManager.instance.unlockables.Sum(u => u.numSaved));
        // The new-animal popup is offered once: a second check returns false.
        Assert.False(AnimalMenu.instance.ConditionalShowNewAnimalPopup());
        Restart();
        Assert.DoesNotContain("locked", AnimalMenu.instance.animalList.text);
    }

    [Theory]
    [InlineData("zh-CN")]
    [InlineData("zh-TW")]
    public void TextsFollowTheSystemLanguage(string culture)
    {
        // zh-CN and zh-TW both map to the "zh" strings, which is what LocalizationManager loads
        // for any Chinese variant.
        CultureInfo.CurrentUICulture = new CultureInfo(culture);
        try
        {
            GameController gc = Start();
            Assert.Equal("第1关", gc.currLvlText.text);
            Assert.Equal("最佳: 0", gc.bestText.text);
            Assert.Equal("开始", GameObject.Find("PlayButton").transform.GetChild(0).GetComponent<Text>().text);
            Assert.Equal("zh", LocalizationManager.instance.GetCurrentLanguage());
        }
        finally
        {
            // Resetting to the invariant culture keeps later tests on the English strings.
            CultureInfo.CurrentUICulture = CultureInfo.InvariantCulture;
        }
    }

    [Fact]
    public void ABGroupsAreDrawnOnceAndKept()
    {
        bool[] groups = Enumerable.Range(0, 20).Select(i =>
        {
            PlayerPrefs.DeleteAll();
            // With the prefs wiped, the first read draws a group, and the next five reads must
            // return that same value.
            bool group = ABTestManager.TestingStages;
            Assert.All(Enumerable.Range(0, 5), j => Assert.Equal(group, ABTestManager.TestingStages));
            return PlayerPrefs.GetInt("TestingStages") == 1;
        }).ToArray();

        // Over 20 fresh draws, both groups turn up.
        Assert.Contains(true, groups);
        Assert.Contains(false, groups);
    }
}
