/*
 * Fills one inventory row with the name, sprite and owned amount of the resource at its index in
 * the craft menu's current items. A null list or an out-of-range index leaves the row unchanged.
 */
using UnityEngine.UI;

public class InventoryMenuItem : ScrollMenuItem 
{
	public Text label;
    public Text amountLabel;

    public override void Refresh(int index)
    {
        base.Refresh(index);
        var items = CraftMenu.Instance().GetCurrentItemsData();
        if( items != null && items.Count > index )
        {
            string resourceName = items[index].m_ID;
            label.text = ResourceDatabase.GetLocalisedName(resourceName);
            icon.sprite = ResourceDatabase.GetSprite(resourceName);
            amountLabel.text = PlayerProfile.Instance().GetResource(resourceName).ToString();
        }
    }
}
