/*
 * Builds the game's menu UI entirely in code and registers those builders with Host, keyed by
 * scene name or by prefab path. Register is the entry point and must run before any of these
 * scenes or popup paths are requested; it only records builder delegates and builds nothing
 * itself. Each screen builder calls MenuScene to make a root and a same-named child that holds the
 * MenuScreen component. It then attaches labels, images, buttons and scroll panels through the
 * small UI and Add helpers, assigning each one to the screen field that reads it. List rows and
 * popup options are built through Host.BuildAsset and stored in the screens' prefab fields, while
 * fixed widgets such as star sets, skill bars and morale bars are built in place. The two static
 * name tables are the only shared state, and they are only read while building.
 */
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using StandIn;

namespace Player
{
    /// <summary>
    /// The uGUI side, built from code: one scene per menu screen (MenuSystem loads each, moves the
    /// child named like the scene under its canvas and unloads the scene), the list-row prefabs
    /// the screens hold, and the popups loaded by path. Each object holds only what the screen's
    /// code reads; text, images and art are blank placeholders, buttons call the public methods
    /// a scene would wire to them.
    /// </summary>
    public static class MenuScenes
    {
        /// <summary>
        /// The menu scenes, in the order MenuSystem loads them (its menuScenes list).
        /// </summary>
        public static readonly string[] Names =
        {
            "HUD", "Build", "Settings", "DaySummary", "DaySummaryPopup", "SeasonSummary", "QuestMenu", "CraftMenu",
            "TaskAssignMenu", "AcceleratePopup", "InAppPurchasePopup", "QuestAttemptPanel", "MainMenu"
        };

        /// <summary>
        /// Each name becomes one AttributeBar child in SkillBars, so the length of this array
        /// (five) sets how many bars every caller gets, and its order sets each bar's index in the
        /// returned list.
        /// </summary>
        static readonly string[] s_Skills = { "Building", "Crafting", "Gathering", "Hunting", "Leadership" };

        // Settings' flag buttons are named like PlayerProfile.GetLanguageFlag, in Language order.
        static readonly string[] s_Flags =
        {
            "english", "french", "italian", "german", "spanish", "portuguese", "pt-brazilian", "turkish", "russian",
            "arabic", "norwegian", "dutch"
        };

        /// <summary>
        /// Pairs each scene name with its builder and each popup path with a prefab builder. Every
        /// RegisterScene key equals an entry of Names and the name that builder passes to
        /// MenuScene, so the objects it creates carry the name MenuSystem looks for. Changing one
        /// spelling without the others would break that match.
        /// </summary>
        public static void Register()
        {
            Host.RegisterScene("HUD", BuildHUD);
            Host.RegisterScene("Build", BuildBuild);
            Host.RegisterScene("Settings", BuildSettings);
            Host.RegisterScene("DaySummary", BuildDaySummary);
            Host.RegisterScene("DaySummaryPopup", BuildDaySummaryPopup);
            Host.RegisterScene("SeasonSummary", BuildSeasonSummary);
            Host.RegisterScene("QuestMenu", BuildQuestMenu);
            Host.RegisterScene("CraftMenu", BuildCraftMenu);
            Host.RegisterScene("TaskAssignMenu", BuildTaskAssignMenu);
            Host.RegisterScene("AcceleratePopup", BuildAcceleratePopup);
            Host.RegisterScene("InAppPurchasePopup", BuildInAppPurchasePopup);
            Host.RegisterScene("QuestAttemptPanel", BuildQuestAttemptPanel);
            Host.RegisterScene("MainMenu", BuildMainMenu);

            // The lambdas bind the root name and the sunBurst flag, so both paths reuse
            // GenericPopupPrefab; only ItemPopup gets a SunBurst child.
            Host.RegisterPrefab("Prefabs/GenericPopup", () => GenericPopupPrefab("GenericPopup", false));
            Host.RegisterPrefab("Prefabs/ItemPopup", () => GenericPopupPrefab("ItemPopup", true));
            // ChallengePopupPrefab already takes no arguments and returns the root, so it is
            // passed as a method group without a wrapping lambda.
            Host.RegisterPrefab("Prefabs/ChallengePopup", ChallengePopupPrefab);
        }

        // Building blocks -----------------------------------------------------------------------

        /// <summary>
        /// A UI object (a GameObject with a RectTransform) under parent, or a root for null.
        /// </summary>
        internal static GameObject UI(string name, GameObject parent)
        {
            // A new GameObject starts with a plain Transform; adding RectTransform replaces it,
            // which lets uGUI layout, anchors and layout groups act on the object.
            GameObject obj = new GameObject(name);
            obj.AddComponent<RectTransform>();
            if (parent != null)
            {
                // Passing false for worldPositionStays leaves the local position, rotation and
                // scale at their defaults under the parent, rather than changing them to keep a
                // world pose.
                obj.transform.SetParent(parent.transform, false);
            }
            return obj;
        }

        /// <summary>
        /// Every widget built through here gets its own fresh child object named name, with T as
        /// its only added component; callers reach that object through the component's gameObject.
        /// </summary>
        internal static T Add<T>(string name, GameObject parent) where T : Component
        {
            return UI(name, parent).AddComponent<T>();
        }

        /// <summary>
        /// This is legacy uGUI Text; the places that need TextMeshPro text call
        /// Add&lt;TextMeshProUGUI&gt; directly instead.
        /// </summary>
        internal static Text Label(string name, GameObject parent)
        {
            return Add<Text>(name, parent);
        }

        internal static Image Picture(string name, GameObject parent)
        {
            return Add<Image>(name, parent);
        }

