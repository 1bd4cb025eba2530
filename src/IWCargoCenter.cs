/*
 * Cargo depot asset that, for each job in a list, fills the matching spawn point with a pooled
 * light truck or a trailer with its cargo, and tracks these in _cargo. Spots left empty become
 * parking spots, and one of them gets the parking effect. SerializeCustom saves its settings, and
 * DeSerializeCustom reads them back and hands the job list to the CTSGameManager. InitJobs runs
 * once until ResetCargo, called on every enable, returns the pooled objects and clears the flag.
 * _cgm must be set by Start or DeSerializeCustom before anything is created or released.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Random = UnityEngine.Random;

public class IWCargoCenter : IWAsset {
    
    
    [HideInInspector][SerializeField] public string Name;
    
    [HideInInspector][SerializeField] public TrailerType AvailableTrailers;
    [HideInInspector][SerializeField] public TrailerType ReceiveTrailers;
    
    
    [HideInInspector][SerializeField] public CargoType AvailableCargo;
    [HideInInspector][SerializeField] public CargoType ReceiveCargo;
    [HideInInspector][SerializeField] public bool RegularTruck = true;

    /// <summary>
    /// Job i of the list uses Spawns[i]; jobs past the last marker are ignored.
    /// </summary>
    public Transform[] Spawns;
    public GameObject ParkingEffect;

    /// <summary>
    /// When set, the first spawn always becomes a parking spot, and EnableParking runs at the end
    /// of InitJobs even if Target is false.
    /// </summary>
    public bool needEnableParking;
    
    private List<CargoBase> _cargo = new List<CargoBase>();
    private List<Transform> _parkingSpots = new List<Transform>();
    private bool _initialized;
    private CTSGameManager _cgm;
    
    
    private ParkingHelper _ph;
    /// <summary>
    /// Caches the ParkingHelper from ParkingEffect on first use; stays null while ParkingEffect is
    /// unassigned.
    /// </summary>
    public ParkingHelper Parking {
        get {
            if(_ph==null && ParkingEffect!=null) _ph = ParkingEffect.GetComponent<ParkingHelper>();

            return _ph;
        }
    }

    public bool Initialized {
        get {return _initialized;}
    }

    /// <summary>
    /// Only LightCargo items are affected; trailers are skipped.
    /// </summary>
    public void ActivatePickup(bool activate) {
        foreach(CargoBase cargo in _cargo) {
            LightCargo l = cargo as LightCargo;
            if(l!=null) l.ActivatePickup(activate);
        }
    }

    public void Add(CargoBase t) {
        t.Transf.parent = Transf;
        _cargo.Add(t);
    }

    /// <summary>
    /// Reads the list written by SerializeCustom. Index 0 (spawn count) is skipped, 1 is the name,
    /// 2 is 1 for a regular truck, and 3 to 6 are the enum values. The separate "jobs" entry, which
    /// SerializeCustom doesn't write, goes to the game manager only when one is found.
    /// </summary>
    public override void DeSerializeCustom(object custom) {
        IDictionary customData = custom as IDictionary;
        if(customData!=null && customData.Contains("CargoCenter")) {
            IList cc = customData["CargoCenter"] as IList;
            Name = cc[1] as string;
            RegularTruck = Convert.ToInt32(cc[2])==1;
            AvailableTrailers = (TrailerType)Convert.ToInt32(cc[3]);
            ReceiveTrailers = (TrailerType)Convert.ToInt32(cc[4]);
            AvailableCargo = (CargoType)Convert.ToInt32(cc[5]);
            ReceiveCargo = (CargoType)Convert.ToInt32(cc[6]);

            if(_cgm==null) _cgm = GameManager.Instance() as CTSGameManager;

            if(_cgm!=null) {
                IList jobs = customData["jobs"] as IList;
                _cgm.OnCargoCenterLoaded(this,jobs);
            }
        }
    } 

    /// <summary>
    /// Puts the effect on a random parking spot (Random.Range excludes its upper bound, so three
    /// spots give index 0 to 2), shows it and resets the helper. With no spots it returns, and the
    /// effect keeps its current state.
    /// </summary>
    public void EnableParking() {
        if(_parkingSpots.Count == 0)
            return;
        
        Transform spot = _parkingSpots[Random.Range(0, _parkingSpots.Count)];
        ParkingEffect.transform.position = spot.position;
        ParkingEffect.transform.rotation = spot.rotation;
        
        ParkingEffect.SetActive(true);
    
        Parking.Reset();
    }
    
    
    public void InitJobs(List<Job> lst, bool parking=false, bool Target=true) {
        // This guard makes the body run once; ResetCargo clears the flag to allow another pass.
        if(!_initialized) {
            _initialized = true;
    
            _cargo.Clear();

            GameDataProperties gd = GameManager.Instance().GameData;
            int spawnIndex = 0;
            int jobIdx = 0;
            foreach(Job job in lst) {
                jobIdx++;
                // jobIdx counts from 1, so with three spawns the fourth job stops the loop.
                if(Spawns.Length < jobIdx)
                    break;

                // Every branch below advances spawnIndex exactly once, keeping spawn and job in
                // step.
                if(job.ID==0 || (needEnableParking && spawnIndex==0)) { // 0 = empty jobs
                    _parkingSpots.Add(Spawns[spawnIndex]);
                    spawnIndex++;
                }
                else {
                    Transform t = Spawns[spawnIndex];

                    CargoProperties c = gd.GetCargo(job.CargoID);

                    if (job.LightTruck) {
                        // create light truck
                        GameObject tk = _cgm.CreateCacheObject("t|-1", _cgm.LightCargoPrefab, t.position, t.rotation);
                        LightCargo lt = tk.GetComponent<LightCargo>();
                        if (c != null && c.TrailerMaterial != null) {
                            // sharedMaterials returns a copy, so the slot is changed and the array
                            // is assigned back.
                            Material[] m = lt.CargoRenderer.sharedMaterials;
                            m[lt.MaterialSlot] = c.TrailerMaterial;
                            lt.CargoRenderer.sharedMaterials = m;
                            // The job name is the text after the first underscore of the material
                            // name, e.g. "X_Y_Z" gives "Y"; the name needs at least one
                            // underscore.
                            job.Name = c.TrailerMaterial.name.Split('_')[1];
                        }

                        lt.Transf.parent = Transf;

                        // When parking is true, pickup is switched off in both branches because
                        // !parking is false; otherwise ActivatePickup is not called here.
                        if (parking) {
                            if (Target) {
                                lt.ActivatePickup(!parking);
                            } else {
                                lt.ActivatePickup(false);
                            }
                        }

                        lt.Job = job;
                        lt.CargoCenter = this;
                        _cargo.Add(lt);

                        spawnIndex++;
                    } else {
                        GameObject trailerPrefab = gd.GetTrailerPrefab((TrailerType) job.TrailerType);

                        // Without a trailer prefab, the spot is added as a parking spot instead.
                        if (trailerPrefab != null) {
                            GameObject go = _cgm.CreateCacheObject("t|" + job.TrailerType, trailerPrefab, t.position, t.rotation);
                            Trailer tr = go.GetComponent<Trailer>();
                            if (c != null) {
                                if (c.Prefab != null) {
                                    // Cargo is pooled under "c|" plus the cargo id. Its Tag keeps
                                    // c.ID, and ResetCargo releases it under "c|" plus that value.
                                    GameObject cargoGo = _cgm.CreateCacheObject("c|" + job.CargoID, c.Prefab, Vector3.zero, Quaternion.identity);
                                    cargoGo.GetComponent<Tag>().IntValue = c.ID;
                                    tr.AttachCargo(cargoGo);
                                }
                                if (c.TrailerMaterial != null) {
                                    Material[] m = tr.Renderer.sharedMaterials;
                                    m[c.TrailerMaterialSlot] = c.TrailerMaterial;
                                    tr.Renderer.sharedMaterials = m;
                                    job.Name = c.TrailerMaterial.name.Split('_')[1];
                                }
                            }

                            tr.Transf.parent = Transf;
                            tr.CargoCenter = this;
                            tr.Job = job;

                            _cargo.Add(tr);
                        } else {
                            // goto next spot
                            _parkingSpots.Add(Spawns[spawnIndex]);
                        }
                        spawnIndex++;
                    }
                }
            }

            if (Target || needEnableParking)  EnableParking();
        }
    }
    
    public bool IsParkingEnabled() {
        return ParkingEffect.activeSelf;
    }
    
    private void OnEnable() {
        ResetCargo();
    }

    public void Remove(CargoBase t) {
        // Unparents only if the item is still a child of this center.
        if(t.Transf.parent == Transf)
            t.Transf.parent = null;

        _cargo.Remove(t);
    }

    public void RemoveParking() {
       ParkingEffect.SetActive(false);
    }
    
    /// <summary>
    /// Returns each tracked vehicle (keyed by "t|" plus BaseType()) and its cargo to the pool. It
    /// then clears both lists and hides the effect. On first enable _cargo is empty, so the loop
    /// does not need _cgm yet.
    /// </summary>
    public void ResetCargo() {
        _initialized = false;

        if(_cargo!=null) {
            for(int i=0; i<_cargo.Count; i++) {
                GameObject go = _cargo[i].gameObject;
                CargoBase cb = go.GetComponent<CargoBase>();
                GameObject cargo = cb.DetachCargo();

                cb.Job = null;   
                
                if(cargo!=null) {
                    Tag tag = cargo.GetComponent<Tag>();
                    _cgm.ReleaseCacheObject("c|" + tag.IntValue, cargo);
                }

                _cgm.ReleaseCacheObject("t|" + cb.BaseType(), go);

                cb.Reset();
            }

            _cargo.Clear();

            if(_parkingSpots!=null) _parkingSpots.Clear();
        }
        
        if(ParkingEffect!=null) ParkingEffect.SetActive(false);
    }
    

    /// <summary>
    /// The index order must match what DeSerializeCustom reads; jobs are not written here.
    /// </summary>
    public override object SerializeCustom() {
        Dictionary<string,object> custom = new Dictionary<string, object>();
        List<object> cc = new List<object>();
        cc.Add(Spawns.Length);
        cc.Add(Name);
        cc.Add(RegularTruck?1:0);
        cc.Add((int)AvailableTrailers);
        cc.Add((int)ReceiveTrailers);
        cc.Add((int)AvailableCargo);
        cc.Add((int)ReceiveCargo);
        custom.Add("CargoCenter", cc);
        return custom;
    }

    void Start() {
        // The spawn markers are hidden, but their transforms are still used as positions.
        foreach(Transform spawn in Spawns)
            spawn.gameObject.SetActive(false);

        if(_cgm==null) _cgm = GameManager.Instance() as CTSGameManager;
    }

    public void StartParking(CargoBase t) {
        Debug.Log("Start Parking: " + t.gameObject.name);
    }
    
    public void StopParking(CargoBase t) {
        Debug.Log("Stop Parking: " + t.gameObject.name);
    }

    protected void Update() {
        UpdateCargoCenter();
    }
    
    private void UpdateCargoCenter()
    {
    }
}
