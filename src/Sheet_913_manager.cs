using UnityEngine;
using System.Collections.Generic;
[System.Serializable]
class Des_game
{
	public Vector2 Position;
	string _name;
	public Des_game(Vector2 vs, string _name)
	{
		Position = vs;
		this._name = _name;
	}
}


/// <summary>
/// Drives the menu camera. A sheet set in NextSheet_ plays its path forward once. Setting Back_bool
/// to 1 plays the current sheet's path in reverse.
/// </summary>
public class Sheet_913_manager : MonoBehaviour {
	public static Sheet_913_manager _instance;
	public Sheet CurrentSheet_ = Sheet.None;
	public Sheet NextSheet_ = Sheet.None;
	public int Back_bool = 0;
    public CameraPathBezierAnimator GarageToWheelsPath;
    public CameraPathBezierAnimator WelcomeToOptionsPath;
    public CameraPathBezierAnimator GarageToAcessoriesPath;
    public CameraPathBezierAnimator WelcomeToGaragePath;
    public CameraPathBezierAnimator WelcomeToShopPath;
    public CameraPathBezierAnimator welcomeToProfilePath;
    CameraPathBezierAnimator ExamplePath;

	public List<Vector2> gameDes = new List<Vector2>();

	public List<string> gameDes2 = new List<string>();

	public Dictionary<int, string> SharedMaterials_ = new Dictionary<int, string>();

	CTSGameManager _cgm = null;
	public static string[] gameDes3 = new string[54];