        /// <summary>
        /// A button whose click calls onClick, as its scene or prefab wires it, and plays the
        /// click sound (ButtonSound).
        /// </summary>
        internal static GameObject Button(string name, GameObject parent, UnityAction onClick)
        {
            // Add<Button> also creates the object, so the returned GameObject is the button
            // itself; callers then attach labels and icons to it as children.
            Button button = Add<Button>(name, parent);
            button.onClick.AddListener(onClick);
            // Only buttons made through this helper get ButtonSound. Buttons made with Add<Button>
            // directly (TaskAssignMenu's start button, AcceleratePopup's buttons) or added by
            // Clickable, PopupButton, CraftRow and similar builders have none.
            button.gameObject.AddComponent<ButtonSound>();
            return button.gameObject;
        }

        /// <summary>
        /// Art a scene would hold (a blank placeholder, as Resources gives for any asset).
        /// </summary>
        internal static T Art<T>(string name) where T : Object
        {
            // Resources.Load returns null when no asset of type T exists at the path, so a missing
            // sprite leaves the target field null instead of failing here.
            return Resources.Load<T>(name);
        }

        /// <summary>
        /// The scene's root, named like the scene, holding the screen: a child of the same name with
        /// its CanvasGroup and MenuScreen class.
        /// </summary>
        static T MenuScene<T>(string name, int order, bool popup) where T : MenuScreen
        {
            // The inner call makes the parentless root and the outer call makes the same-named
            // child. For example, MenuScene<HUD>("HUD", 0, false) yields HUD/HUD, where the inner
            // HUD object holds the CanvasGroup and the HUD component.
            GameObject screen = UI(name, UI(name, null));
            // The CanvasGroup exists before T is added. AddComponent on an active object runs T's
            // Awake immediately, so Awake can already find the CanvasGroup, but order, popup and
            // every field set by the caller are still unassigned at that moment.
            screen.AddComponent<CanvasGroup>();
            T menu = screen.AddComponent<T>();
            // In this file, order ranges from 0 (HUD) to 5 (InAppPurchasePopup). popup is true
            // only for Settings, DaySummaryPopup, AcceleratePopup and InAppPurchasePopup.
            menu.order = order;
            menu.popup = popup;
            return menu;
        }

        /// <summary>
        /// A scrolling list: rows go to Viewport/Content (the rows look for the panel two levels up),
        /// with the Scrollbar and ScrollRect the panel and its screens read.
        /// </summary>
        static ItemScrollPanel ScrollPanel(string name, GameObject parent)
        {
            ItemScrollPanel panel = Add<ItemScrollPanel>(name, parent);
            panel.gameObject.AddComponent<ScrollRect>();
            // The result is name/Viewport/Content; group points at Content, the object rows are
            // parented to, and the ItemScrollPanel sits two levels above it.
            panel.group = UI("Content", UI("Viewport", panel.gameObject));
            // The VerticalLayoutGroup on Content stacks the added rows top to bottom in child
            // order.
            panel.group.AddComponent<VerticalLayoutGroup>();
            // The Scrollbar is a sibling of Viewport, directly under the panel object.
            Add<Scrollbar>("Scrollbar", panel.gameObject);
            return panel;
        }

        static T Row<T>(string name) where T : ScrollMenuItem
        {
            // Rows are created with no parent because every caller returns the row's root from a
            // Host.BuildAsset builder and stores it in a screen's prefab field.
            T item = UI(name, null).AddComponent<T>();
            // Icon is added first, so it is always the row's first child; the other children
            // follow in the order each builder adds them.
            item.icon = Picture("Icon", item.gameObject);
            return item;
        }

        static void Clickable(ScrollMenuItem item)
        {
            // The Button goes on the row root, so the row itself receives the click and calls
            // OnClick; no ButtonSound is attached.
            item.gameObject.AddComponent<Button>().onClick.AddListener(item.OnClick);
        }

        static ResourceItem Resource(string name, GameObject parent)
        {
            // Children are created as Background, Icon and Label, in that order.
            ResourceItem resource = Add<ResourceItem>(name, parent);
            resource.background = Picture("Background", resource.gameObject);
            resource.icon = Picture("Icon", resource.gameObject);
            resource.label = Label("Label", resource.gameObject);
            // Both colours are set explicitly; a Color field that is never assigned holds
            // (0,0,0,0), which is fully transparent.
            resource.normalColor = Color.white;
            resource.missingColor = Color.red;
            return resource;
        }

        static RewardItem Reward(string name, GameObject parent)
        {
            // Same Background, Icon, Label layout as Resource, but RewardItem gets no colour
            // fields.
            RewardItem reward = Add<RewardItem>(name, parent);
            reward.background = Picture("Background", reward.gameObject);
            reward.icon = Picture("Icon", reward.gameObject);
            reward.label = Label("Label", reward.gameObject);
            return reward;
        }

        static BearImage Bear(string name, GameObject parent)
        {
            // Both the Normal and Happy images start active as children of the bear object;
            // BearImage holds one reference to each.
            BearImage bear = Add<BearImage>(name, parent);
            bear.normalImage = Picture("Normal", bear.gameObject);
            bear.happyImage = Picture("Happy", bear.gameObject);
            return bear;
        }

        static List<Stamp> Stars(GameObject parent)
        {
            List<Stamp> stars = new List<Stamp>();
            // Always exactly three Stamps, named Star0 to Star2, with list index equal to the
            // name's suffix.
            for (int i = 0; i < 3; ++i)
            {
                stars.Add(Add<Stamp>("Star" + i, parent));
            }
            return stars;
        }

        static AttributeBar Bar(string name, GameObject parent)
        {
            AttributeBar bar = Add<AttributeBar>(name, parent);
            bar.valueLabel = Label("Value", bar.gameObject);
            bar.fillImage = Picture("Fill", bar.gameObject);
            return bar;
        }

