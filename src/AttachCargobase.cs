/*
 * When the "Count" pref equals 1 and SheetPathManager's GarageToWheelsPath is null, Start rebuilds
 * a saved job from PlayerPrefs and spawns either a light cargo parented to this object or a
 * trailer carrying the job's cargo. Update then hands that object and the job to the game
 * manager's vehicle, sets first gear, copies distance and fuel use from LocalPlayer into the
 * stats, resets fuel consumed and travel distance, and starts navigation to the destination.
 */
using UnityEngine;

public class AttachCargobase : MonoBehaviour
{
    private CTSGameManager _cgm;
    private Trailer trailer;
    private LightCargo lightCargo;
    private Job restoredJob;
    /// <summary>
    /// Cleared after the first hand-off in Update, so attaching and navigation happen a single
    /// time.
    /// </summary>
    private bool Once = true;
    private GameDataProperties gameData;
    // Use this for initialization
    void Start()
    {
        if (PlayerPrefs.GetInt("Count", 0) == 1 && SheetPathManager._instance.GarageToWheelsPath==null)
        {
                RestoreSavedJob();
        }
        // This runs after the restore, but RestoreSavedJob sets gameData itself, so the restore does
        // not depend on this line.
        gameData = GameObject.Find("_GameData_").GetComponent<GameDataProperties>();
    }

    void RestoreSavedJob()
    {
        if (_cgm == null)
        {
            _cgm = GameManager.Instance() as CTSGameManager;
        }
        gameData = GameManager.Instance().GameData;
        // Missing keys fall back to the literal defaults shown here; JobLightT and JobCargoType
        // fall back to 0.
        Job job = new Job(PlayerPrefs.GetInt("JobID",331448), PlayerPrefs.GetInt("JobCargoID", 43), "OLED TV's", 3000, PlayerPrefs.GetInt("JobLightT"), 2, PlayerPrefs.GetInt("JobCargoType"));
        job.Pickup = PlayerPrefs.GetString("JobPickup");
        job.Destination = PlayerPrefs.GetString("JobDes");
        restoredJob = job;
        // The result may be null, and both branches check it before use.
        CargoProperties cargo = gameData.GetCargo(job.CargoID);
        if (job.LightTruck)
        {
            lightCargo = _cgm.CreateCacheObject("t|-1", _cgm.LightCargoPrefab, transform.position, transform.rotation).GetComponent<LightCargo>();
            if(cargo != null && cargo.TrailerMaterial != null)
            {
                // The array is copied, edited and assigned back, because changing an element of
                // the returned array does not change the renderer.
                Material[] sharedMaterials = lightCargo.CargoRenderer.sharedMaterials;
                sharedMaterials[lightCargo.MaterialSlot] = cargo.TrailerMaterial;
                lightCargo.CargoRenderer.sharedMaterials = sharedMaterials;
            }
            lightCargo.Transf.parent = transform;
            // The cargo is lifted one unit, its pickup is disabled and it is hidden, but Update
            // still attaches it because it only checks for non-null.
            lightCargo.Transf.localPosition += Vector3.up;
            lightCargo.ActivatePickup(false);
            lightCargo.gameObject.SetActive(false);
            lightCargo.Job = job;
            
        }
        else
        {
            // With no prefab for this trailer type, neither trailer nor lightCargo is set, so
            // Update never hands anything off.
            GameObject trailerPrefab = gameData.GetTrailerPrefab((TrailerType)job.TrailerType);
            if(trailerPrefab != null)
            {
                // Spawned five units behind this object and one unit above it.
                trailer = _cgm.CreateCacheObject("t|" + job.TrailerType.ToString(), trailerPrefab, transform.position - transform.forward*5 +transform.up, transform.rotation).GetComponent<Trailer>();
                if (cargo != null)
                {
                    if (cargo.Prefab  != null)
                    {
                        GameObject cargoObject = _cgm.CreateCacheObject("c|" + job.CargoID.ToString(), cargo.Prefab, Vector3.zero, Quaternion.identity);
                        cargoObject.GetComponent<Tag>().IntValue = cargo.ID;
                        trailer.AttachCargo(cargoObject);
                    }
                    if (cargo.TrailerMaterial != null)
                    {
                        Material[] sharedMaterials = trailer.Renderer.sharedMaterials;
                        sharedMaterials[cargo.TrailerMaterialSlot] = cargo.TrailerMaterial;
                        trailer.Renderer.sharedMaterials = sharedMaterials;
                    }
                }
            }
        }
    }

    void Update()
    {
        // Waits until the trailer has a Joint before attaching.
        if (trailer != null && trailer.Joint != null && Once)
        {
            _cgm._job = restoredJob;
            _cgm._vim.AttachCargo(trailer);
            Drivetrain drivetrain = _cgm._vim.GetComponent<Drivetrain>();
            drivetrain.gear = drivetrain.first;
            _cgm.Stats.Distance = LocalPlayer.Instance().Distance_Use;
            _cgm.Stats.Fuel = LocalPlayer.Instance().Fuel_Use;
            _cgm._vim.ResetFuelConsumed();
            _cgm._vim.TravelDistance = 0;
            _cgm.NavigateToJobDestination(restoredJob.Destination);
            Once = false;
        }


         // This path does not wait and runs on the first Update after a light-cargo restore; if
         // the trailer block already ran, Once is false and this block is skipped.
         if (lightCargo != null && Once)
        {
            _cgm._job = restoredJob;
            Debug.Log("2:" + restoredJob + " / " + restoredJob.Destination);
            _cgm._vim.AttachCargo(lightCargo);
            Drivetrain drivetrain = _cgm._vim.GetComponent<Drivetrain>();
            drivetrain.gear = drivetrain.first;
            _cgm.Stats.Distance = LocalPlayer.Instance().Distance_Use;
            _cgm.Stats.Fuel = LocalPlayer.Instance().Fuel_Use;
            _cgm._vim.ResetFuelConsumed();
            _cgm._vim.TravelDistance = 0;
            _cgm.NavigateToJobDestination(restoredJob.Destination);
            Once = false;
        }
    }
}
