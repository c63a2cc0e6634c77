/*
 * Loads in-app purchase rows from the IAP economy table into a list that keeps table order, and
 * offers lookups by row ID and by store ID. ApplyProduct adds the premium reward of the product
 * matching a store ID to the player profile.
 */
using System.Collections.Generic;

public class IAPData
{
    public string m_ID = string.Empty;
    public int m_PremiumReward;
    public int m_CoinsReward;
    public int m_PremiumCost;
    public bool m_Consumable = true;
    public string m_BadgePhrase = string.Empty;
    public string m_StoreID = string.Empty;
    public string m_Icon = string.Empty;
    public string m_Price = string.Empty;
}

public class IAPDatabase : CSVDatabase
{
    List<IAPData> m_Data = new List<IAPData>();

	static IAPDatabase s_Instance = null;

	IAPDatabase() { }

	public static IAPDatabase Instance()
	{
		if (s_Instance == null)
		{
			s_Instance = new IAPDatabase();
		}

		return s_Instance;
	}

	public override void LoadDatabase()
	{
        // kick off async loading of the database
        Game.Instance().StartExternalCoroutine(LoadDatabaseAsync("Database/EconomyDatabase.IAP"));
    }
    protected override void ParseRow (CSVDatabase.CSVRow entry)
	{
		string checker = entry.GetString("ID");
		// Skips rows whose ID is empty or starts with //. Repeated IDs are all kept, and lookups
		// return the first match.
		if (!string.IsNullOrEmpty(checker) && !checker.StartsWith("//"))
		{
			IAPData workingEntry = new IAPData();
            workingEntry.m_ID = entry.GetString("ID");
            workingEntry.m_PremiumReward = entry.GetInteger("PremiumReward");
            workingEntry.m_BadgePhrase = entry.GetString("BadgePhrase");
            workingEntry.m_StoreID = entry.GetString("AppleGoogleID");
            workingEntry.m_Icon = entry.GetString("Icon");
            workingEntry.m_Price = entry.GetString("Price");
            workingEntry.m_CoinsReward = entry.GetInteger("NumCoins");
            workingEntry.m_PremiumCost = entry.GetInteger("PremiumCost");

            m_Data.Add(workingEntry);
		}
	}
    
    public List<IAPData> GetIAPOptions()
    {
        // Returns the internal list itself, so changes made by the caller alter the database.
        return m_Data;
    }

    public IAPData GetIAP(string id)
    {
        return m_Data.Find(x => x.m_ID == id);
    }

    public void ApplyProduct(string storeID)
    {
        // An unmatched store ID changes nothing. For a match, only m_PremiumReward is added to the
        // current premium balance.
        IAPData productFound = m_Data.Find(x => x.m_StoreID == storeID);

        if (productFound != null)
        {
            PlayerProfile.Instance().SetPremiumCoins(PlayerProfile.Instance().GetPremiumCoins() + productFound.m_PremiumReward);
        }
    }
}