        /// <summary>
        /// One bar per skill, in the order CharacterMenu and PersonMenuItem fill them.
        /// </summary>
        internal static List<AttributeBar> SkillBars(GameObject parent)
        {
            List<AttributeBar> bars = new List<AttributeBar>();
            // For example, index 4 of the returned list is the bar named Leadership, because both
            // come from s_Skills[4].
            for (int i = 0; i < s_Skills.Length; ++i)
            {
                bars.Add(Bar(s_Skills[i], parent));
            }
            return bars;
        }

        internal static MoraleBar Morale(string name, GameObject parent)
        {
            MoraleBar bar = Add<MoraleBar>(name, parent);
            bar.emoji = Picture("Emoji", bar.gameObject);
            bar.elements = new List<Image>();
            // Ten element images, Element0 to Element9, are added after Emoji, and list index
            // matches each suffix.
            for (int i = 0; i < 10; ++i)
            {
                bar.elements.Add(Picture("Element" + i, bar.gameObject));
            }
            // All three morale sprites are loaded by path, one from each of three Resources paths;
            // any that is missing is null.
            bar.badMorale = Art<Sprite>("UI/MoraleBad");
            bar.midMorale = Art<Sprite>("UI/MoraleMid");
            bar.goodMorale = Art<Sprite>("UI/MoraleGood");
            return bar;
        }

        static void PersonRow(PersonMenuItem item)
        {
            // Shared by AssignPersonRow and SummaryPersonRow. It must run after Row, whose Icon is
            // already the first child, and it appends Background, Name, Morale and the five skill
            // bars after that Icon.
            item.background = Picture("Background", item.gameObject);
            item.nameLabel = Label("Name", item.gameObject);
            item.moraleBar = Morale("Morale", item.gameObject);
            item.skillBars = SkillBars(item.gameObject);
        }

        // Prefabs -------------------------------------------------------------------------------

        /// <summary>
        /// A popup option: GenericPopupButton with the Button that calls it.
        /// </summary>
        static GameObject PopupButton(string name)
        {
            // Each call runs its own BuildAsset builder, so the three option kinds a popup gets
            // are separate templates that differ only in their root name.
            return Host.BuildAsset(() =>
            {
                GenericPopupButton option = Add<GenericPopupButton>(name, null);
                // The Button sits on the option's own object and calls its OnClick; no ButtonSound
                // is attached.
                option.gameObject.AddComponent<Button>().onClick.AddListener(option.OnClick);
                option.label = Label("Label", option.gameObject);
                option.icon = Picture("Icon", option.gameObject);
                return option.gameObject;
            });
        }

        static GameObject RewardPrefab()
        {
            // A null parent keeps the reward template parentless, like the other templates built
            // through Host.BuildAsset.
            return Host.BuildAsset(() => Reward("Reward", null).gameObject);
        }

        static GameObject GenericPopupPrefab(string name, bool sunBurst)
        {
            // Unlike MenuScene, the root here is the popup itself: it has no same-named child and
            // carries both the CanvasGroup and the popup component.
            GameObject root = UI(name, null);
            root.AddComponent<CanvasGroup>();
            GenericPopup popup = root.AddComponent<GenericPopup>();
            // Title, Message, Buttons and Rewards all sit under Content, so contentAnchor holds
            // everything except the optional SunBurst.
            popup.contentAnchor = UI("Content", root);
            popup.titleLabel = Label("Title", popup.contentAnchor);
            popup.messageLabel = Add<TextMeshProUGUI>("Message", popup.contentAnchor);
            popup.group = UI("Buttons", popup.contentAnchor);
            popup.rewardGroup = UI("Rewards", popup.contentAnchor);
            // Every popup built here gets a fresh set of option and reward templates; nothing is
            // shared between popup instances.
            popup.buttonPrefab = PopupButton("Button");
            popup.positiveButtonPrefab = PopupButton("PositiveButton");
            popup.negativeButtonPrefab = PopupButton("NegativeButton");
            popup.rewardPrefab = RewardPrefab();
            if (sunBurst)
            {
                // SunBurst is a sibling of Content directly under the root; when sunBurst is
                // false, the field stays unassigned.
                popup.sunBurst = UI("SunBurst", root);
            }
            return root;
        }

        static GameObject ChallengePopupPrefab()
        {
            GameObject root = UI("ChallengePopup", null);
            root.AddComponent<CanvasGroup>();
            ChallengePopup popup = root.AddComponent<ChallengePopup>();
            // Background is kept in no field. Because it is added before Content, uGUI draws it
            // underneath, since later siblings draw on top.
            UI("Background", root);
            popup.contentAnchor = UI("Content", root);
            popup.titleLabel = Label("Title", popup.contentAnchor);
            popup.subtitleLabel = Label("Subtitle", popup.contentAnchor);
            popup.bearQuoteLabel = Add<TextMeshProUGUI>("BearQuote", popup.contentAnchor);
            popup.messageLabel = Label("Message", popup.contentAnchor);
            // The tutorial label is built and then switched off right away, so it shows only once
            // the popup's code activates it.
            popup.tutorialLabel = Add<TextMeshProUGUI>("TutorialMessage", popup.contentAnchor);
            popup.tutorialLabel.gameObject.SetActive(false);
            popup.timeLabel = Label("TimeLeft", popup.contentAnchor);
            popup.bear = Bear("Bear", popup.contentAnchor);
            popup.group = UI("Buttons", popup.contentAnchor);
            popup.rewardGroup = UI("Rewards", popup.contentAnchor);
            popup.buttonPrefab = PopupButton("Button");
            popup.positiveButtonPrefab = PopupButton("PositiveButton");
            popup.negativeButtonPrefab = PopupButton("NegativeButton");
            popup.rewardPrefab = RewardPrefab();
            return root;
        }

