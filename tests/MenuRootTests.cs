using System.Collections.Generic;
using Jet.Menus;
using StandIn;
using UnityEngine;
using Xunit;

/// <summary>
/// A layer that counts what MenuRoot calls on it; made by name from UI/MenuRootTests.xml.
/// </summary>
public class CountingMenuLayer : MenuLayer
{
    public static Dictionary<string, CountingMenuLayer> s_Made = new Dictionary<string, CountingMenuLayer>();

    public int m_Entered;
    public int m_Exits;
    /// <summary>
    /// ExitPage refuses this many times before it lets the layer go, as a fading layer does.
    /// </summary>
    public int m_ExitRefusals;
    public List<int> m_EventsSeen = new List<int>();

    public override bool Instance()
    {
        s_Made[GetName()] = this;
        return base.Instance();
    }

    public override void EnterPage()
    {
        base.EnterPage();
        m_Entered++;
    }

    public override bool ExitPage(eMenuAction action = eMenuAction.eAction_Select)
    {
        m_Exits++;
        if (m_ExitRefusals > 0)
        {
            m_ExitRefusals--;
            return false;
        }
        return base.ExitPage(action);
    }

    public override void Process()
    {
        base.Process();
        if (MenuRoot.Instance().GetMenuVars().MenuEvent != EVENT_NONE)
        {
            m_EventsSeen.Add(MenuRoot.Instance().GetMenuVars().MenuEvent);
        }
    }
}

/// <summary>
/// The SVG menus started as Game's startup starts them (Game itself is not in the build yet): the
/// boot list, the load screen hidden, the second stage, then the seven menu lists, each polled
/// until it is loaded. The scene holds what the main scene gives the menus: InputManager, then
/// MenuRoot.
/// </summary>
public class MenuRootTests : GameStart
{
    static readonly string[] MenuLists =
    {
        "UI/HUD.xml", "UI/Frontend.xml", "UI/BuildMenu.xml", "UI/Popups.xml", "UI/TaskMenus.xml", "UI/DaySummary.xml", "UI/MainMenus.xml",
    };

    MenuRoot BootMenus()
    {
        Host.RegisterScene("main", () =>
        {
            new GameObject("InputManager").AddComponent<InputManager>();
            new GameObject("MenuRoot").AddComponent<MenuRoot>();
        });
        Host.LoadFirstScene("main");
        Host.Step();

        MenuRoot root = MenuRoot.Instance();
        root.BootStrapInit("UI/BootMenu.xml");
        Host.Step();
        MenuLayerLoadScreen.GetInstance().SetLoadScreen(false);
        Host.Step();
        root.SecondStageInit();
        foreach (string list in MenuLists)
        {
            Host.Step();
            root.LoadAdditiveMenuList(list, true);
            for (int frame = 0; frame < 50 && !root.PollAdditiveMenuListLoad(); frame++)
            {
                Host.Step();
            }
            Assert.True(root.PollAdditiveMenuListLoad(), list);
        }
        Assert.Empty(Host.Exceptions);
        return root;
    }

    /// <summary>
    /// Boots, then adds the counting layers.
    /// </summary>
    MenuRoot BootWithCountingLayers()
    {
        MenuRoot root = BootMenus();
        CountingMenuLayer.s_Made.Clear();
        root.LoadAdditiveMenuList("UI/MenuRootTests.xml", false);
        return root;
    }

    static void Tap(Vector2 screenPos)
    {
        Host.Input.MousePosition = screenPos;
        Host.Input.SetMouseButton(0, true);
        Host.Step();
        Host.Input.SetMouseButton(0, false);
        Host.Step();
    }

