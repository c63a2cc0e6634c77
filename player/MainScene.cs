using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
    /// <summary>
    /// Scene "main", built from code: the objects the start chain and the jobs look up in it and
    /// never create (AppRoot with Game and SceneManager, the uGUI menu system and canvas, the
    /// loading screen, the bundle loader, ...). It holds no root named "SceneRoot": Game takes one
    /// for a level scene loaded too early.
    /// </summary>
    public static class MainScene
    {
        public static void Build()
        {
            // SceneManager shows the child camera between scenes; Game gets its SceneManager from
            // its own GameObject.
            GameObject appRoot = new GameObject("AppRoot");
            appRoot.AddComponent<Engine>();
            // The island's textures, whose mip bias the LOD debug options set.
            appRoot.AddComponent<Game>().m_EnvironmentTextures.AddRange(new[]
            {
                MenuScenes.Art<Texture2D>("Environment/Ground"), MenuScenes.Art<Texture2D>("Environment/Rocks"), MenuScenes.Art<Texture2D>("Environment/Trees")
            });
            appRoot.AddComponent<SceneManager>();
            GameObject camera = new GameObject("Main Camera");
            camera.transform.SetParent(appRoot.transform, false);
            camera.AddComponent<Camera>();

            // The core services (AudioManager, EventManager, GameDebug, InputManager) and MenuRoot.
            new GameObject("AudioManager").AddComponent<AudioManager>();
            // Before MenuRoot, so the input-consumed flag is cleared before the menus run.
            new GameObject("InputManager").AddComponent<InputManager>();
            new GameObject("MenuRoot").AddComponent<MenuRoot>();

            GameObject canvas = MenuScenes.UI("Canvas", null);
            GameObject menus = MenuScenes.UI("Menus", canvas);
            GameWallet wallet = BuildWallet(canvas);
            BuildParticleRewards(canvas, wallet.gameObject);
            BuildCharacterMenu(canvas);
            BuildLetterbox(canvas);
            BuildItemSelect(canvas);
            BuildLoadingScreen(canvas);

            MenuSystem menuSystem = new GameObject("MenuSystem").AddComponent<MenuSystem>();
            menuSystem.menuScenes = new List<string>(MenuScenes.Names);
            menuSystem.canvasRoot = menus;
            menuSystem.menuEntries = new List<MenuScreen>();

            // Bundles come from the server's stand-in beside the player, never from the address in the code.
            BundleLoader bundleLoader = new GameObject("BundleLoader").AddComponent<BundleLoader>();
            bundleLoader.url = "file://" + Application.dataPath + "BundleServer/";

            AdRewards adRewards = new GameObject("AdRewards").AddComponent<AdRewards>();
            adRewards.button = new GameObject("AdButton");
            adRewards.button.transform.SetParent(adRewards.transform, false);
            adRewards.button.SetActive(false);

            new GameObject("TODManager").AddComponent<TODManager>();
            BuildAudioController();
            // One reminder a day after the game is put away.
            NotificationData reminder = new NotificationData();
            reminder.message = "NotificationReminder";
            reminder.delayHours = 24;
            new GameObject("LocalNotification").AddComponent<LocalNotification>().notifications.Add(reminder);
            new GameObject("DebugTools").AddComponent<DebugTools>();
        }

        /// <summary>
        /// Plays the ambient and event sounds on the game's events; its fields name the clips it
        /// plays (blank placeholders under Audio/).
        /// </summary>
        static void BuildAudioController()
        {
            AudioController audio = new GameObject("AudioController").AddComponent<AudioController>();
            audio.fireCrackle = "Ambient/FireCrackle";
            audio.lightning = new List<string> { "Lightning1", "Lightning2" };
            audio.moralEarned = new List<string> { "GUI_MoraleUp1", "GUI_MoraleUp2" };
            audio.stomachGrowls = new List<string> { "StomachGrowl1", "StomachGrowl2" };
            audio.buildingPicked = "GUI_BuildingSelect";
            audio.buildingUnpicked = "GUI_BuildingDeselect";
            audio.waterGlug = "WaterGlug";
            audio.turkeyGobble = "TurkeyGobble";
            audio.treeRussle = "TreeRustle";
            audio.treeWoodStrech = "TreeCreak";
            audio.chopWood = "ChopWood";
            audio.fishingStart = "FishingStart";
            audio.fishingStop = "FishingStop";
            audio.macheteChop = "MacheteChop";
            audio.challangeComplete = "ChallengeComplete";
            audio.challangeFailed = "ChallengeFailed";
            audio.rainIn = "RainIn";
            audio.rainLoop = "RainLoop";
            audio.rainOut = "RainOut";
            audio.wind = "Wind";
        }

        /// <summary>
        /// The wallet, tagged "GameWallet" (screens find it by tag and switch it off and on); its
        /// DOTweenAnimation is the jiggle ParticleRewardController plays.
        /// </summary>
        static GameWallet BuildWallet(GameObject canvas)
        {
            GameObject obj = MenuScenes.UI("GameWallet", canvas);
            obj.tag = "GameWallet";
            obj.AddComponent<DOTweenAnimation>();
            GameWallet wallet = obj.AddComponent<GameWallet>();
            GameObject coins = MenuScenes.Button("IAPButton", obj, wallet.OpenIAP);
            wallet.energyLabel = MenuScenes.Label("Energy", coins);
            wallet.premiumLabel = MenuScenes.Label("Premium", coins);
            GameObject day = MenuScenes.Button("DayButton", obj, wallet.DaySelect);
            wallet.dayWord = MenuScenes.Label("DayWord", day);
            wallet.dayLabel = MenuScenes.Label("Day", day);
            wallet.timeLabel = MenuScenes.Label("Time", day);
            return wallet;
        }

        static void BuildParticleRewards(GameObject canvas, GameObject wallet)
        {
            GameObject obj = MenuScenes.UI("ParticleRewards", canvas);
            ParticleRewardController rewards = obj.AddComponent<ParticleRewardController>();
            rewards.mettleEmitter = MenuScenes.Add<ParticleSystem>("MettleEmitter", obj);
            rewards.energyEmitter = MenuScenes.Add<ParticleSystem>("EnergyEmitter", obj);
            rewards.ChallangesComplete = MenuScenes.Add<ParticleSystem>("ChallengesComplete", obj);
            rewards.ChallangesComplete.gameObject.SetActive(false);
            rewards.boom = MenuScenes.Add<ParticleSystem>("Boom", obj);
            rewards.boom.gameObject.SetActive(false);
            rewards.wallet = wallet;
        }

        static void BuildCharacterMenu(GameObject canvas)
        {
            GameObject obj = MenuScenes.UI("CharacterMenu", canvas);
            obj.AddComponent<CanvasGroup>();
            CharacterMenu menu = obj.AddComponent<CharacterMenu>();
            menu.contentAnchor = MenuScenes.UI("Content", obj);
            GameObject content = menu.contentAnchor;
            menu.icon = MenuScenes.Picture("Portrait", content);
            menu.nameLabel = MenuScenes.Label("Name", content);
            menu.nameInput = MenuScenes.Add<InputField>("NameInput", content);
            menu.nameInput.gameObject.SetActive(false);
            menu.nameInput.onEndEdit.AddListener(menu.NameChange);
            MenuScenes.Button("EditButton", content, menu.EditButtonPressed);
            MenuScenes.Button("PreviousButton", content, menu.Previous);
            MenuScenes.Button("NextButton", content, menu.Next);
            MenuScenes.Button("CloseButton", content, menu.Hide);
            menu.skillBars = MenuScenes.SkillBars(content);
            menu.moraleBar = MenuScenes.Morale("Morale", content);

            // The quick button shown when a villager is tapped, while the card is hidden: under
            // the canvas, outside the card's CanvasGroup.
            menu.characterButton = MenuScenes.Button("CharacterButton", canvas, menu.Show);
            menu.buttonIcon = MenuScenes.Picture("Portrait", menu.characterButton);
            menu.buttonName = MenuScenes.Label("Name", menu.characterButton);
        }

        /// <summary>
        /// The bars' tweens are the DOTweenAnimations of the Letterbox's children.
        /// </summary>
        static void BuildLetterbox(GameObject canvas)
        {
            GameObject obj = MenuScenes.UI("Letterbox", canvas);
            obj.AddComponent<Letterbox>();
            MenuScenes.Add<DOTweenAnimation>("Top", obj);
            MenuScenes.Add<DOTweenAnimation>("Bottom", obj);
        }

        /// <summary>
        /// The drag ghost of the build menu, tagged "ItemSelect", hidden until a drag.
        /// </summary>
        static void BuildItemSelect(GameObject canvas)
        {
            Image ghost = MenuScenes.Picture("ItemSelect", canvas);
            ghost.gameObject.tag = "ItemSelect";
            ghost.enabled = false;
        }

        /// <summary>
        /// Starts fully shown (its CanvasGroup at alpha 1); the logo and legal text show once loaded.
        /// </summary>
        static void BuildLoadingScreen(GameObject canvas)
        {
            GameObject obj = MenuScenes.UI("LoadingScreen", canvas);
            LoadingScreen loading = obj.AddComponent<LoadingScreen>();
            loading.canvasGroup = obj.AddComponent<CanvasGroup>();
            loading.canvasGroup.alpha = 1.0f;
            loading.spinner = MenuScenes.UI("Spinner", obj);
            loading.logo = MenuScenes.Picture("Logo", obj);
            loading.logo.gameObject.SetActive(false);
            loading.legalText = MenuScenes.Label("LegalText", obj);
            loading.legalText.gameObject.SetActive(false);
        }
    }
}