        static GameObject BuildRow()
        {
            return Host.BuildAsset(() =>
            {
                BuildMenuItem item = Row<BuildMenuItem>("BuildMenuItem");
                // DraggableItem goes on the Icon child rather than the row root, so the drag
                // component lives on the image.
                item.icon.gameObject.AddComponent<DraggableItem>();
                item.label = Label("Label", item.gameObject);
                item.description = Add<TextMeshProUGUI>("Description", item.gameObject);
                item.amountLabel = Label("Amount", item.gameObject);
                // The drag hint is an Image child with its own DOTweenAnimation, and it starts
                // inactive.
                item.dragObject = Picture("DragHint", item.gameObject).gameObject;
                item.dragObject.AddComponent<DOTweenAnimation>();
                item.dragObject.SetActive(false);
                // Always two ResourceItems, ResourceA then ResourceB, in that list order.
                item.resources = new List<ResourceItem> { Resource("ResourceA", item.gameObject), Resource("ResourceB", item.gameObject) };
                return item.gameObject;
            });
        }

        static GameObject CraftRow()
        {
            return Host.BuildAsset(() =>
            {
                CraftMenuItem item = Row<CraftMenuItem>("CraftMenuItem");
                // Craft rows respond to clicks through the row-root Button; inventory rows built
                // below get no Button.
                Clickable(item);
                item.label = Label("Label", item.gameObject);
                item.amountLabel = Label("Amount", item.gameObject);
                return item.gameObject;
            });
        }

        static GameObject InventoryRow()
        {
            return Host.BuildAsset(() =>
            {
                InventoryMenuItem item = Row<InventoryMenuItem>("InventoryMenuItem");
                item.label = Label("Label", item.gameObject);
                item.amountLabel = Label("Amount", item.gameObject);
                return item.gameObject;
            });
        }

        static GameObject QuestRow()
        {
            return Host.BuildAsset(() =>
            {
                QuestMenuItem item = Row<QuestMenuItem>("QuestMenuItem");
                Clickable(item);
                item.label = Label("Label", item.gameObject);
                item.descLabel = Add<TextMeshProUGUI>("Description", item.gameObject);
                // RemoveButton is a separate child button (with ButtonSound) that calls OnRemove,
                // while the row-root Button from Clickable calls OnClick.
                Button("RemoveButton", item.gameObject, item.OnRemove);
                return item.gameObject;
            });
        }

        static GameObject ChallengeRow()
        {
            return Host.BuildAsset(() =>
            {
                ChallengeMenuItem item = Row<ChallengeMenuItem>("ChallengeMenuItem");
                Clickable(item);
                item.label = Label("Label", item.gameObject);
                item.descLabel = Add<TextMeshProUGUI>("Description", item.gameObject);
                item.challengeLabel = Label("ChallengeLabel", item.gameObject);
                // Completed is a bare child with only its RectTransform, and it starts active.
                item.completedIcon = UI("Completed", item.gameObject);
                return item.gameObject;
            });
        }

        static GameObject AssignPersonRow()
        {
            return Host.BuildAsset(() =>
            {
                AssignPersonMenuItem item = Row<AssignPersonMenuItem>("AssignPersonMenuItem");
                Clickable(item);
                PersonRow(item);
                // The Unavailable group holds an overlay Image and a TextMeshPro label; the whole
                // group is switched off once both are attached.
                item.unavailableAnchor = UI("Unavailable", item.gameObject);
                item.unavailableImage = Picture("Overlay", item.unavailableAnchor);
                item.unavailableLabel = Add<TextMeshProUGUI>("Label", item.unavailableAnchor);
                item.unavailableAnchor.SetActive(false);
                return item.gameObject;
            });
        }

        static GameObject SummaryPersonRow()
        {
            return Host.BuildAsset(() =>
            {
                SummaryPersonMenuItem item = Row<SummaryPersonMenuItem>("SummaryPersonMenuItem");
                PersonRow(item);
                // The status Tint and Label share the Status group, and the boost button gets its
                // own Label child, so this row has two children named Label under different
                // parents.
                item.statusGroup = UI("Status", item.gameObject);
                item.statusTint = Picture("Tint", item.statusGroup);
                item.statusLabel = Label("Label", item.statusGroup);
                // BoostButton uses the Button helper and therefore carries ButtonSound; it calls
                // SpendPremium.
                item.boostButton = Button("BoostButton", item.gameObject, item.SpendPremium);
                item.boostLabel = Label("Label", item.boostButton);
                return item.gameObject;
            });
        }

        static GameObject ResetOptionRow()
        {
            return Host.BuildAsset(() =>
            {
                ResetOptionItem item = Row<ResetOptionItem>("ResetOptionItem");
                Clickable(item);
                item.titleLabel = Label("Title", item.gameObject);
                item.populationLabel = Label("Population", item.gameObject);
                item.costLabel = Label("Cost", item.gameObject);
                // Three star images, Star0 to Star2, added after the row's other labels; the two
                // colours are set explicitly, as in Resource.
                item.stars = new List<Image>();
                for (int i = 0; i < 3; ++i)
                {
                    item.stars.Add(Picture("Star" + i, item.gameObject));
                }
                item.starLockedColor = Color.grey;
                item.starUnlockedColor = Color.white;
                return item.gameObject;
            });
        }

        static GameObject HistoryRow(string name)
        {
            // One builder serves both the HistoryTitle and HistoryItem templates; only the root
            // name differs. Note that dayText sits on a child named Season and unlockText on one
            // named Reward.
            return Host.BuildAsset(() =>
            {
                HistoryItem item = Row<HistoryItem>(name);
                item.background = Picture("Background", item.gameObject);
                item.dayText = Label("Season", item.gameObject);
                item.peopleText = Label("People", item.gameObject);
                item.starsText = Label("Stars", item.gameObject);
                item.unlockText = Label("Reward", item.gameObject);
                return item.gameObject;
            });
        }

