/*
 * Base game manager that stores itself as the static instance in Awake and caches the local
 * player. It finds the shared _GameData_ object, or creates it from the prefab, the first time
 * GameData is read. Awake, Start, Update and EnableCharacter are virtual for subclasses, and
 * static helpers walk transform trees and rotate 32-bit values.
 */
using UnityEngine;

public class GameManager : MonoBehaviour
{
	public GameObject GameDataPrefab;
	public GameDataProperties GameData
	{
		get {
			if(_gamedata == null)
			{
				// An existing _GameData_ object is reused, so only one copy exists.
				GameObject gamedata = GameObject.Find("_GameData_");
				if(gamedata == null)
				{
					gamedata = Instantiate(GameDataPrefab) as GameObject;
					gamedata.name = "_GameData_";
				}
				_gamedata = gamedata.GetComponent<GameDataProperties>();
			}
			return _gamedata;
		}
	}
	public LocalPlayer Local
	{
		get { return _local; }
	}
	
	public PerformanceStats PerfStats
	{
		get { return _stats; }
	}
	
	public virtual void EnableCharacter(bool enable, bool input = false)
	{
		
	}
	
	/// <summary>
	/// Searches depth first, testing each child before its descendants, and returns the first match
	/// or null.
	/// </summary>
	public static Transform FindChildTransform(string name, Transform parent)
	{
		for(int i=0; i < parent.childCount; i++) {
			Transform tf = parent.GetChild(i);
			if(tf.name == name)
			{
				return tf;
			}
			if(tf.childCount > 0)
			{
				Transform t_ = FindChildTransform(name, tf);
				if(t_ != null)
				{
					return t_;
				}
			}
		}
		
		return null;
	}
	
	public GameObject GetLocalSpawnPoint()
	{
		return null;
	}
	
	public void ShowOnScreenText(string text, float timeout)
	{
		Debug.Log("TODO: ShowOnScreenText " + text);
	}
	
	protected virtual void Awake()
	{
		_local = LocalPlayer.Instance();
		_instance = this;	
		// The player stops running while the app is in the background.
		Application.runInBackground = false;
	}

	public static GameManager Instance()
	{
		return _instance;
	}
	
	protected virtual void Update ()
	{
	}
	
	protected virtual void Start()
	{
		_stats = GetComponent<PerformanceStats>();
	}
	
	void OnApplicationQuit()
	{
	}
	
	void OnDestroy()
	{
		if(_onscreenTextTimer != null)
		{
			_onscreenTextTimer.Cancel();
			_onscreenTextTimer = null;
		}
	}
	
	public static Transform GetRootTransform(Transform tf)
	{
	  while(tf.parent != null)
	    tf = tf.parent;
	  return tf;
	}
	
	/// <summary>
	/// True when transf is tf itself or any of tf's ancestors.
	/// </summary>
	public static bool IsParentTransform(Transform tf, Transform transf)
	{
	  if(tf == transf)
	    return true;
	  while(tf.parent != null)
	  {
	    tf = tf.parent;
	    if(tf == transf)
	      return true;
	  }
	  return false;
	}
	
	public static uint RotateLeft(uint value, int count)
	{
		// Bits shifted out on one side come back on the other. For example, RotateLeft(0x80000001,
		// 1) gives 0x00000003.
		return (value << count) | (value >> (32 - count));
	}
	
	public static uint RotateRight(uint value, int count)
	{
		return (value >> count) | (value << (32 - count));
	}
	
	public bool IsGamepad()
	{
		return _gamepadInput != null;
	}
	
	protected GameObject _localPlayer;
	protected int _lastReceiveTime;
	protected string _onscreenText;
	protected vp_Timer _onscreenTextTimer;
	protected LocalPlayer _local;
	protected GamepadPlayerInput _gamepadInput;
	private PerformanceStats _stats;
	private GameDataProperties _gamedata;
	private static GameManager _instance;
}
