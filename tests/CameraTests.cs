using System.Linq;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Camera control and world picking, as a player who has done the tutorial: a finger pans
/// the island, the wheel zooms, a tap picks a building or a villager; the view stays within the
/// island's bounds and touches that menus take do not reach the world.
/// </summary>
public class CameraTests : TouchPlay
{
    static readonly Plane s_Ground = new Plane(Vector3.up, Vector3.zero);

    [Fact]
    public void PanZoomAndPickBuildingAndVillager()
    {
        RunAfterTutorial(nameof(PanZoomAndPick));
    }

    void PanZoomAndPick()
    {
        StartPlaying();
        Camera camera = CameraController.GetInstance().GetCamera();

        // A finger drags the island along with it: past the 50 px that tell a pan from a tap, the
        // ground under the finger stays under it.
        Vector3 start = new Vector3(1200f, 540f, 0f);
        FingerDown(start);
        MoveFinger(start + new Vector3(-60f, 0f, 0f));
        Vector3 grabbed = GroundUnder(start + new Vector3(-60f, 0f, 0f));
        Vector3 end = new Vector3(700f, 600f, 0f);
        for (int i = 1; i <= 10; ++i)
        {
            MoveFinger(Vector3.Lerp(start + new Vector3(-60f, 0f, 0f), end, i / 10f));
        }
        Host.Run(20);
        Assert.True(Vector3.Distance(grabbed, GroundUnder(end)) < 0.2f);

        // Flicked and let go, the view glides on.
        MoveFinger(end + new Vector3(-100f, 0f, 0f));
        MoveFinger(end + new Vector3(-200f, 0f, 0f));
        LiftFinger();
        Vector3 released = camera.transform.position;
        Host.Run(5);
        Assert.True(camera.transform.position.x > released.x + 0.1f);
        Host.Run(60);

        // The wheel zooms in about the pointer, tilting the view down less.
        float fov = camera.fieldOfView;
        float pitch = camera.transform.rotation.eulerAngles.x;
        Host.Input.MousePosition = new Vector3(960f, 540f, 0f);
        Host.Input.SetAxis("Mouse ScrollWheel", 0.5f);
        Host.Step();
        Host.Input.SetAxis("Mouse ScrollWheel", 0f);
        Host.Step();
        Assert.Equal(fov - 7.5f, camera.fieldOfView, 3);
        Assert.True(camera.transform.rotation.eulerAngles.x < pitch);

        // A tap on a building selects it; its name heads the context menu.
        Building shelter = Jet.Singleton<WorldObjectManager>.Instance().GetBuildingsByID("Shelter")[0];
        Tap(ScreenOf(shelter.transform.position + Vector3.up));
        Assert.Same(shelter, Jet.Singleton<WorldObjectManager>.Instance().GetSelectedBuilding());
        Host.Step();
        ContextMenu contextMenu = (ContextMenu)Object.FindObjectsOfType(typeof(ContextMenu))[0];
        Assert.Equal(shelter.GetLocalisedName(), contextMenu.itemLabel.text);

        // A tap on a villager offers its character; pressing that opens the character menu on it.
        AICharacter villager = Jet.Singleton<AIManager>.Instance().GetAllCharacters().First(x => InSight(x.gameObject));
        Tap(ScreenOf(villager.transform.position + new Vector3(0f, 0.9f, 0f)));
        CharacterMenu characterMenu = CharacterMenu.Instance();
        Assert.True(characterMenu.characterButton.activeSelf);
        Assert.Equal(villager.GetPerson().Name, characterMenu.buttonName.text);
        Click(characterMenu.characterButton);
        Host.Run(10);
        Assert.Equal(villager.GetPerson().Name, characterMenu.nameLabel.text);
        Assert.Equal(1f, characterMenu.GetComponent<CanvasGroup>().alpha);
    }

    [Fact]
    public void ViewStaysOverTheIslandAndZoomWithinItsLimits()
    {
        RunAfterTutorial(nameof(PanAndZoomToTheLimits));
    }