        static GameObject IAPRow()
        {
            return Host.BuildAsset(() =>
            {
                IAPOptionItem item = Row<IAPOptionItem>("IAPOptionItem");
                item.title = Label("Title", item.gameObject);
                item.amount = Label("Amount", item.gameObject);
                item.info = Label("Info", item.gameObject);
                // banner holds the Banner object itself, while redBanner and greenBanner are
                // separately loaded sprites that are not applied here.
                item.banner = Picture("Banner", item.gameObject).gameObject;
                item.redBanner = Art<Sprite>("UI/BannerRed");
                item.greenBanner = Art<Sprite>("UI/BannerGreen");
                // The buy button calls the same OnClick that Clickable wires on other rows, but
                // through the sound-carrying Button helper; Price and Icon are its children.
                item.buyButton = Button("BuyButton", item.gameObject, item.OnClick);
                item.priceLabel = Label("Price", item.buyButton);
                item.buttonIcon = Picture("Icon", item.buyButton);
                item.adImage = Art<Sprite>("UI/WatchAd");
                item.mettleImage = Art<Sprite>("Economy/Premium");
                return item.gameObject;
            });
        }

        // Screens -------------------------------------------------------------------------------

        static void BuildHUD()
        {
            // HUD is the only screen built with order 0.
            HUD hud = MenuScene<HUD>("HUD", 0, false);
            GameObject screen = hud.gameObject;
            hud.dayGroup = UI("DayGroup", screen);
            hud.nightGroup = UI("NightGroup", screen);
            // The label is the button's own Text: Init looks it up after switching the button off.
            hud.endOfDayButton = Button("EndOfDayButton", screen, hud.OpenSummary);
            hud.endOfDayButton.AddComponent<Text>();
            hud.buildButton = Button("BuildButton", screen, hud.OpenBuild);
            // The build button carries a DOTweenAnimation next to its Button and ButtonSound.
            hud.buildButton.AddComponent<DOTweenAnimation>();
            hud.settingsButton = Button("SettingsButton", screen, hud.OpenSettings);
            Button("MainMenuButton", screen, hud.MainMenu);
            // The tutorial arrow starts inactive.
            hud.TutorialArrow = UI("TutorialArrow", screen);
            hud.TutorialArrow.SetActive(false);
            hud.sheen = Picture("Sheen", screen);
            // Sheen is an Image with its own DOTweenAnimation, separate from the one on the build
            // button.
            hud.sheen.gameObject.AddComponent<DOTweenAnimation>();

            // The building context menu: Building.ShowButtonArrow finds its "ContextButton(Clone)".
            GameObject context = UI("ContextMenu", screen);
            // The context menu is a plain child of the HUD screen with its own CanvasGroup, not a
            // separate scene.
            context.AddComponent<CanvasGroup>();
            ContextMenu contextMenu = context.AddComponent<ContextMenu>();
            contextMenu.itemLabel = Label("Label", context);
            contextMenu.group = UI("Buttons", context);
            // The context button template is built in place. Unity adds "(Clone)" to the name of
            // each instantiated copy, and its Button calls Click without ButtonSound.
            contextMenu.buttonPrefab = Host.BuildAsset(() =>
            {
                ContextButton button = Add<ContextButton>("ContextButton", null);
                button.gameObject.AddComponent<Button>().onClick.AddListener(button.Click);
                button.label = Label("Label", button.gameObject);
                button.icon = Picture("Icon", button.gameObject);
                return button.gameObject;
            });
        }

        static void BuildBuild()
        {
            // The Build screen sits at order 1 and holds a scroll list of BuildRow templates.
            BuildMenu menu = MenuScene<BuildMenu>("Build", 1, false);
            GameObject screen = menu.gameObject;
            menu.scrollPanel = ScrollPanel("Items", screen);
            menu.itemPrefab = BuildRow();
            // Blocker is a bare child that starts active.
            menu.blocker = UI("Blocker", screen);
            // CloseButton is not stored in any field; its only link to the screen is the Close
            // listener.
            Button("CloseButton", screen, menu.Close);
        }

