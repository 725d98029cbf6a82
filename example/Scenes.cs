// The two scenes, which Unity would load from scene files, built in code. Creation order stands in for Unity's
// script execution order. Prefabs are inactive templates; art is a blank placeholder.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public static class Scenes
{
    /// <summary>
    /// Maps each scene name to the method that builds it. The Setup scene holds only Setup and
    /// LocalizationManager.
    /// </summary>
    public static void Register()
    {
        Engine.scenes["Setup"] = () =>
        {
            new GameObject("Setup").AddComponent<Setup>();
            new GameObject("LocalizationManager").AddComponent<LocalizationManager>();
        };
        Engine.scenes["PlayScene"] = BuildPlayScene;
    }

    static void BuildPlayScene()
    {
        GameObject camera = new GameObject("Main Camera");
        // This CameraPan is the one Program.Print reads the camera z from.
        camera.AddComponent<CameraPan>();

        GameObject farm = new GameObject("Farm");
        FarmController farmController = farm.AddComponent<FarmController>();
        // The pieces in build order: FarmController shows the first upgradeNumber of them, so the
        // Fence costs 5, the Barn 10 and the Silo 15.
        farmController.upgrades.AddRange(new[] { "Fence", "Barn", "Silo" }.Select(piece => Child(piece, farm.transform)));

        List<GameObject> animals = new[] { "Chick", "Pig", "Cow", "Sheep" }.Select(Animal).ToList();
        AnimalUnlockManager unlocks = new GameObject("AnimalUnlockManager").AddComponent<AnimalUnlockManager>();
        // Chick and Pig unlock from level 1, Cow from 2 and Sheep from 3. This array must match
        // the animals list in length and order.
        int[] unlockLevels = { 1, 1, 2, 3 };
        for (int i = 0; i < animals.Count; i++)
        {
            unlocks.unlockables.Add(new AnimalUnlockManager.Unlockable { name = animals[i].name, model = animals[i], unlockLevel = unlockLevels[i] });
        }

        // The road template carries the obstacle, lane, prop and trigger templates; each obstacle
        // list here holds a single template.
        Road road = Prefab("Road").AddComponent<Road>();
        road.gameObject.AddComponent<MeshRenderer>();
        // Obstacle lengths run along x: car 0.8, bus 1.6, log 1.5, train 3. Only cars and buses
        // get a near-miss box.
        road.obstacles.Add(Obstacle("Car", 0.8f, true));
        road.obstaclesLarge.Add(Obstacle("Bus", 1.6f, true));
        road.newObstacles.Add(Obstacle("NewCar", 0.8f, true));
        road.newObstaclesLarge.Add(Obstacle("NewBus", 1.6f, true));
        road.trainPrefab = Obstacle("Train", 3, false);
        road.logPrefab = Obstacle("Log", 1.5f, false);
        road.lanePrefab = Prefab("Lane");
        road.stripedLine = Prefab("StripedLine");
        road.line = Prefab("Line");
        road.cagePrefab = Prefab("Cage");
        road.grassCubePrefab = Prefab("Grass");
        road.grassCubePrefab.AddComponent<MeshRenderer>();
        road.props.Add(Prefab("Tree"));
        // A wide, thin box tagged Scorer: an animal entering it calls GameController.ReportScore.
        road.scorerPrefab = Trigger(Prefab("Scorer"), "Scorer", new Vector3(10, 1, 0.1f));
        road.trainTrackPrefab = Prefab("TrainTrack");
        road.riverPrefab = Prefab("River");
        // The star is untagged, so Ball ignores it, and only its StarController reacts to an
        // animal entering.
        road.starPrefab = Trigger(Prefab("Star"), "Untagged", new Vector3(0.3f, 0.3f, 0.3f));
        road.starPrefab.AddComponent<StarController>();

        new GameObject("Spawner").AddComponent<Spawner>().roadPrefab = road.gameObject;

        GameObject controller = new GameObject("GameController");
        GameController gc = controller.AddComponent<GameController>();
        gc.cam = camera.transform;
        gc.ballModels = animals;
        gc.lastSeg = farm.transform;
        gc.farmStar = Child("FarmStar", farm.transform);
        gc.cameraOffset = new Vector3(0, 6, 3.6f);
        gc.cameraAngle = new Vector3(55, 0, 0);
        gc.scoreSound = Child("ScoreSound", controller.transform).AddComponent<AudioSource>();
        gc.gameOverSound = Child("GameOverSound", controller.transform).AddComponent<AudioSource>();
        gc.textPopupPrefab = Prefab("TextPopup");
        gc.textPopupPrefab.AddComponent<RectTransform>();
        gc.textPopupPrefab.AddComponent<Text>();
        gc.starPopupPrefab = Prefab("StarPopup");
        gc.starPopupPrefab.AddComponent<RectTransform>();
        gc.starPopupPrefab.AddComponent<CanvasGroup>();

        // Canvas has no parent, so it is a root object; Program.Print finds it by name and prints
        // its active subtree.
        Transform canvas = gc.canvas = Ui("Canvas", null).transform;
        gc.starText = Label("Stars", canvas);
        gc.farmNameText = Label("FarmName", canvas);

        gc.gameUI = Ui("GameUI", canvas);
        gc.progressParent = Ui("Progress", gc.gameUI.transform);
        gc.currLvlText = Label("CurrentLevel", gc.progressParent.transform);
        gc.nextLvlText = Label("NextLevel", gc.progressParent.transform);
        gc.progressFill = Ui("ProgressFill", gc.progressParent.transform).AddComponent<Image>();
        gc.progressOverlay = Rect("ProgressOverlay", gc.progressParent.transform);
        gc.stageParent = Ui("Stages", gc.gameUI.transform);
        gc.stageBkground = Rect("StageBackground", gc.stageParent.transform);
        gc.stageFill = Rect("StageFill", gc.stageParent.transform);
        gc.scoreText = Label("Score", gc.gameUI.transform);
        gc.bestText = Label("Best", gc.gameUI.transform);

        gc.menuUI = Ui("Menu", canvas);
        // Names matter, because Program's press and type commands find objects by name.
        // CloseButton, StageBackground and Label repeat, so finding one by bare name relies on
        // only one of them being active.
        Button("PlayButton", gc.menuUI.transform, "play");
        Button("SettingsButton", gc.menuUI.transform);
        Button("NoAdsButton", gc.menuUI.transform);
        Button("GameCenterButton", gc.menuUI.transform);
        // The animal list is the Text on the same object as AnimalMenu, so when AnimalMenu hides
        // its object outside the test group, the list goes too.
        AnimalMenu animalMenu = Label("Animals", gc.menuUI.transform).gameObject.AddComponent<AnimalMenu>();
        animalMenu.animalList = animalMenu.GetComponent<Text>();

        gc.pregamePopup = Ui("Pregame", canvas);
        gc.pregameLevelText = Label("PregameLevel", gc.pregamePopup.transform);
        gc.pregameDescText = Label("PregameDesc", gc.pregamePopup.transform);
        Label("HoldHint", gc.pregamePopup.transform, "hold");

        gc.farmPregameUI = Ui("FarmPregame", canvas);
        gc.upgradeButton = Button("UpgradeButton", gc.farmPregameUI.transform, "upgrade");
        gc.upgradeButtonText = Label("UpgradeCost", gc.upgradeButton.transform);
        Button("GoButton", gc.farmPregameUI.transform, "go");
        Ui("DragHint", gc.farmPregameUI.transform);
        Ui("UpgradeHand", gc.farmPregameUI.transform);
        Ui("GoHand", gc.farmPregameUI.transform);

        gc.gameOverPopup = Ui("GameOver", canvas);
        Label("GameOverTitle", gc.gameOverPopup.transform, "game_over");
        gc.gameOverScore = Label("GameOverScore", gc.gameOverPopup.transform);
        gc.gameOverBest = Label("GameOverBest", gc.gameOverPopup.transform);
        // The revive button is kept as a GameObject, with its countdown text as a child.
        gc.reviveButton = Button("ReviveButton", gc.gameOverPopup.transform, "revive").gameObject;
        gc.reviveTimerText = Label("ReviveTimer", gc.reviveButton.transform);
        gc.retryButtonText = Label("Label", Button("RetryButton", gc.gameOverPopup.transform).transform, "retry");

        gc.completedPopup = Ui("Completed", canvas);
        gc.completedText = Label("CompletedText", gc.completedPopup.transform);
        gc.farmNameParent = Label("ToFarm", gc.completedPopup.transform, "to_farm").gameObject;
        gc.stageParentComplete = Ui("StagesComplete", gc.completedPopup.transform);
        gc.stageBkgroundComplete = Rect("StageBackground", gc.stageParentComplete.transform);
        gc.stageFillComplete = Rect("StageFill", gc.stageParentComplete.transform);
        Button("NextButton", gc.completedPopup.transform, "next");
        // The new-animal popup sits inside the Completed popup and starts inactive.
        // AnimalMenu.ConditionalShowNewAnimalPopup turns it on for the first new animal.
        animalMenu.newAnimalPopup = Ui("NewAnimal", gc.completedPopup.transform);
        animalMenu.newAnimalText = Label("NewAnimalText", animalMenu.newAnimalPopup.transform);
        animalMenu.newAnimalPopup.SetActive(false);

        gc.farmTutPopup = Ui("FarmTut", canvas);
        Label("Title", gc.farmTutPopup.transform, "name_farm");
        gc.nameInput = Ui("NameInput", gc.farmTutPopup.transform).AddComponent<InputField>();
        // Each change of the name input updates the farm name; Program's type command is what
        // raises the change.
        gc.nameInput.onValueChanged = text => gc.UpdateFarmName();
        gc.tempNameText = Label("TempName", gc.farmTutPopup.transform);
        Button("DoneButton", gc.farmTutPopup.transform, "done");
        Ui("Frame", gc.farmTutPopup.transform);
        Label("DefaultName", gc.farmTutPopup.transform);

        SettingsController settings = new GameObject("SettingsController").AddComponent<SettingsController>();
        settings.settingsPopup = Ui("Settings", canvas);
        settings.hapticButton = Button("HapticButton", settings.settingsPopup.transform);
        settings.soundButton = Button("SoundButton", settings.settingsPopup.transform);
        settings.privacyButton = Button("PrivacyButton", settings.settingsPopup.transform).gameObject;
        settings.noAdsButton = Button("RemoveAdsButton", settings.settingsPopup.transform);
        Button("CloseButton", settings.settingsPopup.transform);
        settings.noAdsPopup = Ui("NoAds", canvas);
        Button("BuyButton", settings.noAdsPopup.transform);
        Button("CloseButton", settings.noAdsPopup.transform);
        // Sprites carry only a name, which Program.Show prints beside an Image, such as "sound on"
        // or "sound off".
        settings.hapticOn = new Sprite { name = "haptic on" };
        settings.hapticOff = new Sprite { name = "haptic off" };
        settings.soundOnSprite = new Sprite { name = "sound on" };
        settings.soundOffSprite = new Sprite { name = "sound off" };
    }

    static GameObject Child(string name, Transform parent)
    {
        GameObject child = new GameObject(name);
        // Passing false keeps the child's local position, rotation and scale, so the new child
        // sits at its parent's origin.
        child.transform.SetParent(parent, false);
        return child;
    }

    static GameObject Prefab(string name)
    {
        GameObject prefab = new GameObject(name);
        // Templates are built inactive, and Unity gives inactive objects no Update or trigger
        // events, so the templates take no part in play.
        prefab.SetActive(false);
        return prefab;
    }

    static GameObject Trigger(GameObject o, string tag, Vector3 size)
    {
        // The tags set here are the ones Ball compares against: Obstacle, Scorer and NearMiss. The
        // box size sets the volume in which contacts register.
        o.tag = tag;
        o.AddComponent<BoxCollider>().size = size;
        return o;
    }

    // A car or bus carries a wider NearMiss trigger.
    static GameObject Obstacle(string name, float length, bool nearMiss)
    {
        // The body box is length by 1 by 0.35. The near-miss box adds 0.8 to the length and
        // doubles the depth: a car's 0.8 by 0.35 becomes 1.6 by 0.7. An animal that passes close
        // therefore leaves the near-miss box without touching the body, which fires
        // Ball.OnTriggerExit.
        GameObject obstacle = Trigger(Prefab(name), "Obstacle", new Vector3(length, 1, 0.35f));
        if (nearMiss)
        {
            Trigger(Child("NearMiss", obstacle.transform), "NearMiss", new Vector3(length + 0.8f, 1, 0.7f));
        }
        return obstacle;
    }

    static GameObject Animal(string name)
    {
        // Animals are untagged, so Ball treats another animal's box as neither obstacle nor
        // scorer. Unity sends trigger events only when one side of a pair has a Rigidbody, which
        // the Rigidbody added below provides.
        GameObject animal = Trigger(Prefab(name), "Untagged", new Vector3(0.2f, 0.3f, 0.2f));
        animal.AddComponent<Ball>();
        animal.AddComponent<Rigidbody>();
        animal.AddComponent<Animator>().parameters = new[] { "Run", "Idle", "Jump" }.Select(p => new AnimatorControllerParameter { name = p }).ToArray();
        return animal;
    }

    static GameObject Ui(string name, Transform parent)
    {
        GameObject o = new GameObject(name);
        // Every UI object gets a RectTransform, which Rect relies on for its cast.
        o.AddComponent<RectTransform>();
        o.transform.SetParent(parent, false);
        return o;
    }

    static RectTransform Rect(string name, Transform parent)
    {
        return (RectTransform)Ui(name, parent).transform;
    }

    static Text Label(string name, Transform parent, string key = null)
    {
        Text text = Ui(name, parent).AddComponent<Text>();
        // With a key, the label also gets a LocalizedText holding that key; without one, its text
        // is left for game code to set.
        if (key != null)
        {
            text.gameObject.AddComponent<LocalizedText>().key = key;
        }
        return text;
    }

    static Button Button(string name, Transform parent, string key = null)
    {
        GameObject o = Ui(name, parent);
        // The Image lets Program.Show print a button's sprite. A Label child is made only when a
        // key is given, so buttons without a key print no text.
        o.AddComponent<Image>();
        if (key != null)
        {
            Label("Label", o.transform, key);
        }
        return o.AddComponent<Button>();
    }
}
