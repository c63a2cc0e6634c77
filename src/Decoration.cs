/*
 * Adds a Remove button (id "R") to decorations in the idle state, after the buttons the base
 * Building adds.
 */
using System.Collections.Generic;
using SyraDex;

public class Decoration : Building
{
    protected override void PopulateContextButtonsData(List<HUDContextButtonData> data)
    {
        base.PopulateContextButtonsData(data);

        if (m_BuildState == BuildState.eBuildState_Idle)
        {
            data.Add(new HUDContextButtonData("AssetManager/SVG/PNG/ContextButtonIcons/ContextIcon_Remove", "Remove", "R"));
        }
    }
}
