/*
 * Shows one task slot, either as a person's name and portrait or as an empty slot with an add
 * icon, and animates the swap only when the slot's index changes. Clicking a slot removes that
 * index from the task assign menu unless it is -1.
 */
using DG.Tweening;
using Jet;
using UnityEngine.UI;

public class PersonSlotItem : ScrollMenuItem 
{
	public Text nameLabel;
    public Image addIcon;

    protected override void Awake() 
	{
        base.Awake();
        if( icon )
        {
            // The portrait starts at zero scale so the first filled Refresh can pop it in.
            icon.transform.localScale = UnityEngine.Vector3.zero;
			icon.enabled = true;
        }
	}

    public override void Refresh(int index)
    {
        // Computed from the index held before this Refresh. Unchanged slots update their text and
        // sprite without animating.
        bool changed = index != this.index;
        base.Refresh(index);
        Person person = PeopleManager.Instance().GetPersonById(index);
        if( person != null )
        {
            nameLabel.text = person.Name;
            icon.sprite = person.GetRender();
            if( changed )
            {
                icon.transform.DOKill(true);
                icon.transform.localScale = UnityEngine.Vector3.zero;
                icon.transform.DOScale(UnityEngine.Vector3.one, 0.25f).SetEase(Ease.OutBack);
            }

            if( addIcon )
            {
                addIcon.gameObject.SetActive(false);
            }
        }
        else
        {
            nameLabel.text = string.Empty;
            if( addIcon ) { addIcon.gameObject.SetActive(true); }
            if( changed )
            {
                if( addIcon )
                {
                    addIcon.DOKill(true);
                    // The add icon fades in from transparent over 0.125 seconds after a 0.25
                    // second delay, so it appears once the portrait has shrunk away.
                    addIcon.DOFade(0, 0.125f).From().SetDelay(0.25f).SetEase(Ease.OutQuad);
                }
                icon.transform.DOKill(true);
                icon.transform.localScale = UnityEngine.Vector3.one;
                icon.transform.DOScale(UnityEngine.Vector3.zero, 0.25f).SetEase(Ease.InBack);
            }
        }
    }

    public override void OnClick()
    {
        if( index != -1 )
        {
            TaskAssignMenu.Instance().RemovePerson(index);
        }
    }
}
