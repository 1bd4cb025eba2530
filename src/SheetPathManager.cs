/*
 * Moves the menu camera between sheets along paired Bezier paths, and also runs three key-driven
 * actions each frame. In Update, the held F, E and Q keys act first. Next, a pending NextSheet_
 * starts its path forward and becomes CurrentSheet_. Last, if BackRequest is 1, the current
 * sheet's path plays in reverse and CurrentSheet_ steps back to its parent sheet. NextSheet_ and
 * BackRequest are public inputs, and _instance gives static access once Start has run.
 */
using UnityEngine;
using System.Collections.Generic;
[System.Serializable]
class Destination
{
	public Vector2 Position;
	string _name;
	/// <summary>
	/// The parameter has the same name as the private field, so the body needs this._name to reach
	/// the field.
	/// </summary>
	public Destination(Vector2 position, string _name)
	{
		Position = position;
		this._name = _name;
	}
}


/// <summary>
/// Drives the menu camera. A sheet set in NextSheet_ plays its path forward once. Setting BackRequest
/// to 1 plays the current sheet's path in reverse.
/// </summary>
public class SheetPathManager : MonoBehaviour {
	/// <summary>
	/// Stays null until Start runs, and the last instance to run Start overwrites it.
	/// </summary>
	public static SheetPathManager _instance;
	/// <summary>
	/// The sheet whose path was last started, so the camera is at it or moving to it; the back step
	/// reads it to choose which path to reverse.
	/// </summary>
	public Sheet CurrentSheet_ = Sheet.None;
	/// <summary>
	/// A one-shot request that is reset to None once its path starts.
	/// </summary>
	public Sheet NextSheet_ = Sheet.None;
	/// <summary>
	/// Only the value 1 is acted on. It is reset only inside that branch, so any other nonzero
	/// value is left as it is.
	/// </summary>
	public int BackRequest = 0;
    public CameraPathBezierAnimator GarageToWheelsPath;
    public CameraPathBezierAnimator WelcomeToOptionsPath;
    public CameraPathBezierAnimator GarageToAcessoriesPath;
    public CameraPathBezierAnimator WelcomeToGaragePath;
    public CameraPathBezierAnimator WelcomeToShopPath;
    public CameraPathBezierAnimator welcomeToProfilePath;
    CameraPathBezierAnimator ActivePath;

	public List<Vector2> DestinationCells = new List<Vector2>();

	public List<string> DestinationNameList = new List<string>();

	public Dictionary<int, string> SharedMaterials_ = new Dictionary<int, string>();

	/// <summary>
	/// Filled lazily by the Q branch through an as-cast, so it stays null if the game manager is
	/// not a CTSGameManager.
	/// </summary>
	CTSGameManager _cgm = null;
	public static string[] DestinationNames = new string[54];

