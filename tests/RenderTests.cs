using StandIn;
using UnityEngine;
using Xunit;

/// <summary>
/// The island's rendering (a supporting job): the shadow map follows the buildings that
/// stand, the scenery runs without error.
/// </summary>
public class RenderTests : TouchPlay
{
    const int ShadowCasters = 9;

    [Fact]
    public void ShadowsFollowTheBuildingsThatStand()
    {
        RunAfterTutorial(nameof(PickUpTheShelterAndPutItDown));
    }

    void PickUpTheShelterAndPutItDown()
    {
        StartPlaying();
        Building shelter = Jet.Singleton<WorldObjectManager>.Instance().GetBuildingsByID("Shelter")[0];
        GameObject look = shelter.transform.GetChild(0).gameObject;
        Assert.Equal(ShadowCasters, look.layer);
        Texture2D shadows = ShadowCamera.Instance().m_GeneratedTexture;
        Assert.NotNull(shadows);

        // Picked up, the shelter casts no shadow; put down again, it does and the map is redrawn.
        FingerDown(SpotOn(shelter));
        Host.Run(35);
        Assert.True(shelter.IsBeingDragged());
        Assert.Equal(0, look.layer);
        LiftFinger();
        Host.Run(2);
        Assert.Equal(ShadowCasters, look.layer);
        Assert.NotSame(shadows, ShadowCamera.Instance().m_GeneratedTexture);
        Assert.True(ShadowCamera.Instance().m_GeneratedTexture != null);

        // The scenery runs on without error for a while.
        RunUntil(() => Host.FrameCount % 300 == 0, 301);
    }
}
