using System.Collections.Generic;
using System.Reflection;
using Jet;

/// <summary>
/// The game's own debug hooks, ticked by Game.Update after the debug menu. It gives each
/// GameConfig.GameCheats flag a toggle under CHEATS/FLAGS, titled with the flag's state.
/// </summary>
public class GameDebug : Singleton<GameDebug>
{
    Dictionary<DebugMenu.DebugMenuEntry, FieldInfo> m_CheatEntries = new Dictionary<DebugMenu.DebugMenuEntry, FieldInfo>();

    private GameDebug()
    {
        foreach (FieldInfo field in typeof(GameConfig.GameCheats).GetFields(BindingFlags.Public | BindingFlags.Static))
        {
            FieldInfo cheat = field;
            DebugMenu.DebugMenuEntry entry = DebugMenu.Instance().AddDebugMenuItem("CHEATS/FLAGS", cheat.Name, () => { cheat.SetValue(null, !(bool)cheat.GetValue(null)); });
            m_CheatEntries.Add(entry, cheat);
        }
    }

    /// <summary>
    /// Titles are refreshed only while the menu is open; a flag can also change from a loaded
    /// save (ENABLE_PROTOTYPE_MENU).
    /// </summary>
    public void Update()
    {
        if (!DebugMenu.Instance().IsOpen())
        {
            return;
        }

        foreach (KeyValuePair<DebugMenu.DebugMenuEntry, FieldInfo> cheat in m_CheatEntries)
        {
            cheat.Key.Title = cheat.Value.Name + ((bool)cheat.Value.GetValue(null) ? " : ON" : " : OFF");
        }
    }
}