	public IWCargoCenter CargoCenter;

		
	void Start()
	{
		// Other scripts can reach this through _instance only after Start has run.
		_instance = this;
	}
	void Update() {
        // GetKey fires every frame the key is held, so holding F adds 13 once per frame.
        if (Input.GetKey(KeyCode.F))
        {
            List<int> Taco = LocalPlayer.Instance().Used_destion_i;
            Taco.Add(13);
            LocalPlayer.Instance().Used_destion_i = Taco;
        }
        if (Input.GetKey(KeyCode.E))
        {
            PlayerPrefs.SetInt("Count", 0);
        }
		if (Input.GetKey(KeyCode.Q))
		{
			GameDataProperties gdp = GameManager.Instance().GameData;
			// The cast result is cached; it is null if the game manager is not a CTSGameManager.
			if(_cgm==null)
			{_cgm = GameManager.Instance() as CTSGameManager;}
			// Fixed test job; its CargoID and TrailerType pick the cargo and trailer prefab below.
			Job j = new Job(331448, 46, "OLED TV's", 1800, 0, 2, 0x00000040);

			CargoProperties cargo = gdp.GetCargo(j.CargoID);
			GameObject trailerPrefab = gdp.GetTrailerPrefab((TrailerType)j.TrailerType);

			if (trailerPrefab != null)
			{
				// The "t|" and "c|" prefixes keep trailer and cargo ids apart in the shared cache.
				// Holding Q spawns one trailer per frame.
				Trailer trailer = _cgm.CreateCacheObject("t|" + j.TrailerType.ToString(), trailerPrefab, transform.position, transform.rotation).GetComponent<Trailer>();

				if(cargo != null)
				{
					if(cargo.Prefab != null)
					{
						GameObject cargoObj = _cgm.CreateCacheObject("c|" + j.CargoID.ToString(), cargo.Prefab, Vector3.zero, Quaternion.identity);

						// The Tag records which cargo this object holds.
						cargoObj.GetComponent<Tag>().IntValue = cargo.ID;

						trailer.AttachCargo(cargoObj);
					}

					if(cargo.TrailerMaterial != null)
					{
						// sharedMaterials returns a copy, so the edited array must be assigned
						// back. TrailerMaterialSlot must lie inside the array.
						Material[] materials = trailer.Renderer.sharedMaterials;
						
						materials[cargo.TrailerMaterialSlot] = cargo.TrailerMaterial;
						
						trailer.Renderer.sharedMaterials = materials;
					}
				}
			}
		}

		// Each handled request clears NextSheet_, so its path starts only once. A Welcome request
		// does nothing and stays set.
		switch (NextSheet_)
			{
            case Sheet.None:
               break;	

			case Sheet.Welcome:
					break;
			case Sheet.Garage:
                    ExamplePath = WelcomeToGaragePath;
                    ExamplePath.mode = CameraPathBezierAnimator.modes.once;
                    ExamplePath.Play();
                    CurrentSheet_ = NextSheet_;
                    NextSheet_ = Sheet.None;
					break;
			case Sheet.Company:
				ExamplePath = welcomeToProfilePath;
                ExamplePath.mode = CameraPathBezierAnimator.modes.once;
                ExamplePath.Play();
                CurrentSheet_ = NextSheet_;
                NextSheet_ = Sheet.None;
				break;
			case Sheet.Shop:
                    ExamplePath = WelcomeToShopPath;
                    ExamplePath.mode = CameraPathBezierAnimator.modes.once;
                    ExamplePath.Play();
                    CurrentSheet_ = NextSheet_;
                    NextSheet_ = Sheet.None;
                    break;
			case Sheet.Option:
					ExamplePath = WelcomeToOptionsPath;
					ExamplePath.mode = CameraPathBezierAnimator.modes.once;
                    ExamplePath.Play();
                    CurrentSheet_ = NextSheet_;
                    NextSheet_ = Sheet.None;
					break;
			case Sheet.Wheel:
					ExamplePath = GarageToWheelsPath;
                    ExamplePath.mode = CameraPathBezierAnimator.modes.once;
                    ExamplePath.Play();
                    CurrentSheet_ = NextSheet_;
                    NextSheet_ = Sheet.None;
					break;
			case Sheet.Accessory:
					ExamplePath = GarageToAcessoriesPath;
                    ExamplePath.mode = CameraPathBezierAnimator.modes.once;
                    ExamplePath.Play();
                    CurrentSheet_ = NextSheet_;
                    NextSheet_ = Sheet.None;
					break;
			}

        // This runs after the forward switch. A back request in the same frame therefore uses the
        // sheet just entered. Back_bool is reset below, so each request acts once.
        if (Back_bool == 1)
        {
            switch (CurrentSheet_)
            {
                case Sheet.None:
                    break;

                case Sheet.Welcome:
                    
                    break;
                case Sheet.Garage:

                    ExamplePath = WelcomeToGaragePath;

                    if (Back_bool == 0)
                    {
                        ExamplePath.mode = CameraPathBezierAnimator.modes.once;
                        ExamplePath.Play();
                    }
                    else
                    {
                        // Reverse mode plays the same path backwards, so one path serves both
                        // directions.
                        ExamplePath.mode = CameraPathBezierAnimator.modes.reverse;
                        ExamplePath.Play();
                    }
                    CurrentSheet_ = Sheet.Welcome;
                    NextSheet_ = Sheet.None;
                    break;
                case Sheet.Company:
                    ExamplePath = welcomeToProfilePath;

                    if (Back_bool == 0)
                    {
                        ExamplePath.mode = CameraPathBezierAnimator.modes.once;
                        ExamplePath.Play();
                    }
                    else
                    {
                        ExamplePath.mode = CameraPathBezierAnimator.modes.reverse;
                        ExamplePath.Play();
                    }
                    CurrentSheet_ = Sheet.Welcome;
                    NextSheet_ = Sheet.None;
                    break;
                case Sheet.Shop:
                    ExamplePath = WelcomeToShopPath;

                    if (Back_bool == 0)
                    {
                        ExamplePath.mode = CameraPathBezierAnimator.modes.once;
                        ExamplePath.Play();
                    }
                    else
                    {
                        ExamplePath.mode = CameraPathBezierAnimator.modes.reverse;
                        ExamplePath.Play();
                    }
                    CurrentSheet_ = Sheet.Welcome;
                    NextSheet_ = Sheet.None;
                    break;
                case Sheet.Option:
                    ExamplePath = WelcomeToOptionsPath;
                    ExamplePath.mode = CameraPathBezierAnimator.modes.reverse;
                    ExamplePath.Play();
                    CurrentSheet_ = Sheet.Welcome;
                    NextSheet_ = Sheet.None;
                    break;
                case Sheet.Wheel:
                    ExamplePath = GarageToWheelsPath;
                    if (Back_bool == 0)
                    {
                        ExamplePath.mode = CameraPathBezierAnimator.modes.once;
                        ExamplePath.Play();
                    }
                    else
                    {
                        ExamplePath.mode = CameraPathBezierAnimator.modes.reverse;
                        ExamplePath.Play();
                    }
                    // Wheel and Accessory are entered from the garage, so going back lands on
                    // Garage rather than Welcome.
                    CurrentSheet_ = Sheet.Garage;
                    NextSheet_ = Sheet.None;
                    break;
                case Sheet.Accessory:
                    ExamplePath = GarageToAcessoriesPath;

                    if (Back_bool == 0)
                    {
                        ExamplePath.mode = CameraPathBezierAnimator.modes.once;
                        ExamplePath.Play();
                    }
                    else
                    {
                        ExamplePath.mode = CameraPathBezierAnimator.modes.reverse;
                        ExamplePath.Play();
                    }
                    CurrentSheet_ = Sheet.Garage;
                    NextSheet_ = Sheet.None;
                    break;
            }

            Back_bool = 0;
        }


	}


}
