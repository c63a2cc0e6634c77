/*
 * Fills a scroll panel with the crafting tasks unlocked by the current challenge day, then any
 * other resources the player holds. It also exposes both source lists for the items to read. Each
 * item receives, through Refresh, the index of its row in the matching list.
 */
using UnityEngine;
using System.Collections.Generic;

public class CraftMenu : MenuScreen
{
	public ItemScrollPanel	scrollPanel;

	public GameObject		itemPrefab;
	public GameObject		inventoryItemPrefab;

	// singleton
	private static CraftMenu	instance;

	/// <summary>
	/// Both lists are replaced during Init, and items read them by the index passed to Refresh.
	/// </summary>
	private List<CraftingTask>					tasks = new List<CraftingTask>();
	private List<ResourceDatabase.ResourceDatabaseRow>		items = new List<ResourceDatabase.ResourceDatabaseRow>();

	// accessors
	public static CraftMenu Instance()
	{
		return( instance );
	}

	public List<CraftingTask> GetCurrentCraftingData()
	{
		return( tasks );
	}

	public List<ResourceDatabase.ResourceDatabaseRow> GetCurrentItemsData()
	{
		return( items );
	}

	protected override void Awake()
	{
		base.Awake ();
		instance = this;
	}

	public override void Show()
	{
		base.Show ();
		scrollPanel.Animate();
	}

	public override void Init()
	{
		ChallengeProgressData challenge = PlayerProfile.Instance().GetCurrentChallengeData();
		List<string> forbidden = new List<string>();				// ids we won't display again

		items = ResourceDatabase.Instance().GetAllData();

		base.Init ();
		scrollPanel.CancelReset( );
		scrollPanel.Reset( true );
		tasks.Clear();

		// Build scroll panel based on the contents of the crafting database
		tasks = CraftingDatabase.Instance().GetTasks();
		for( int index = 0; index < tasks.Count; index++ )
		{
			if( tasks[ index ].m_UnlocksAtDay <= challenge.GetCurrentDay() )
			{
				// Recording the crafted object's ID keeps the inventory pass from listing it a
				// second time.
				forbidden.Add( tasks[ index ].m_ObjectCreated );

				GameObject obj = GameObject.Instantiate( itemPrefab );
				ScrollMenuItem element = obj.GetComponent<ScrollMenuItem>();
				if( element )
				{
					element.Refresh( index );
					scrollPanel.AddItem( element );
				}
			}
		}

		// Only resources with a positive held amount that are not already shown as a task output
		// get an inventory item. For example, a held resource that an unlocked task produces is
		// skipped here.
		for( int index = 0; index < items.Count; index++ )
		{
			if( !forbidden.Contains( items[ index ].m_ID ) )
			{
				if( PlayerProfile.Instance().GetResource( items[ index ].m_ID ) > 0 )
				{
					GameObject obj = GameObject.Instantiate( inventoryItemPrefab );
					obj.name = items[ index ].m_ID;
					ScrollMenuItem element = obj.GetComponent<ScrollMenuItem>();
					if( element )
					{
						element.Refresh( index );
						scrollPanel.AddItem( element );
					}

					forbidden.Add( items[ index ].m_ID );
				}
			}
		}
	}
}
