using UnityEngine;
using Xunit;

public class StartTests : GameStart
{
    [Fact]
    public void InitLoadsMainWhereEngineWakes()
    {
        StartPlayer(5);

        Engine engine = GameObject.Find("AppRoot").GetComponent<Engine>();
        Assert.Equal("main", engine.gameObject.scene.name);
        Assert.Same(engine, Engine.Instance());
    }
}
