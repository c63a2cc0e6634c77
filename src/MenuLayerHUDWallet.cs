using SyraDex;
using Jet.Menus;

/// <summary>
/// MenuLayerHUDWallet class
/// - Displays coins and premium coins
/// </summary>
public class MenuLayerHUDWallet : MenuLayer
{
	static private MenuLayerHUDWallet s_Instance = null;

	public MenuLayerHUDWallet()
	{
	
	}

	public static MenuLayerHUDWallet GetInstance()
	{
		return s_Instance;
	}

	//Called once at the start - instancing objects handled by menu system
	public override bool Instance()
	{
		bool bInstance = base.Instance();
		
		m_CoinsText = GetSVGResource().FindText("VAR:Coins");
		m_PremiumText = GetSVGResource().FindText("VAR:Premium");
		m_StoresText = GetSVGResource().FindText("VAR:Stores");		
		
		return bInstance;
	}
	
	//Called once at the start after all layers are instanced
	public override bool Initialize()
	{
		s_Instance = this;
		return base.Initialize();
	}
	
	//Called every call when entering this menu
	public override void EnterPage()
	{
		// Forces every label to be written on entry, even if the cached values match.
		RefreshValues(true);

		//Update Every time the menu is entered
		base.EnterPage();
	}
	
	//Called every time the menu is exited
	public override bool ExitPage(eMenuAction action = eMenuAction.eAction_Select)
	{
		//Update Every time the menu is exited
		if(!base.ExitPage(action))		
			return false;	
				
		return true;
	}	
	
	//Called every frame
	public override bool Animate()
	{
		bool bAnimated = base.Animate();
		
		return bAnimated;
	}

	public void RefreshValues(bool force)
	{
		int coins = PlayerProfile.Instance().GetCoins();
		int premium = PlayerProfile.Instance().GetPremiumCoins();
		
		if (coins != m_CoinsValue || force)
		{
			m_CoinsText.SetText(coins.ToString());
		}
		if (premium != m_PremiumValue || force)
		{
			m_PremiumText.SetText(premium.ToString());
		}

		int gameTime = PlayerProfile.Instance().GetGameTime();
		// Store text is refreshed only after more than 2 units of game time, or when forced.
		if (force || gameTime - m_StoresLastUpdate > 2)
		{
			ChallengeProgressData data = PlayerProfile.Instance().GetCurrentChallengeData();
			if (data == null)
			{
				// With no current challenge the store shows a placeholder instead of numbers.
				m_StoresText.SetText("-/-");
			}
			else
			{
				m_StoresText.SetText(data.GetStoreCapacityUsed() + " / " + data.GetStoreCapacity());
			}
			
			m_StoresLastUpdate = gameTime;
		}

		m_CoinsValue = coins;
		m_PremiumValue = premium;
	}
	
	
	//Called every frame
	public override void Process()
	{
		base.Process();

		RefreshValues(false);
	}
	
	//Called (9 x per sec) when this menu is entered
	public override void Render(float Delta)
	{
		base.Render(Delta);
	}
	
	//Member Variables
	SVGText m_CoinsText;
	SVGText m_PremiumText;
	SVGText m_StoresText;

	/// <summary>
	/// -1 makes the first comparison differ for non-negative amounts, so text is written the first
	/// time.
	/// </summary>
	private int m_CoinsValue = -1;
	private int m_PremiumValue = -1;
	private int m_StoresLastUpdate = -1;
}
