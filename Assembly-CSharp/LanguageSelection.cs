/*
 * Fills the attached popup list with Localization's known languages and selects the current one on
 * Awake, then on Start hooks the list's change event so that picking an item sets
 * Localization.language.
 */
using UnityEngine;

[RequireComponent(typeof(UIPopupList))]
[AddComponentMenu("NGUI/Interaction/Language Selection")]
public class LanguageSelection : MonoBehaviour
{
	private UIPopupList mList;

	private void Awake()
	{
		mList = GetComponent<UIPopupList>();
		Refresh();
	}

	private void Start()
	{
		EventDelegate.Add(mList.onChange, delegate
		{
			Localization.language = UIPopupList.current.value;
		});
	}

	public void Refresh()
	{
		if (mList != null && Localization.knownLanguages != null)
		{
			mList.items.Clear();
			int i = 0;
			for (int num = Localization.knownLanguages.Length; i < num; i++)
			{
				mList.items.Add(Localization.knownLanguages[i]);
			}
			mList.value = Localization.language;
		}
	}
}