        static void BuildSettings()
        {
            // Settings is a popup at order 3.
            Settings settings = MenuScene<Settings>("Settings", 3, true);
            GameObject screen = settings.gameObject;
            settings.contentAnchor = UI("Content", screen);
            settings.titleLabel = Label("Title", settings.contentAnchor);
            Button("CancelButton", settings.contentAnchor, settings.Cancel);

            // MainOptions, Flags, History and Credits are sibling panels under Content, and each
            // carries its own CanvasGroup.
            settings.mainOptions = UI("MainOptions", settings.contentAnchor);
            settings.mainOptions.AddComponent<CanvasGroup>();
            // A press flips the ToggleButton, which sends its new state.
            settings.soundToggle = Add<ToggleButton>("SoundToggle", settings.mainOptions);
            settings.soundToggle.onValueChanged.AddListener(settings.SoundChanged);
            settings.soundLabel = Label("Label", settings.soundToggle.gameObject);
            settings.notifyToggle = Add<ToggleButton>("NotifyToggle", settings.mainOptions);
            settings.notifyToggle.onValueChanged.AddListener(settings.NotifyChanged);
            settings.notifyLabel = Label("Label", settings.notifyToggle.gameObject);
            settings.flagButton = Button("LanguageButton", settings.mainOptions, settings.FlagsClick);
            settings.languageLabel = Label("Label", settings.flagButton);
            settings.langIcon = Picture("Flag", settings.flagButton);
            // Each of these four buttons is passed straight into Label, so its label is the
            // button's only child besides nothing else, and only the label is kept in a field.
            settings.facebookLabel = Label("Label", Button("FacebookButton", settings.mainOptions, settings.Facebook));
            settings.termsLabel = Label("Label", Button("TermsButton", settings.mainOptions, settings.TermsNConditions));
            settings.creditsLabel = Label("Label", Button("CreditsButton", settings.mainOptions, settings.Credits));
            settings.historyLabel = Label("Label", Button("HistoryButton", settings.mainOptions, settings.SeasonHistory));

            settings.flags = UI("Flags", settings.contentAnchor);
            settings.flags.AddComponent<CanvasGroup>();
            for (int i = 0; i < s_Flags.Length; ++i)
            {
                // i is copied first because a for-loop variable is a single variable shared by
                // every closure. Without the copy, every flag would call SetLanguage(12), the
                // value i holds when the loop ends. With the copy, the button named s_Flags[3]
                // calls SetLanguage(3).
                int language = i;
                GameObject flag = Button(s_Flags[i], settings.flags, () => settings.SetLanguage(language));
                // The first child marks the language in use.
                UI("Selected", flag).SetActive(false);
                // Buttons are appended in s_Flags order, so a button's index in settings.Flags
                // equals the language number its click passes to SetLanguage.
                settings.Flags.Add(flag.GetComponent<Button>());
            }

            settings.scroll = ScrollPanel("History", settings.contentAnchor);
            // The history and credits lists each get a CanvasGroup on the panel object, matching
            // MainOptions and Flags.
            settings.scroll.gameObject.AddComponent<CanvasGroup>();
            // Title and entry rows come from the same builder and differ only in their root name.
            settings.historyTitlePrefab = HistoryRow("HistoryTitle");
            settings.historyPrefab = HistoryRow("HistoryItem");

            settings.creditsScroll = ScrollPanel("Credits", settings.contentAnchor);
            settings.creditsScroll.gameObject.AddComponent<CanvasGroup>();
            // The three credit templates are parented to Content, not to the credits list, and
            // start inactive.
            settings.creditMain = CreditLine("CreditMain", settings.contentAnchor);
            settings.creditSub = CreditLine("CreditSub", settings.contentAnchor);
            settings.creditHead = CreditLine("CreditHead", settings.contentAnchor);
        }

        /// <summary>
        /// A line of the credits, copied for each line of UI/Credits into the credits list.
        /// </summary>
        static GameObject CreditLine(string name, GameObject parent)
        {
            GameObject line = UI(name, parent);
            // Text and ScrollMenuItem sit on the same object, so any copy of the line carries both
            // components.
            line.AddComponent<Text>();
            line.AddComponent<ScrollMenuItem>();
            // Being inactive keeps the template itself hidden; only its copies are meant to show.
            line.SetActive(false);
            return line;
        }

        static void BuildDaySummary()
        {
            // The day summary is a full screen at order 1.
            DaySummary summary = MenuScene<DaySummary>("DaySummary", 1, false);
            GameObject screen = summary.gameObject;
            // Background holds the title, summary text, bear and the three stars; the lists and
            // reward zone sit directly under the screen.
            summary.background = UI("Background", screen);
            summary.titleLabel = Label("Title", summary.background);
            summary.summaryText = Label("Summary", summary.background);
            summary.bearSprite = Bear("Bear", summary.background);
            summary.stars = Stars(summary.background);
            summary.scrollPanel = ScrollPanel("People", screen);
            summary.personItemPrefab = SummaryPersonRow();

            summary.rewardZone = UI("Rewards", screen);
            summary.rewardLabel = Label("Label", summary.rewardZone);
            summary.rewardItems = new List<RewardItem>();
            // Always three reward items, Reward0 to Reward2, with Morale built after them as a
            // fourth RewardItem kept in its own field.
            for (int i = 0; i < 3; ++i)
            {
                summary.rewardItems.Add(Reward("Reward" + i, summary.rewardZone));
            }
            summary.moraleItem = Reward("Morale", summary.rewardZone);

            // A second scroll list holds the reset options, separate from the people list.
            summary.resetScrollPanel = ScrollPanel("ResetOptions", screen);
            summary.resetOptionPrefab = ResetOptionRow();
            // ResetButton is kept only through its label; ContinueButton is kept as a GameObject.
            summary.resetButtonLabel = Label("Label", Button("ResetButton", screen, summary.CheckRestart));
            summary.continueButton = Button("ContinueButton", screen, summary.CheckContinue);
        }

        static void BuildDaySummaryPopup()
        {
            // This popup is built as a scene at order 4, not as a path-loaded prefab like
            // GenericPopup.
            DaySummaryPopup popup = MenuScene<DaySummaryPopup>("DaySummaryPopup", 4, true);
            popup.contentAnchor = UI("Content", popup.gameObject);
            popup.titleLabel = Label("Title", popup.contentAnchor);
            popup.messageLabel = Label("Message", popup.contentAnchor);
            popup.bearQuoteLabel = Label("BearQuote", popup.contentAnchor);
            popup.bearImage = Bear("Bear", popup.contentAnchor);
            popup.group = UI("Buttons", popup.contentAnchor);
            popup.buttonPrefab = PopupButton("Button");
            popup.positiveButtonPrefab = PopupButton("PositiveButton");
            popup.negativeButtonPrefab = PopupButton("NegativeButton");
            // Beyond the three option kinds GenericPopup has, this popup gets a fourth template,
            // MettleButton.
            popup.spendMettlePrefab = PopupButton("MettleButton");
        }

