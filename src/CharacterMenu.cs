/*
 * Drives a fading panel that shows one living person at a time, with name, portrait, morale and
 * five skill bars, and lets the player page through them and rename the shown one. Show rebuilds
 * the living list and pops the content in, Next and Previous move a wrapping index through that
 * list, and ShowCharacter fills the widgets. Update eases the panel's alpha toward the target that
 * Show and Hide set. SelectedCharacter, gated by tutorial progress, sets a separate button and the
 * person Show opens on.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using DG.Tweening;

public class CharacterMenu : MonoBehaviour
{
	public GameObject		contentAnchor;

	public Image            icon;
	public Image			buttonIcon;
	public Text				nameLabel;
	public InputField       nameInput;
    public Text             buttonName;
    public GameObject       characterButton;

    // List of skill bars
    public List<AttributeBar>	skillBars;
	public MoraleBar			moraleBar;

	// List of skills
	private List<string>		skills = new List<string> { "Building", "Crafting", "Gathering", "Hunting", "Leadership" };

	// singleton
	private static CharacterMenu	instance;

	// desired state
	private float		desiredAlpha;
	private CanvasGroup	canvasGroup;
	private int			lastIndex;
	private Person		selectedCharacter;

	private List<Person> remaining;

	// accessors
	public static CharacterMenu Instance()
	{
		return( instance );
	}

	// Use this for initialization
	protected void Awake()
	{
		instance = this;
		canvasGroup = GetComponent<CanvasGroup>();

		Hide();
	}

	// Update is called once per frame
	void Update()
	{
		// Alpha moves by 5 units per second, so a full 0-to-1 fade takes 0.2 s. The clamp stops
		// the overshoot when one frame's step passes the target.
		if( desiredAlpha != canvasGroup.alpha )
		{
			if( canvasGroup.alpha < desiredAlpha )
			{
				canvasGroup.alpha += Time.deltaTime * 5.0f;
				if( canvasGroup.alpha > desiredAlpha )
				{
					canvasGroup.alpha = desiredAlpha;
				}
			}
			else
			{
				canvasGroup.alpha -= Time.deltaTime * 5.0f;
				if( canvasGroup.alpha < desiredAlpha )
				{
					canvasGroup.alpha = desiredAlpha;
				}
			}
		}

		// The panel keeps catching clicks until it has fully faded out.
		canvasGroup.blocksRaycasts = (canvasGroup.alpha > 0) ? true : false;
	}



	protected void ShowCharacter( Person character = null, int index = 0 )
	{
        nameLabel.gameObject.SetActive( true );
        nameInput.gameObject.SetActive( false );
        
        // When no person is given, falls back to the first living person and remembers that person
        // as the selection.
        if ( character == null )
		{
			character = remaining[ 0 ];
            selectedCharacter = character;
		}
		
		if( character != null )
		{
			lastIndex = remaining.IndexOf( character );
			nameLabel.text = character.Name;

			icon.sprite = character.GetRender();
			buttonIcon.sprite = character.GetRender();
			if( moraleBar )
			{
				// Morale is drawn against a fixed maximum of 10, while skills take their maximum
				// from SkillDatabase.
				moraleBar.SetAmount( character.GetSkillLevel( "Morale" ), 10.0f );
			}

			for( int i = 0; i < skills.Count; i++ )
			{
				skillBars[ i ].SetAmount( character.GetSkillLevel( skills[ i ] ), SkillDatabase.Instance().GetSkillMax( skills[ i ] ) );
			}
		}
	}


	public void NameChange( string newName )
	{
        newName = nameInput.text;
        nameInput.text = string.Empty;
        nameLabel.gameObject.SetActive( true );
        nameInput.gameObject.SetActive( false );

        Jet.Singleton<PeopleManager>.Instance().ChangeName( remaining[lastIndex], newName );
		nameLabel.text = remaining[lastIndex].Name;

		SceneControllerIslandBase scene = SceneManager.Instance().GetCurrentSceneController() as SceneControllerIslandBase;
		scene.RequestAutoSave();
	}

    public void EditButtonPressed()
    {
        nameLabel.gameObject.SetActive( false );
        nameInput.gameObject.SetActive( true );
    }

	public void Next()
	{
		lastIndex++;
		// Wraps around: with 3 people and lastIndex 2, the increment gives 3, which is past Count
		// - 1, so the index resets to 0.
		if( lastIndex > remaining.Count - 1 )
		{
			lastIndex = 0;
		}

		Person character = remaining[ lastIndex ];
		ShowCharacter( character );
	}

	public void Previous()
	{
		lastIndex--;
		if( lastIndex < 0 )
		{
			lastIndex = remaining.Count - 1;
		}

		Person character = remaining[ lastIndex ];
		ShowCharacter( character );
	}


	public void Show()
	{
        desiredAlpha = 1.0f;
        // Completing any running tween first means From() starts from the final scale, so the pop
        // always goes from 0 to full size over 0.25 s.
        contentAnchor.transform.DOKill( true );
        contentAnchor.transform.DOScale( 0, 0.25f ).From().SetEase( Ease.OutBack );

		List<Person> allPeople = Jet.Singleton<PeopleManager>.Instance().GetAllPeople();
		remaining = allPeople.FindAll( x => x.m_IsDead == false );

        characterButton.SetActive( false );
        // Reopens on the last selected person if that person is still alive; otherwise
        // ShowCharacter picks the first.
        ShowCharacter( remaining.Contains( selectedCharacter ) ? selectedCharacter : null );
    }


	public void Hide()
	{
		desiredAlpha = 0.0f;
        characterButton.SetActive( false );
    }

    public void SelectedCharacter( Person character )
	{
		TutorialStateRails rails = TutorialStateMachine.Instance().GetState( typeof( TutorialStateRails ) ) as TutorialStateRails;
		// Selections are ignored until the rails tutorial is complete.
		if( rails.IsComplete == false )
		{
			return;
		}

        if ( character != null )
        {
            buttonIcon.sprite = character.GetRender();
            buttonName.text = character.Name;
        }

        bool wasOn = characterButton.activeSelf;
        characterButton.SetActive( character != null );

        // The pop-in tween runs only when the button turns on, not when it was already shown for
        // another person.
        if ( wasOn != characterButton.activeSelf )
        {
            if( characterButton.activeSelf == true )
            {
                characterButton.transform.DOKill( true );
                characterButton.transform.DOScale( 0, 0.25f ).From().SetEase( Ease.OutBack );
            }
        }
        
		selectedCharacter = character;
	}
}
