/*
 * Lets the player pick survivors for a build or upgrade task and reports the choice back through
 * callbacks. AssignBuildOrUpgradeTask stores the economy data, building ID and callbacks, then
 * opens this menu. EnterPage builds an ordered pool of people from PeopleManager. UI events move
 * people between the scrolling pool and up to five fixed slots, and RefreshState redraws labels,
 * time and slots after each change. AttemptStartTask passes the selection and the time from
 * CalculateTimeRequired to the success callback, while Cancel calls the failure callback. Both
 * then open m_MenuToReturnTo.
 */
using UnityEngine;
using System.Collections.Generic;
using SyraDex;
using Jet.Menus;

public class MenuLayerTaskAssignment : MenuLayerIslandBase
{
	static MenuLayerTaskAssignment s_Instance = null;


	/// <summary>
	/// Only eStartBuildOrUpgrage gives a skill requirement. In eStartAtBuildingTask the getters
	/// return 0 or empty.
	/// </summary>
	public enum Mode
	{
		eStartBuildOrUpgrage,
		eStartAtBuildingTask
	}

	/// <summary>
	/// Menu opened after the task starts or is cancelled.
	/// </summary>
	string m_MenuToReturnTo = "HUD";

	SyraDex.SVGImage m_ItemImage; //The building image or resource icon, etc. - Building menu sets it.
	SyraDex.SVGText m_Title; //"Build Wallet" or "Collecting x Y. "
	SyraDex.SVGText m_ItemDetailsTitle; //"Build Wallet"
	SyraDex.SVGText m_Message;  //"Man Down!" or "Do x to shut this pobule down!"

	SyraDex.SVGText m_ItemAmount;  //"5"

	SyraDex.SVGImage m_RequiredSkillIcon;

	SyraDex.SVGText m_RequiredSkillLabel;  //"Attack
	SyraDex.SVGText m_RequiredSkillLVL; //"LVL 3".

	MenuScrollPanel m_ScrollPanel;
	
	/// <summary>
	/// The chosen people and the unchosen pool. The event handlers move a person from one list to
	/// the other, so they stay disjoint.
	/// </summary>
	List<Person> m_SelectedPeople = new List<Person>();
	List<Person> m_PeoplePool = new List<Person>();
	
	/// <summary>
	/// One entry per Slot0 to Slot4. Its count caps how many people can be selected.
	/// </summary>
	List<CharacterMenuItem> m_SelectedPeopleSlots = new List<CharacterMenuItem>();

	/// <summary>
	/// Parallel lists that always have the same length, because Initialize adds a row only when all
	/// three of its elements exist.
	/// </summary>
	List<SVGText> m_RequirementValues = new List<SVGText>(); //Required Resources
	List<SVGText> m_RequirementLabels = new List<SVGText>(); //Required Resources
	List<SVGImage> m_RequirementIcons = new List<SVGImage>(); //Required Resources
	
	public delegate void SuccessCallback( List<Person> peopleSelected, int timeRequired);
	SuccessCallback m_SuccessCallback;
	public delegate void FailureCallback();
	FailureCallback m_FailureCallback;

	EconomyLevelData m_EconomyLevelData;

	string m_ItemID = string.Empty;

	Mode m_Mode = Mode.eStartBuildOrUpgrage;

	List<MenuOptionCharacterItem> m_BottomItems = new List<MenuOptionCharacterItem>();


	public MenuLayerTaskAssignment()
	{
	}

	/// <summary>
	/// Sets mode, data and callbacks for a build or upgrade. The menu's getters read
	/// m_EconomyLevelData and m_Mode to find the required skill and level.
	/// </summary>
	public void AssignBuildOrUpgradeTask( SuccessCallback onSuccess, FailureCallback onFailure, EconomyLevelData costs, string buildingID)
	{
		m_Mode = Mode.eStartBuildOrUpgrage;

		MenuRoot.Instance().StartMenu("TaskAssignment", false);
		m_EconomyLevelData = costs;
		m_SuccessCallback = onSuccess;
		m_FailureCallback = onFailure;
		m_MenuToReturnTo = "HUD";
		m_ItemID = buildingID;
	}



