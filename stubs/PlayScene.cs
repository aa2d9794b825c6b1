// Stand-in for the puzzle play scene, which is not part of this code. It only keeps the level it
// was entered with and, once that level is played, records it as the play scene would.
using UnityEngine;
using BMCommon;

public class PlaySceneHandler : MonoBehaviour, IHandlerBase, IGameScene
{
	public Data.Level level;

	public void DoDataExchange()
	{
	}

	public void OnEnterScene(object param)
	{
		level = (Data.Level)param;
	}

	public void OnLeaveScene()
	{
	}

	// Records the level cleared with the grade, saves it and goes back to the map with the move type.
	public void Clear(int grade, string moveType)
	{
		level.record.Cleared = true;
		level.record.Grade = grade;
		level.SaveContext();
		Scene.ChangeUnityScene("WorldScene", "WorldScene", moveType, "Loading");
	}
}
