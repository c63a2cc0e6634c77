/*
 * Shows one of two bear sprites, loaded from Resources under BearImages with a region string taken
 * from the dictionary. It enables the chosen Image and disables the other.
 */
using UnityEngine;
using UnityEngine.UI;
using Jet;
using SyraDex;

public class BearImage : MonoBehaviour
{
	public Image normalImage;
	public Image happyImage;

	public void Init(ImageType type, int stars = 0)
	{
		string imageRegion = DictionaryManager.GetPhraseFromDefultDictionary("ImageRegion");
		// The popup type always uses the normal bear. The star type uses the happy bear only when
		// stars is above 0, so the default of 0 gives the normal one.
		switch (type)
		{
			case ImageType.popup:
			{
				normalImage.sprite = Resources.Load<Sprite>(string.Format("BearImages/{0}-normal", imageRegion));

				normalImage.enabled = true;
				happyImage.enabled = false;

				break;
			}

			case ImageType.star:
			{
				if (stars > 0)
				{
					happyImage.sprite = Resources.Load<Sprite>(string.Format("BearImages/{0}-happy", imageRegion));

					happyImage.enabled = true;
					normalImage.enabled = false;
				}
				else
				{
					normalImage.sprite = Resources.Load<Sprite>(string.Format("BearImages/{0}-normal", imageRegion));

					normalImage.enabled = true;
					happyImage.enabled = false;
				}

				break;
			}
		}
	}
}