	//---------------------------------------------------------------------------------------------------------------------------
	public override bool Instance()
	{
		bool result = base.Instance();
		s_Instance = this;

		return result;	
	}
		
	//---------------------------------------------------------------------------------------------------------------------------
	public override bool Initialize()
	{
		m_ScrollPanel = FindScrollPanel("PeopleScrollNull");
		m_ItemImage = GetSVGResource().FindImage("ItemImage");
		m_Title = GetSVGResource().FindText("Var:Title");
		m_ItemDetailsTitle =  GetSVGResource().FindText("ItemTitle");
		m_Message = GetSVGResource().FindText("Var:Message");
		m_RequiredSkillIcon = GetSVGResource().FindImage("RequiredSkillIcon");
		m_RequiredSkillLabel = GetSVGResource().FindText("RequiredSkillLabel");
		m_RequiredSkillLVL = GetSVGResource().FindText("RequiredSkillLVL");
		m_ItemAmount = GetSVGResource().FindText("ItemAmount");

		SetShouldFlushText(true);

		// The count of 5 sets the number of person slots and the most requirement rows.
		for(int i = 0; i < 5; i++)
		{
			SVGEntity parent = GetSVGResource().Find("Slot" + i);
			CharacterMenuItem item = new CharacterMenuItem();
			item.Init( parent );
			m_SelectedPeopleSlots.Add( item );

			//---------------------------------------------------------------------------
			SVGImage iconImage = GetSVGResource().FindImage("RequirementIcon"+i);
			SVGText labelText = GetSVGResource().FindText("RequirementLabel"+i);
			SVGText valueText = GetSVGResource().FindText("RequirementValue"+i);
			// A row missing any of its three elements is skipped entirely, so indexes in these
			// lists can differ from the i in the element names.
			if(iconImage != null && labelText != null && valueText != null)
			{
				m_RequirementIcons.Add( iconImage );
				m_RequirementLabels.Add( labelText );
				m_RequirementValues.Add( valueText );
			}
			//---------------------------------------------------------------------------
		}
		return base.Initialize();
	}

