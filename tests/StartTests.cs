using UnityEngine;
using Xunit;

public class StartTests : GameStart
{
    [Fact]
    public void InitLoadsMainWhereEngineWakes()
    {
        RunIsolated(nameof(EngineWakesInMain));
    }

    void EngineWakesInMain()
    {
        StartPlayer(5);

        // AppRoot leaves "main" for good at once (SceneManager keeps it across loads); the menu
        // system stays there.
        Engine engine = GameObject.Find("AppRoot").GetComponent<Engine>();
        Assert.Equal("main", MenuSystem.Instance().gameObject.scene.name);
        Assert.Same(engine, Engine.Instance());
    }
}