    void PanAndZoomToTheLimits()
    {
        StartPlaying();
        CameraController controller = CameraController.GetInstance();
        Camera camera = controller.GetCamera();
        Vector3 centre = new Vector3(960f, 540f, 0f);

        // Dragged far up and left, then far down and right, the middle of the view stops at the
        // island's bounds (x 0..80, z -40..20).
        for (int i = 0; i < 6; ++i)
        {
            Drag(new Vector3(1700f, 200f, 0f), new Vector3(200f, 1000f, 0f));
        }
        Host.Run(60);
        Vector3 corner = GroundUnder(centre);
        Assert.Equal(controller.m_MaxViewX, corner.x, 2);
        Assert.Equal(controller.m_MinViewZ, corner.z, 2);
        for (int i = 0; i < 6; ++i)
        {
            Drag(new Vector3(200f, 1000f, 0f), new Vector3(1700f, 200f, 0f));
        }
        Host.Run(60);
        corner = GroundUnder(centre);
        Assert.Equal(controller.m_MinViewX, corner.x, 2);
        Assert.Equal(controller.m_MaxViewZ, corner.z, 2);

        // The wheel zooms no further than the closest and the widest view, the tilt going with it.
        Host.Input.MousePosition = centre;
        Host.Input.SetAxis("Mouse ScrollWheel", 10f);
        Host.Run(2);
        Assert.Equal(controller.m_minFOV, camera.fieldOfView);
        Assert.Equal(controller.m_MinPitch, camera.transform.rotation.eulerAngles.x, 2);
        Host.Input.SetAxis("Mouse ScrollWheel", -10f);
        Host.Run(2);
        Host.Input.SetAxis("Mouse ScrollWheel", 0f);
        Assert.Equal(controller.m_maxFOV, camera.fieldOfView);
        Assert.Equal(controller.m_MaxPitch, camera.transform.rotation.eulerAngles.x, 2);
    }

    [Fact]
    public void PansAndTouchesTheMenusTakeDoNotPick()
    {
        RunAfterTutorial(nameof(PanAndMenuTouches));
    }

    void PanAndMenuTouches()
    {
        StartPlaying();
        WorldObjectManager world = Jet.Singleton<WorldObjectManager>.Instance();
        Building shelter = world.GetBuildingsByID("Shelter")[0];
        Building spring = world.GetBuildingsByID("Spring")[0];

        // A finger that lands on a building and moves on pans; it picks nothing.
        BringIntoView(shelter.transform.position);
        Drag(ScreenOf(shelter.transform.position + Vector3.up), ScreenOf(shelter.transform.position + Vector3.up) + new Vector3(100f, 0f, 0f));
        Host.Run(30);
        Assert.Null(world.GetSelectedBuilding());

        // A tap on bare ground drops the selection.
        BringIntoView(spring.transform.position);
        Tap(ScreenOf(spring.transform.position + Vector3.up));
        Assert.Same(spring, world.GetSelectedBuilding());
        Tap(BareGround());
        Assert.Null(world.GetSelectedBuilding());

        // The context buttons sit over the island: a tap on one is the menu's, not the world's.
        Tap(ScreenOf(spring.transform.position + Vector3.up));
        Host.Run(10);
        Tap(new Vector3(960f, 180f, 0f));
        Host.Step();
        Assert.Same(spring, world.GetSelectedBuilding());
        Assert.Equal("TaskAssignMenu", MenuSystem.Instance().GetCurrentMenuName());
    }

    /// <summary>
    /// A screen point near the middle where the nearest thing seen is the ground.
    /// </summary>
    static Vector3 BareGround()
    {
        for (float y = 500f; y < 900f; y += 40f)
        {
            for (float x = 600f; x < 1400f; x += 40f)
            {
                RaycastHit hit;
                Vector3 screen = new Vector3(x, y, 0f);
                if (Physics.Raycast(CameraController.GetInstance().ScreenPointToRay(screen), out hit) && hit.collider.GetComponent<TerrainTier>() != null)
                {
                    return screen;
                }
            }
        }
        throw new Xunit.Sdk.XunitException("no bare ground in view");
    }

    /// <summary>
    /// Whether the villager is in the middle of the screen with nothing in front of it.
    /// </summary>
    static bool InSight(GameObject villager)
    {
        Vector3 screen = ScreenOf(villager.transform.position + new Vector3(0f, 0.9f, 0f));
        RaycastHit hit;
        return screen.x > 300f && screen.x < 1500f && screen.y > 300f && screen.y < 800f &&
            Physics.Raycast(CameraController.GetInstance().ScreenPointToRay(screen), out hit) && hit.collider.gameObject == villager;
    }

    /// <summary>
    /// The point of the camera's touch plane (y 0) seen at the screen position.
    /// </summary>
    static Vector3 GroundUnder(Vector3 screen)
    {
        Ray ray = CameraController.GetInstance().ScreenPointToRay(screen);
        float enter;
        s_Ground.Raycast(ray, out enter);
        return ray.GetPoint(enter);
    }
}