	private void RefreshState()
	{
		//--------------------------------------------------------------
		//Static non-populate change before any other updates.

		int peopleWorkingCount = m_SelectedPeople.Count;
		// Returns -1 when nobody is selected. That case only shows the "NoPeopleAssigned" message
		// below.
		int taskLengthSeconds = CalculateTimeRequired();
		// All rows are hidden first, and then only the rows in use are shown again.
		for(int i = 0; i < m_RequirementIcons.Count; i++)
		{ 
			m_RequirementIcons[i].SetVisible(false);
			m_RequirementLabels[i].SetVisible(false);
			m_RequirementValues[i].SetVisible(false);
		}

		//REQUIREMENTS SECTION
		//-----------------------------------------------------

		int currRow = 0;
		// Row 0 shows the required skill and its cost, so at least one complete requirement row
		// must exist.
		m_RequirementIcons[currRow].SetVisible(true);
		SkillDatabase.Instance().SetIcon(m_RequirementIcons[currRow], GetRequiredSkill() );

		m_RequirementLabels[currRow].SetVisible(true);
		string skillCostLabel = DictionaryManager.GetPhraseFromDefultDictionary("SkillCostTaskMenu");
		m_RequirementLabels[currRow].SetText ( string.Format( skillCostLabel, GetRequiredSkill() )  );

		m_RequirementValues[currRow].SetVisible(true);
		m_RequirementValues[currRow].SetText( GetSkillCost().ToString() );
		currRow++;			

		//-----------------------------------------------------






		//RESULT SECTION
		//-----------------------------------------------------
		//Set the skill required information.
		m_RequiredSkillIcon.SetVisible(true);

		SkillDatabase.Instance().SetIcon(m_RequiredSkillIcon, GetRequiredSkill() );
		
		string lvlString = DictionaryManager.GetPhraseFromDefultDictionary("SkillLevelMin");
		m_RequiredSkillLVL.SetText( string.Format(lvlString, GetMinimumSkillLevel()) );	
		m_RequiredSkillLabel.SetTextTag(GetRequiredSkill() );
		//-----------------------------------------------------

		switch(m_Mode)
		{ 
			case Mode.eStartBuildOrUpgrage:
			{ 
				string titleFormatString = DictionaryManager.GetPhraseFromDefultDictionary("TaskAssignmentTitleBuilding");
				string nameForBuilding = Building.GetLocalisedName(m_ItemID);
				string lvlWordForBuilding = DictionaryManager.GetPhraseFromDefultDictionary("LVL");
				// The title is formatted with the building's localised name and the level from the
				// economy data.
				m_Title.SetText( string.Format(titleFormatString, nameForBuilding, m_EconomyLevelData.m_Level) );
				m_ItemAmount.SetText( lvlWordForBuilding + m_EconomyLevelData.m_Level.ToString() );
				m_ItemDetailsTitle.SetText(nameForBuilding);
				break;
			}
			case Mode.eStartAtBuildingTask:
			{ 
				string titleFormatString = DictionaryManager.GetPhraseFromDefultDictionary("TaskAssignmentTitleCraftForage");
				string nameForResource = string.Empty;
				// In this mode the resource name is left empty.
				m_Title.SetText( string.Format(titleFormatString, nameForResource) );
				break;
			}
			default:
				break;
		}



	
		//Add people to -- Reminder: These have the visibility toggle flags (so both people & spinner exist in a given slot, visible exclusively.);

		//No one is working.
		if ( peopleWorkingCount == 0)
		{
			m_Message.SetTextTag("NoPeopleAssigned");
		}
		else
		{

			taskLengthSeconds = CalculateTimeRequired();

			string taskTimerMessage  = DictionaryManager.GetPhraseFromDefultDictionary("TaskTimeText");
			string timeText = string.Empty;
			// Tasks longer than one day (86400 seconds) are shown in days, hours and minutes;
			// shorter ones in hours, minutes and seconds.
			if(taskLengthSeconds > 86400)
			{
				timeText = SVGText.FormatNumber(taskLengthSeconds, SVGTextNumberFormat.SVGTextNumberFormat_dDD_hHH_mMM);
			}
			else
			{
				timeText = SVGText.FormatNumber(taskLengthSeconds, SVGTextNumberFormat.SVGTextNumberFormat_hHH_mMM_sSS);
			}


			m_Message.SetText( string.Format( taskTimerMessage, timeText) );
		}

		RefreshScroller();

		// Slot i shows the i-th selected person and is hidden when fewer than i+1 people are
		// selected.
		for(int i = 0; i < m_SelectedPeopleSlots.Count; i++)
		{
			if(m_SelectedPeople.Count > i)
			{ 
				m_SelectedPeopleSlots[i].m_ContentRoot.SetVisible(true);
				m_SelectedPeopleSlots[i].Refresh(m_SelectedPeople[i], GetRequiredSkill(), GetMinimumSkillLevel());
			}
			else
			{ 
				m_SelectedPeopleSlots[i].m_ContentRoot.SetVisible(false);			
			}
		}
	}

	/// <summary>
	/// Like GetRequiredSkill and GetSkillCost, this reads the economy data only in build mode and
	/// only when it is set. Otherwise it returns the default.
	/// </summary>
	public int GetMinimumSkillLevel()
	{ 
		switch(m_Mode)
		{ 
			case Mode.eStartBuildOrUpgrage:
			{ 
				if(m_EconomyLevelData != null)
				{ 
					return m_EconomyLevelData.m_BuildSkillLevel;
				}
				break;
			}
			case Mode.eStartAtBuildingTask:
			{
				break;
			}
			default:
				break;
		}

		return 0;
	}

	public string GetRequiredSkill()
	{ 
		switch(m_Mode)
		{ 
			case Mode.eStartBuildOrUpgrage:
			{ 
				if(m_EconomyLevelData != null)
				{ 
					return m_EconomyLevelData.m_BuildSkillRequired;
				}
				break;
			}
			case Mode.eStartAtBuildingTask:
			{
				break;
			}
			default:
				break;
		}
		
		return string.Empty;
	}

