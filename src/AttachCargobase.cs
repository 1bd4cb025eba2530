using UnityEngine;

public class AttachCargobase : MonoBehaviour
{
    private CTSGameManager _cgm;
    private Trailer item;
    private LightCargo component;
    private Job jobs2;
    private bool Once = true;
    private GameDataProperties gameData;
    // Use this for initialization
    void Start()
    {
        // Restoring runs only when "Count" is 1 and GarageToWheelsPath is null; otherwise nothing
        // spawns and Update never attaches anything.
        if (PlayerPrefs.GetInt("Count", 0) == 1 && SheetPathManager._instance.GarageToWheelsPath==null)
        {
                yanchi_Attach();
        }
        // This runs after the restore, but yanchi_Attach sets gameData itself, so the restore does
        // not depend on this line.
        gameData = GameObject.Find("_GameData_").GetComponent<GameDataProperties>();
    }

    void yanchi_Attach()
    {
        if (_cgm == null)
        {
            _cgm = GameManager.Instance() as CTSGameManager;
        }
        gameData = GameManager.Instance().GameData;
        // Missing keys fall back to the given IDs, and to 0 for the light flag and cargo type.
        // Name and 3000 are always fixed here.
        Job job = new Job(PlayerPrefs.GetInt("JobID",331448), PlayerPrefs.GetInt("JobCargoID", 43), "OLED TV's", 3000, PlayerPrefs.GetInt("JobLightT"), 2, PlayerPrefs.GetInt("JobCargoType"));
        job.Pickup = PlayerPrefs.GetString("JobPickup");
        job.Destination = PlayerPrefs.GetString("JobDes");
        jobs2 = job;
        CargoProperties cargo = gameData.GetCargo(job.CargoID);
        if (job.LightTruck)
        {
            component = _cgm.CreateCacheObject("t|-1", _cgm.LightCargoPrefab, transform.position, transform.rotation).GetComponent<LightCargo>();
            if(cargo != null && cargo.TrailerMaterial != null)
            {
                // sharedMaterials returns a copy, so the edited array must be written back for the
                // renderer to change.
                Material[] sharedMaterials = component.CargoRenderer.sharedMaterials;
                sharedMaterials[component.MaterialSlot] = cargo.TrailerMaterial;
                component.CargoRenderer.sharedMaterials = sharedMaterials;
            }
            component.Transf.parent = transform;
            component.Transf.localPosition += Vector3.up;
            component.ActivatePickup(false);
            component.gameObject.SetActive(false);
            component.Job = job;
            
        }
        else
        {
            GameObject trailerPrefab = gameData.GetTrailerPrefab((TrailerType)job.TrailerType);
            if(trailerPrefab != null)
            {
                item = _cgm.CreateCacheObject("t|" + job.TrailerType.ToString(), trailerPrefab, transform.position - transform.forward*5 +transform.up, transform.rotation).GetComponent<Trailer>();
                if (cargo != null)
                {
                    if (cargo.Prefab  != null)
                    {
                        GameObject item2 = _cgm.CreateCacheObject("c|" + job.CargoID.ToString(), cargo.Prefab, Vector3.zero, Quaternion.identity);
                        item2.GetComponent<Tag>().IntValue = cargo.ID;
                        item.AttachCargo(item2);
                    }
                    if (cargo.TrailerMaterial != null)
                    {
                        Material[] sharedMaterials2 = item.Renderer.sharedMaterials;
                        sharedMaterials2[cargo.TrailerMaterialSlot] = cargo.TrailerMaterial;
                        item.Renderer.sharedMaterials = sharedMaterials2;
                    }
                }
            }
        }
    }

    void Update()
    {
        // This waits until the trailer has its joint, so hooking up may happen frames later. Both
        // branches share Once, so at most one hook-up ever runs.
        if (item != null && item.Joint != null && Once)
        {
            _cgm._job = jobs2;
            _cgm._vim.AttachCargo(item);
            Drivetrain component = _cgm._vim.GetComponent<Drivetrain>();
            component.gear = component.first;
            // Stats take the player's used totals before the truck's own fuel and distance
            // counters are zeroed.
            _cgm.Stats.Distance = LocalPlayer.Instance().Distance_Use;
            _cgm.Stats.Fuel = LocalPlayer.Instance().Fuel_Use;
            _cgm._vim.ResetFuelConsumed();
            _cgm._vim.TravelDistance = 0;
            _cgm.NavigateToJobDestination(jobs2.Destination);
            Once = false;
        }


         // Light cargo has no joint to wait for, so it attaches on the first Update after
         // spawning.
         if (component != null && Once)
        {
            _cgm._job = jobs2;
            Debug.Log("2:" + jobs2 + " / " + jobs2.Destination);
            _cgm._vim.AttachCargo(component);
            Drivetrain component2 = _cgm._vim.GetComponent<Drivetrain>();
            component2.gear = component2.first;
            _cgm.Stats.Distance = LocalPlayer.Instance().Distance_Use;
            _cgm.Stats.Fuel = LocalPlayer.Instance().Fuel_Use;
            _cgm._vim.ResetFuelConsumed();
            _cgm._vim.TravelDistance = 0;
            _cgm.NavigateToJobDestination(jobs2.Destination);
            Once = false;
        }
    }
}