        static void BuildSeasonSummary()
        {
            SeasonSummary summary = MenuScene<SeasonSummary>("SeasonSummary", 1, false);
            GameObject screen = summary.gameObject;
            // The title sits directly under the screen; the rating texts and stars go under
            // Rating.
            summary.titleLabel = Label("Title", screen);
            summary.ratingZone = UI("Rating", screen);
            summary.ratingLabel = Label("Label", summary.ratingZone);
            summary.completeLabel = Label("CompleteLabel", summary.ratingZone);
            summary.completeText = Label("Complete", summary.ratingZone);
            summary.stars = Stars(summary.ratingZone);
            summary.bear = Bear("Bear", screen);
            // Info is a bare child with no components beyond its RectTransform.
            summary.info = UI("Info", screen);
            summary.rewardZone = UI("Reward", screen);
            summary.rewardLabel = Label("Label", summary.rewardZone);
            summary.rewardIcon = Picture("Icon", summary.rewardZone);
            summary.rewardName = Label("Name", summary.rewardZone);
            // Only the continue button calls back into the screen; all other parts are plain
            // fields.
            summary.continueButton = Button("ContinueButton", screen, summary.Continue);
        }

        static void BuildQuestMenu()
        {
            QuestMenu menu = MenuScene<QuestMenu>("QuestMenu", 1, false);
            // A single list holds two row types, so the quest and challenge templates are both
            // added to the same panel.
            menu.scrollPanel = ScrollPanel("Quests", menu.gameObject);
            menu.questPrefab = QuestRow();
            menu.challengePrefab = ChallengeRow();
        }

        static void BuildCraftMenu()
        {
            CraftMenu menu = MenuScene<CraftMenu>("CraftMenu", 1, false);
            // Craft and inventory templates also share one list.
            menu.scrollPanel = ScrollPanel("Items", menu.gameObject);
            menu.itemPrefab = CraftRow();
            menu.inventoryItemPrefab = InventoryRow();
        }

        static void BuildTaskAssignMenu()
        {
            // TaskAssignMenu sits at order 2, and everything is built under Content.
            TaskAssignMenu menu = MenuScene<TaskAssignMenu>("TaskAssignMenu", 2, false);
            menu.contentAnchor = UI("Content", menu.gameObject);
            GameObject content = menu.contentAnchor;
            menu.titleLabel = Label("Title", content);
            Button("CancelButton", content, menu.Cancel);

            menu.itemBackground = UI("ItemBackground", content);
            menu.taskImage = Picture("TaskImage", content);
            menu.taskLabel = Label("TaskLabel", content);
            menu.descriptionLabel = Label("Description", content);
            menu.timeIcon = UI("TimeIcon", content);
            menu.timeLabel = Label("Time", content);

            // These three ResourceItems get no Button, unlike the three below.
            menu.energyResource = Resource("Energy", content);
            menu.skillResource = Resource("Skill", content);
            menu.requiredBuilding = Resource("RequiredBuilding", content);
            // Three clickable resources, Resource0 to Resource2. Each Button sits on the
            // ResourceItem's own object, calls its Click and has no ButtonSound.
            for (int i = 0; i < 3; ++i)
            {
                ResourceItem resource = Resource("Resource" + i, content);
                resource.gameObject.AddComponent<Button>().onClick.AddListener(resource.Click);
                menu.resources.Add(resource);
            }

            menu.rewardGroup = UI("Rewards", content);
            menu.rewardLabel = Label("Label", menu.rewardGroup);
            menu.rewardItems = new List<RewardItem>();
            // Four reward items here, unlike the three used elsewhere in this file.
            for (int i = 0; i < 4; ++i)
            {
                menu.rewardItems.Add(Reward("Reward" + i, menu.rewardGroup));
            }

            // Five person slots, Slot0 to Slot4. Each slot's root Button calls OnClick, and slots
            // are added to personSlots in index order.
            for (int i = 0; i < 5; ++i)
            {
                PersonSlotItem slot = Add<PersonSlotItem>("Slot" + i, content);
                slot.gameObject.AddComponent<Button>().onClick.AddListener(slot.OnClick);
                slot.icon = Picture("Icon", slot.gameObject);
                slot.nameLabel = Label("Name", slot.gameObject);
                slot.addIcon = Picture("Add", slot.gameObject);
                menu.personSlots.Add(slot);
            }

            menu.scrollPanel = ScrollPanel("People", content);
            menu.itemPrefab = AssignPersonRow();
            // The start button is made with Add<Button>, so the field holds the Button component
            // rather than a GameObject and carries no ButtonSound.
            menu.startTaskButton = Add<Button>("StartButton", content);
            menu.startTaskButton.onClick.AddListener(menu.AttemptStartTask);
        }

        static void BuildAcceleratePopup()
        {
            // AcceleratePopup is a popup at order 4.
            AcceleratePopup popup = MenuScene<AcceleratePopup>("AcceleratePopup", 4, true);
            popup.contentAnchor = UI("Content", popup.gameObject);
            GameObject content = popup.contentAnchor;
            popup.title = Label("Title", content);
            popup.targetText = Add<TextMeshProUGUI>("Target", content);
            popup.quote = Add<TextMeshProUGUI>("Quote", content);
            popup.bearImage = Bear("Bear", content);
            popup.skipTime = Label("SkipTime", content);
            // The energy and the two resource slots here are RewardItems, not ResourceItems.
            popup.energyResource = Reward("Energy", content);
            popup.resource1 = Reward("Resource1", content);
            popup.resource2 = Reward("Resource2", content);
            // All three buttons are made with Add<Button>, so the fields hold Button components,
            // none has ButtonSound, and each listener is added after creation.
            popup.confirm = Add<Button>("ConfirmButton", content);
            popup.confirm.onClick.AddListener(popup.Confrim);
            // The cost label is a child of the confirm button.
            popup.mettleCost = Label("Cost", popup.confirm.gameObject);
            popup.cancel = Add<Button>("CancelButton", content);
            popup.cancel.onClick.AddListener(popup.Cancel);
            popup.AdButton = Add<Button>("AdButton", content);
            popup.AdButton.onClick.AddListener(popup.WatchAd);
        }