    [Fact]
    public void StartMenuExitsTheOldMenuThenEntersTheNew()
    {
        MenuRoot root = BootWithCountingLayers();
        CountingMenuLayer summary = CountingMenuLayer.s_Made["Summary"];
        CountingMenuLayer challenge = CountingMenuLayer.s_Made["Challenge"];

        root.StartMenu("Summary", false);
        Assert.True(root.IsChangingMenu());
        Host.Step();
        Assert.Equal("Summary", root.GetCurrentMenuName());
        Assert.False(root.IsChangingMenu());
        Assert.Equal(1, summary.m_Entered);
        Assert.True(summary.HasFocus());

        // The old menu stays current until its layer lets go.
        summary.m_ExitRefusals = 2;
        root.StartMenu("Challenge", false);
        Host.Run(2);
        Assert.Equal("Summary", root.GetCurrentMenuName());
        Assert.True(root.IsChangingMenu());
        Assert.False(summary.HasFocus());
        Assert.Equal(0, challenge.m_Entered);

        Host.Step();
        Assert.Equal("Challenge", root.GetCurrentMenuName());
        Assert.Equal(3, summary.m_Exits);
        Assert.Equal(1, challenge.m_Entered);
        Assert.Equal(1, summary.m_Entered);
        Assert.True(challenge.HasFocus());
    }

    [Fact]
    public void TapOnAButtonPostsItsEventAndKeepsTheTouchFromTheCamera()
    {
        MenuRoot root = BootWithCountingLayers();
        CountingMenuLayer summary = CountingMenuLayer.s_Made["Summary"];
        root.StartMenu("Summary", false);
        Host.Step();

        // ConfirmButton sits at (1160, 900) of a 1920 by 1080 document, y down; the screen is the
        // same size, y up.
        Host.Input.MousePosition = new Vector2(1160, 180);
        Host.Input.SetMouseButton(0, true);
        Host.Step();
        Assert.True(InputManager.Instance().IsInputConsumed());
        Assert.True(summary.HasAMenuOptionGotFocus());
        Assert.Equal(MenuLayer.EVENT_NONE, root.GetMenuVars().MenuEvent);

        Host.Input.SetMouseButton(0, false);
        Host.Step();
        Assert.Equal(MenuLayer.EVENT_CONFIRM, root.GetMenuVars().MenuEvent);

        // The layer reads it on the next frame; nobody takes it, so it is dropped.
        Host.Step();
        Assert.Equal(new List<int> { MenuLayer.EVENT_CONFIRM }, summary.m_EventsSeen);
        Assert.Equal(MenuLayer.EVENT_NONE, root.GetMenuVars().MenuEvent);

        // Away from the button a tap posts nothing and the camera keeps the touch.
        Tap(new Vector2(200, 900));
        Assert.Equal(MenuLayer.EVENT_NONE, root.GetMenuVars().MenuEvent);
        Assert.False(InputManager.Instance().IsInputConsumed());
    }

    [Fact]
    public void AQueuedPopupShowsOnceTheShownOneIsRemoved()
    {
        MenuRoot root = BootWithCountingLayers();
        CountingMenuLayer summary = CountingMenuLayer.s_Made["Summary"];
        CountingMenuLayer first = CountingMenuLayer.s_Made["FirstPopup"];
        CountingMenuLayer second = CountingMenuLayer.s_Made["SecondPopup"];
        root.StartMenu("Summary", false);
        Host.Step();

        root.QueuePopup("FirstPopup");
        root.QueuePopup("SecondPopup");
        Host.Step();
        Assert.True(root.IsPopupShown());
        Assert.True(root.IsPopupQueued());
        Assert.Equal(1, first.m_Entered);
        Assert.Equal(0, second.m_Entered);
        Assert.True(first.HasFocus());
        Assert.False(summary.HasFocus());

        // The menu under the popup takes no tap.
        Tap(new Vector2(1160, 180));
        Host.Step();
        Assert.Empty(summary.m_EventsSeen);

        root.RemovePopup("FirstPopup");
        Assert.Equal(1, first.m_Exits);
        Host.Step();
        Assert.Equal(1, second.m_Entered);
        Assert.True(root.IsPopupShown());
        Assert.False(root.IsPopupQueued());

        root.RemovePopup("SecondPopup");
        Host.Step();
        Assert.False(root.IsPopupShown());
        Assert.True(summary.HasFocus());
    }
}
