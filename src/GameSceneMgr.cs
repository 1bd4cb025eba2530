/*
 * On scene load, reads the selected level, picks a skybox by whether that level is in the desert
 * or snow list, and activates the level object at that index.
 */
using UnityEngine;

public class GameSceneMgr : MonoBehaviour
{
	private int [] DesertLevelIndxs = {1,4,9,10,13,16,19,22,25,28,31};
	private int [] SnowLevelIndxs = {2,6,7,11,14,17,20,23,26,29,32};
	
	public GameObject[] levels;
	public Material[] SkyBoxes;
	
	void Awake()
	{
		int curLvIndx = LevelControl.GetSelectedLv();
		
		//sky box arrange
		int SkyBoxIndex = 0;
		
		// Levels in neither list keep skybox 0; for example, level 7 is in the snow list, so it
		// gets index 2.
		foreach(int indx in DesertLevelIndxs)
		{
			if(curLvIndx == indx)
			{
				SkyBoxIndex = 1;
			}
		}
		
		foreach(int indx in SnowLevelIndxs)
		{
			if(curLvIndx == indx)
			{
				SkyBoxIndex = 2;
			}
		}
		
		RenderSettings.skybox = SkyBoxes[SkyBoxIndex];
		
		//level object active
		levels[LevelControl.GetSelectedLv()].SetActive(true);
	}

	void Update () {
		
	}
}