        static void BuildInAppPurchasePopup()
        {
            // InAppPurchasePopup sits at order 5, the highest order in this file.
            IAPMenu menu = MenuScene<IAPMenu>("InAppPurchasePopup", 5, true);
            menu.contentAnchor = UI("Content", menu.gameObject);
            menu.titleLabel = Label("Title", menu.contentAnchor);
            Button("CloseButton", menu.contentAnchor, menu.Close);
            menu.scrollPanel = ScrollPanel("Options", menu.contentAnchor);
            menu.IAPItem = IAPRow();
            menu.restoreButton = Button("RestoreButton", menu.contentAnchor, menu.Restore);
            // Wait is placed under the screen object rather than Content and starts inactive.
            menu.waitObject = UI("Wait", menu.gameObject);
            menu.waitObject.SetActive(false);
        }

        static void BuildQuestAttemptPanel()
        {
            // QuestAttemptPanel is a full screen at order 2.
            QuestAttemptPanel panel = MenuScene<QuestAttemptPanel>("QuestAttemptPanel", 2, false);
            GameObject screen = panel.gameObject;
            panel.titleLabel = Label("Title", screen);
            // The story object wraps a TextMeshPro label one level down; storyLabelObject and
            // storyLabel refer to different objects.
            panel.storyLabelObject = UI("Story", screen);
            panel.storyLabel = Add<TextMeshProUGUI>("Label", panel.storyLabelObject);
            panel.skipLabel = Label("SkipLabel", screen);

            // Spinner groups the background, fill, arrow, chance scale, outcome texts and effects.
            panel.spinner = UI("Spinner", screen);
            panel.spinnerBackground = Picture("Background", panel.spinner);
            panel.spinnerFill = Picture("Fill", panel.spinner);
            panel.spinnerArrow = UI("Arrow", panel.spinner);
            // ParticleSystem is added through Add, so the arrow effect sits on its own child under
            // Arrow.
            panel.arrowEffect = Add<ParticleSystem>("ArrowEffect", panel.spinnerArrow);
            panel.chanceScale = UI("Chance", panel.spinner);
            panel.chanceTextLabel = Label("Label", panel.chanceScale);
            panel.chanceValueLabel = Label("Value", panel.chanceScale);
            panel.winState = Label("WinState", panel.spinner);
            panel.failText = Label("FailText", panel.spinner);
            panel.winEffect = Add<ParticleSystem>("WinEffect", panel.spinner);
            panel.winRays = UI("WinRays", panel.spinner);
            panel.redOutline = UI("RedOutline", panel.spinner);
            // The red outline starts inactive.
            panel.redOutline.SetActive(false);

            // Five team places, each with its portrait (named by its Text) and skill and morale marks.
            panel.personAnchor = UI("People", screen);
            // A HorizontalLayoutGroup lays the five places out in a row, in child order.
            panel.personAnchor.AddComponent<HorizontalLayoutGroup>();
            for (int i = 0; i < 5; ++i)
            {
                GameObject person = UI("Person" + i, panel.personAnchor);
                // Index i in personIcons, leadershipIcons and moraleIcons always refers to the
                // same Person i; the Name label is a child of the portrait.
                Image portrait = Picture("Portrait", person);
                Label("Name", portrait.gameObject);
                panel.personIcons.Add(portrait);
                panel.leadershipIcons.Add(Picture("Skill", person).gameObject);
                panel.moraleIcons.Add(Picture("Morale", person).gameObject);
            }

            GameObject resources = UI("Resources", screen);
            panel.resourcesLabel = Label("Label", resources);
            panel.energyResource = Resource("Energy", resources);
            for (int i = 0; i < 3; ++i)
            {
                ResourceItem resource = Resource("Resource" + i, resources);
                panel.resources.Add(resource);
                // resourceTexts holds the same Text objects as each resource's label, so the two
                // lists stay index-aligned.
                panel.resourceTexts.Add(resource.label);
            }
            // Parts the failed attempt's fall animation hides and drops.
            for (int i = 0; i < 3; ++i)
            {
                // Fall0 to Fall2 are bare children of Resources, listed in index order.
                panel.RecourceFallRef.Add(UI("Fall" + i, resources));
            }

            GameObject rewards = UI("Rewards", screen);
            panel.rewardLabel = Label("Label", rewards);
            for (int i = 0; i < 3; ++i)
            {
                RewardItem reward = Reward("Reward" + i, rewards);
                panel.rewardItems.Add(reward);
                // rewardIcons holds each reward's Background object, index-aligned with
                // rewardItems.
                panel.rewardIcons.Add(reward.background.gameObject);
            }
            // ResourceReward is a fourth RewardItem kept in its own field, outside rewardItems.
            panel.resourceReward = Reward("ResourceReward", rewards);

            panel.startButton = Button("StartButton", screen, panel.AttemptStart);
            // The start button also carries an Outline effect.
            panel.startButton.AddComponent<Outline>();
            // ClickToWin is a full sound-carrying button that calls SkipSpin.
            panel.clickToWin = Button("ClickToWin", screen, panel.SkipSpin);
            // The cost goes to the button's first Text, the title to the second.
            panel.retryButton = Button("RetryButton", screen, panel.Retry);
            Label("Cost", panel.retryButton);
            panel.retryButtonText = Label("Title", panel.retryButton);
            // The ad, cancel and continue buttons all use the Button helper, so each carries
            // ButtonSound.
            panel.adButton = Button("AdButton", screen, panel.WatchAd);
            panel.cancelButton = Button("CancelButton", screen, panel.Cancel);
            panel.continueButton = Button("ContinueButton", screen, panel.Continue);
        }

        static void BuildMainMenu()
        {
            // The main menu has one Play button; only that button's label is kept in a field.
            MainMenu menu = MenuScene<MainMenu>("MainMenu", 1, false);
            menu.buttonLabel = Label("Label", Button("PlayButton", menu.gameObject, menu.Play));
        }
    }
}