	public int GetSkillCost()
	{ 
		switch(m_Mode)
		{ 
			case Mode.eStartBuildOrUpgrage:
			{ 
				if(m_EconomyLevelData != null)
				{ 
					return m_EconomyLevelData.m_BuildCostSkill;
				}
				break;
			}
			case Mode.eStartAtBuildingTask:
			{
				break;
			}
			default:
				break;
		}
		
		return 0;
	}

	//---------------------------------------------------------------------------------------------------------------------------
	public override void EnterPage()
	{
		base.EnterPage();
		
		m_SelectedPeople.Clear();
		m_PeoplePool.Clear();
	

		// Three passes order the pool: first people below the minimum skill level, then allocated
		// people, then everyone else, with Contains preventing duplicates. After the reverse, free
		// qualified people come first, then allocated ones, then those lacking skill.
		List<Person> cachedPeopleList =  PeopleManager.Instance().GetAllPeople();

		for(int i = 0; i < cachedPeopleList.Count; i++)
		{
			if(m_PeoplePool.Contains(cachedPeopleList[i]) == false && cachedPeopleList[i].GetSkillLevel( GetRequiredSkill() ) < GetMinimumSkillLevel() )
			{
				m_PeoplePool.Add(cachedPeopleList[i]);
			}
		}

		for(int i = 0; i < cachedPeopleList.Count; i++)
		{
			if(m_PeoplePool.Contains(cachedPeopleList[i]) == false && cachedPeopleList[i].IsAllocated() )
			{
				m_PeoplePool.Add(cachedPeopleList[i]);
			}
		}

		for(int i = 0; i < cachedPeopleList.Count; i++)
		{
			if(m_PeoplePool.Contains(cachedPeopleList[i]) == false)
			{
				m_PeoplePool.Add(cachedPeopleList[i]);
			}
		}

		// Reversing also flips the order within each group compared with GetAllPeople.
		m_PeoplePool.Reverse();

		// Called both before and after the image is set up, so the labels are up to date either
		// way.
		RefreshState(); //To update the label & the image... 
		{ 
			switch(m_Mode)
			{ 
				case Mode.eStartBuildOrUpgrage:
				{ 
					Texture2D imageForBuilding = MenuOptionBuildMenuItem.GetBuildingRender(m_ItemID);
					if(imageForBuilding != null)
					{ 
						m_ItemImage.SetTexture(imageForBuilding);
					}
					else
					{ 
						// Falls back to a generic build icon when no rendered image of the
						// building exists.
						m_ItemImage.SetTextureFromPath("SVG/PNG/HUD_Icon_BuildMenu.png");
					}


					break;
				}
				case Mode.eStartAtBuildingTask:
				{ 
					break;
				}
				default:
					break;
			}

			//Force refresh
			RefreshState();
		}

	}
	
	//---------------------------------------------------------------------------------------------------------------------------
	public void RefreshScroller()
	{
		//Populate the people pool.
		m_ScrollPanel.SetVirtualSize(m_PeoplePool.Count);
		m_ScrollPanel.RefreshItems();
	}

	public List<Person> GetPeoplePool()
	{ 
		return m_PeoplePool;
	}
	
	//---------------------------------------------------------------------------------------------------------------------------
	public override bool ExitPage( eMenuAction action = eMenuAction.eAction_Select )
	{
		// The camera's open-menu area is cleared even if the base exit refuses.
		CameraController.GetInstance().SetOpenMenuArea(0, 0, false);

		if( base.ExitPage( action ) == false ) 
		{ 
			return false; 
		}
	
		return true;
	}
	
	//---------------------------------------------------------------------------------------------------------------------------
	public override bool Animate()
	{		
		bool result = base.Animate();
		return result;
	}

