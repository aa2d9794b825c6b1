using UnityEngine;
using BMCommon;

// The world overlay prefab's script: the bar over the map, with its minimap.
public class WorldOverlayHandler : MonoBehaviour
{
	public GameObject minimap;

	private void ShowWeekendSalePopup()
	{
		System.DayOfWeek day = System.DateTime.Now.DayOfWeek;
		if(day == System.DayOfWeek.Saturday || day == System.DayOfWeek.Sunday)
			Scene.QueuePopup("WeekendSalePopup", string.Empty, null);
	}

	private void CloseMinimap()
	{
		minimap.SetActive(false);
	}

	// Marks the opened themes on the minimap.
	private void SetMinimap()
	{
		Data.Theme[] themes = DataContainer<Data.Root>.Data.themes;
		for(int i = 0; i < themes.Length; i++)
			minimap.transform.Find("T" + (i + 1).ToString("00")).gameObject.SetActive(themes[i].record.IsOpened);
	}
}