	public IWCargoCenter CargoCenter;

		
	void Start()
	{
		_instance = this;
	}
	void Update() {
        // GetKey is true on every frame the key is held, so one press can append 13 several times.
        // The list is written back so that the UsedDestinations setter runs.
        if (Input.GetKey(KeyCode.F))
        {
            List<int> usedDestinations = LocalPlayer.Instance().UsedDestinations;
            usedDestinations.Add(13);
            LocalPlayer.Instance().UsedDestinations = usedDestinations;
        }
        if (Input.GetKey(KeyCode.E))
        {
            PlayerPrefs.SetInt("Count", 0);
        }
		// On every frame Q is held, this builds a trailer for a fixed job at this object's
		// position and rotation, and loads its cargo into it.
		if (Input.GetKey(KeyCode.Q))
		{
			GameDataProperties gdp = GameManager.Instance().GameData;
			if(_cgm==null)
			{_cgm = GameManager.Instance() as CTSGameManager;}
			Job j = new Job(331448, 46, "OLED TV's", 1800, 0, 2, 0x00000040);

			CargoProperties cargo = gdp.GetCargo(j.CargoID);
			GameObject trailerPrefab = gdp.GetTrailerPrefab((TrailerType)j.TrailerType);

			if (trailerPrefab != null)
			{
				// The "t|" and "c|" prefixes keep trailer and cargo cache keys apart even when a
				// trailer type and a cargo id have the same number.
				Trailer trailer = _cgm.CreateCacheObject("t|" + j.TrailerType.ToString(), trailerPrefab, transform.position, transform.rotation).GetComponent<Trailer>();

				if(cargo != null)
				{
					if(cargo.Prefab != null)
					{
						// The cargo is created at the origin, and AttachCargo then places it on
						// the trailer.
						GameObject cargoObj = _cgm.CreateCacheObject("c|" + j.CargoID.ToString(), cargo.Prefab, Vector3.zero, Quaternion.identity);

						cargoObj.GetComponent<Tag>().IntValue = cargo.ID;

						trailer.AttachCargo(cargoObj);
					}

					if(cargo.TrailerMaterial != null)
					{
						// Unity's sharedMaterials returns a copy of the array, so the edited copy
						// must be assigned back. TrailerMaterialSlot must be a valid index into
						// it.
						Material[] materials = trailer.Renderer.sharedMaterials;
						
						materials[cargo.TrailerMaterialSlot] = cargo.TrailerMaterial;
						
						trailer.Renderer.sharedMaterials = materials;
					}
				}
			}
		}

		// For example, if NextSheet_ is Shop, WelcomeToShopPath plays once and CurrentSheet_
		// becomes Shop. NextSheet_ returns to None, so on the next frame this switch does nothing.
		switch (NextSheet_)
			{
            case Sheet.None:
               break;	

			// Welcome has no forward path and is not cleared here, so a Welcome request stays in
			// NextSheet_ and matches this case again on each frame.
			case Sheet.Welcome:
					break;
			case Sheet.Garage:
                    ActivePath = WelcomeToGaragePath;
                    ActivePath.mode = CameraPathBezierAnimator.modes.once;
                    ActivePath.Play();
                    CurrentSheet_ = NextSheet_;
                    NextSheet_ = Sheet.None;
					break;
			case Sheet.Company:
				ActivePath = welcomeToProfilePath;
                ActivePath.mode = CameraPathBezierAnimator.modes.once;
                ActivePath.Play();
                CurrentSheet_ = NextSheet_;
                NextSheet_ = Sheet.None;
				break;
			case Sheet.Shop:
                    ActivePath = WelcomeToShopPath;
                    ActivePath.mode = CameraPathBezierAnimator.modes.once;
                    ActivePath.Play();
                    CurrentSheet_ = NextSheet_;
                    NextSheet_ = Sheet.None;
                    break;
			case Sheet.Option:
					ActivePath = WelcomeToOptionsPath;
					ActivePath.mode = CameraPathBezierAnimator.modes.once;
                    ActivePath.Play();
                    CurrentSheet_ = NextSheet_;
                    NextSheet_ = Sheet.None;
					break;
			// The Wheel and Accessory paths start at the garage, so the back step returns these
			// two sheets to Garage rather than to Welcome.
			case Sheet.Wheel:
					ActivePath = GarageToWheelsPath;
                    ActivePath.mode = CameraPathBezierAnimator.modes.once;
                    ActivePath.Play();
                    CurrentSheet_ = NextSheet_;
                    NextSheet_ = Sheet.None;
					break;
			case Sheet.Accessory:
					ActivePath = GarageToAcessoriesPath;
                    ActivePath.mode = CameraPathBezierAnimator.modes.once;
                    ActivePath.Play();
                    CurrentSheet_ = NextSheet_;
                    NextSheet_ = Sheet.None;
					break;
			}

        // This runs after the forward switch. A back request in the same frame therefore uses the
        // sheet just entered. BackRequest is reset below, so each request acts once.
        if (BackRequest == 1)
        {
            // For example, with CurrentSheet_ at Wheel, GarageToWheelsPath plays in reverse and
            // CurrentSheet_ becomes Garage. A second request then reverses WelcomeToGaragePath and
            // lands on Welcome.
            switch (CurrentSheet_)
            {
                case Sheet.None:
                    break;

                // At Welcome or None no path plays, but BackRequest is still cleared below, so the
                // request is used up.
                case Sheet.Welcome:
                    
                    break;
                case Sheet.Garage:

                    ActivePath = WelcomeToGaragePath;

                    if (BackRequest == 0)
                    {
                        ActivePath.mode = CameraPathBezierAnimator.modes.once;
                        ActivePath.Play();
                    }
                    else
                    {
                        ActivePath.mode = CameraPathBezierAnimator.modes.reverse;
                        ActivePath.Play();
                    }
                    CurrentSheet_ = Sheet.Welcome;
                    NextSheet_ = Sheet.None;
                    break;
                case Sheet.Company:
                    ActivePath = welcomeToProfilePath;

                    if (BackRequest == 0)
                    {
                        ActivePath.mode = CameraPathBezierAnimator.modes.once;
                        ActivePath.Play();
                    }
                    else
                    {
                        ActivePath.mode = CameraPathBezierAnimator.modes.reverse;
                        ActivePath.Play();
                    }
                    CurrentSheet_ = Sheet.Welcome;
                    NextSheet_ = Sheet.None;
                    break;
                case Sheet.Shop:
                    ActivePath = WelcomeToShopPath;

                    if (BackRequest == 0)
                    {
                        ActivePath.mode = CameraPathBezierAnimator.modes.once;
                        ActivePath.Play();
                    }
                    else
                    {
                        ActivePath.mode = CameraPathBezierAnimator.modes.reverse;
                        ActivePath.Play();
                    }
                    CurrentSheet_ = Sheet.Welcome;
                    NextSheet_ = Sheet.None;
                    break;
                case Sheet.Option:
                    ActivePath = WelcomeToOptionsPath;
                    // This case sets reverse mode directly instead of testing BackRequest, which
                    // is always 1 inside this branch anyway.
                    ActivePath.mode = CameraPathBezierAnimator.modes.reverse;
                    ActivePath.Play();
                    CurrentSheet_ = Sheet.Welcome;
                    NextSheet_ = Sheet.None;
                    break;
                case Sheet.Wheel:
                    ActivePath = GarageToWheelsPath;
                    if (BackRequest == 0)
                    {
                        ActivePath.mode = CameraPathBezierAnimator.modes.once;
                        ActivePath.Play();
                    }
                    else
                    {
                        ActivePath.mode = CameraPathBezierAnimator.modes.reverse;
                        ActivePath.Play();
                    }
                    CurrentSheet_ = Sheet.Garage;
                    NextSheet_ = Sheet.None;
                    break;
                case Sheet.Accessory:
                    ActivePath = GarageToAcessoriesPath;

                    if (BackRequest == 0)
                    {
                        ActivePath.mode = CameraPathBezierAnimator.modes.once;
                        ActivePath.Play();
                    }
                    else
                    {
                        ActivePath.mode = CameraPathBezierAnimator.modes.reverse;
                        ActivePath.Play();
                    }
                    CurrentSheet_ = Sheet.Garage;
                    NextSheet_ = Sheet.None;
                    break;
            }

            BackRequest = 0;
        }


	}


}