	//---------------------------------------------------------------------------------------------------------------------------
	public override void Process()
	{
		base.Process();

		// Events are handled only while this layer has focus.
		if( !HasFocus() ) 
		{
			return;
		}
			

		HandleMenuEvents();
			
	
		//--------------------------------------------------------------
		CameraController.GetInstance().SetMenusHasTouch();
		//--------------------------------------------------------------
		
	}

	void AttemptStartTask()
	{ 
		// Starting with nobody selected shows a popup and leaves the menu open.
		if(m_SelectedPeople.Count <= 0)
		{ 
			//Not enough people popup.
			MenuLayerGenericPopup.PopupData popup = new MenuLayerGenericPopup.PopupData();
			popup.m_Title = "NoPeopleAssignedTitle";
			popup.m_Message = "Tap available survivors to assign them to this task";
			popup.AddOption("Ok", null, "SVG/PNG/Lozenge_Button.png");
			MenuLayerGenericPopup.QueuePopup( popup );

			return;
		}

		int taskLengthSeconds = CalculateTimeRequired();

		if(m_SuccessCallback != null)
		{ 
			m_SuccessCallback(m_SelectedPeople, taskLengthSeconds);
		}

		// Returning to the other menu happens after the callback, even when no callback is set.
		MenuRoot.Instance().StartMenu(m_MenuToReturnTo, false);
	}

	/// <summary>
	/// The time is 60 × skill cost ÷ the summed skill levels of the selected people, rounded up.
	/// For example, a cost of 10 with skills 3 and 2 gives 600 ÷ 5 = 120 seconds, and a cost of 1
	/// with skill 7 gives 8.57, rounded up to 9. It returns -1 when nobody is selected or the skill
	/// total is 0.
	/// </summary>
	int CalculateTimeRequired()
	{ 
		if(m_SelectedPeople.Count <= 0)
		{ 
			return -1;
		}
		string skillRequired = GetRequiredSkill();
		float costValue = (float)GetSkillCost();
		float currentPeopleSkill = 0f;
		for(int i = 0; i < m_SelectedPeople.Count; i++)
		{ 
			currentPeopleSkill += (float)m_SelectedPeople[i].GetSkillLevel(skillRequired);
		}

		if(currentPeopleSkill <= 0)
		{ 
			return -1;
		}

		float secondsRequired = (60f * costValue) / currentPeopleSkill;

		return Mathf.CeilToInt(secondsRequired);
	}


	/// <summary>
	/// Calls the failure callback, if one is set, then leaves for the return menu.
	/// </summary>
	void Cancel()
	{
		if(m_FailureCallback != null)
		{ 
			m_FailureCallback();
		}

		MenuRoot.Instance().StartMenu(m_MenuToReturnTo, false);
	}


	//---------------------------------------------------------------------------------------------------------------------------
	void HandleMenuEvents()
	{
		int uiEvent = MenuRoot.Instance().GetMenuVars().MenuEvent;
		if(uiEvent != 0)
		{
			if(uiEvent == 201)
			{
				MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
				Cancel();				
			}
			else if(uiEvent == 202)
			{
				MenuRoot.Instance().GetMenuVars().MenuEvent = 0;


				AttemptStartTask();

			}
			else if( (uiEvent >= 1600) && (uiEvent <= 1612) ) //People in pool scroll panel.
			{ 
				int eventIndex = uiEvent - 1600;
				int virtualIndex = m_ScrollPanel.GetVirtualIndex(eventIndex);

				if(m_PeoplePool.Count > virtualIndex)
				{
					ShowInfo(m_PeoplePool[virtualIndex]);
				}
	
		

				MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
			}
			else if( (uiEvent >= 1500) && (uiEvent <= 1504) )
			{ 
				int eventIndex = uiEvent - 1500;
				if(m_SelectedPeople.Count > eventIndex)
				{
					ShowInfo(m_SelectedPeople[eventIndex]);
				}

				MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
	
			}
			else if( (uiEvent >= 1800) && (uiEvent <= 1812) ) //People in pool scroll panel.
			{ 
				int eventIndex = uiEvent - 1800;
				int virtualIndex = m_ScrollPanel.GetVirtualIndex(eventIndex);

				if(m_PeoplePool.Count > virtualIndex)
				{ 
					Person person = m_PeoplePool[virtualIndex];	
					if(m_SelectedPeople.Count < m_SelectedPeopleSlots.Count)
					{ 
						//Check if working somewhere...

						if(person.IsAllocated())
						{ 
							MenuLayerGenericPopup.PopupData popup = new MenuLayerGenericPopup.PopupData();
							popup.m_Title = "PersonIsAllocated";
							popup.m_Message = "Person At " + person.GetAllocatedBuilding().GetLocalisedName() + "\n TODO: Offer speed up task option";
							popup.AddOption("Ok", null, "SVG/PNG/Lozenge_Button.png");
							MenuLayerGenericPopup.QueuePopup( popup );
						}
						else if(person.GetSkillLevel( GetRequiredSkill() ) < GetMinimumSkillLevel())
						{ 
							MenuLayerGenericPopup.PopupData popup = new MenuLayerGenericPopup.PopupData();
							popup.m_Title = "NotEnoughSkill";
							string skillMessage = DictionaryManager.GetPhraseFromDefultDictionary("NotEnoughSkillMessage");
							string skillRequired = DictionaryManager.GetPhraseFromDefultDictionary( GetRequiredSkill() );
							popup.m_Message = string.Format(skillMessage, skillRequired, GetMinimumSkillLevel() );
							popup.AddOption("Ok", null, "SVG/PNG/Lozenge_Button.png");
							MenuLayerGenericPopup.QueuePopup( popup );
						}
						else //We're good :)
						{ 
									
							//Do People Management Stuff
							m_SelectedPeople.Add(person);
							// The person leaves the pool, so the pool shrinks and RefreshState
							// resizes the scroller to match.
							m_PeoplePool.Remove(person);
						
							RefreshState();
						}

						
					}
					else
					{ 
						MenuLayerGenericPopup.PopupData popup = new MenuLayerGenericPopup.PopupData();
						popup.m_Title = "NoFreeSlotsTitle";
						popup.m_Message = "NoFreeSlotsBody";
						popup.AddOption("Ok", null, "SVG/PNG/Lozenge_Button.png");
						MenuLayerGenericPopup.QueuePopup( popup );
					}
				}
				MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
			}
			else if( (uiEvent >= 1700) && (uiEvent <= 1704) )
			{ 

				// Events 1700 to 1704 send a selected person back to the end of the pool, not to
				// their old position. Tapping an empty slot shows a popup instead.
				int eventIndex = uiEvent - 1700;
				if(m_SelectedPeople.Count > eventIndex)
				{ 
					Person person = m_SelectedPeople[eventIndex];
					m_PeoplePool.Add(person);
					m_SelectedPeople.Remove(person);
					RefreshState();
				}
				else
				{ 
					//Not enough people popup.
					MenuLayerGenericPopup.PopupData popup = new MenuLayerGenericPopup.PopupData();
					popup.m_Title = "AssignPeople";
					popup.m_Message = "NoPeopleAssigned";
					popup.AddOption("Ok", null, "SVG/PNG/Lozenge_Button.png");
					MenuLayerGenericPopup.QueuePopup( popup );
				}

				MenuRoot.Instance().GetMenuVars().MenuEvent = 0;
			}
		}
	}

	void ShowInfo(Person person)
	{
		MenuLayerGenericPopup.PopupData popup = new MenuLayerGenericPopup.PopupData();
		popup.m_Title = person.Name;

		popup.m_Message = "INFO POPUP TODO...";

		popup.AddOption("Ok", null, "SVG/PNG/Lozenge_Button.png");
		MenuLayerGenericPopup.QueuePopup( popup );
	}


		
	//---------------------------------------------------------------------------------------------------------------------------
	public override void Render(float Delta)
	{
		base.Render (Delta);
	}

	/// <summary>
	/// Returns the instance stored in Instance, or null before that runs.
	/// </summary>
	public static MenuLayerTaskAssignment GetInstance()
	{
		return s_Instance;
	}
}
