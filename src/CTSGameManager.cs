/*
 * Runs a driving session in a cell-based road world: it spawns and configures the player's
 * vehicle, routes the player to pickup, destination and fuel targets, and handles taking,
 * delivering and rewarding cargo jobs. Start wires the menu buttons and subscribes to the world
 * manager's path, target and cell events, and Update waits for that manager to be ready before
 * placing the spawn and then the vehicle. Most world-changing steps run inside
 * OverlayManager.DoCycle callbacks, usually after UpdateWorldOrigin has moved the vehicle, camera
 * and trailer by the origin shift. Shared state (_job, _activeCellEntry, _checkFuel, _local,
 * Stats) ties the job, navigation, fuel and quit flows together, and every exit path saves _local
 * first.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Random = UnityEngine.Random;

/// <summary>
/// Scene-level manager built on CarGameManager, whose Awake, Start, Update, GetSpawnPoint and
/// SpawnLocalVehicle it overrides and extends.
/// </summary>
public class CTSGameManager : CarGameManager
{
    /// <summary>
    /// On-screen input schemes indexed by the integer value of _local.InputMode; Start enables only
    /// the selected one, or disables all of them when a gamepad is detected.
    /// </summary>
    public PlayerInput[] PlayerInput;
    public GameObject LightCargoPrefab;
    public bool Night;
    public GearboxType TestGearbox;
    public SSNotification Notification;
    public string TrafficLevel;
    /// <summary>
    /// Material swaps applied in Awake (Source copied into Target) and undone in OnDestroy (Default
    /// copied back into Target).
    /// </summary>
    public MaterialMap[] MatMaps;
    /// <summary>
    /// Object tagged "StartPosition", found in Awake and passed to SpawnLocalVehicle once the world
    /// manager is ready.
    /// </summary>
    private GameObject spawnPointObj;

    /// <summary>
    /// Time.time at Start; OnQuitToMenu subtracts it to get the whole seconds of play.
    /// </summary>
    protected float _gameStartTime;
    protected Transform _spawnPoint;
    protected vp_Timer _fadeInTimer;

    /// <summary>
    /// Pools of inactive objects keyed by a string such as "t|" plus a cargo base type, filled by
    /// ReleaseCacheObject and drained by CreateCacheObject.
    /// </summary>
    protected Dictionary<string, BetterList<GameObject>> _objectCache = new Dictionary<string, BetterList<GameObject>>();

    protected GameMenuHelper _gmh;
    public VehicleInputManager _vim;
    protected IWManager _iw;
    /// <summary>
    /// Set once in Update, the first frame IWManager reports ready; it gates vehicle spawning and
    /// the minimap.
    /// </summary>
    protected bool _managerready;
    protected APIManager _api;
    public Job _job;
    /// <summary>
    /// Direction through which the player last entered a cell; it picks the help-reset entry, the
    /// first automatic route and the arrow shown when the route ends in the current cell.
    /// </summary>
    protected IWDirection _activeCellEntry;
    /// <summary>
    /// Cleared on the first cell-change event, so the automatic route to the nearest pickup is
    /// planned only once per session.
    /// </summary>
    protected bool _spawnNavigate = true;
    protected Stats _stats;
    /// <summary>
    /// Fuel-empty watch in Update: set to false when the out-of-fuel prompt is raised, and set back
    /// to true by the help flows after fuel is added, so the prompt cannot repeat while the player
    /// is stranded.
    /// </summary>
    protected bool _checkFuel = true;

    protected override void Awake()
    {
        // Reading the property caches the APIManager component in _api before the base class
        // starts.
        var apiManager = Api;

        // Copies shader and properties into the shared Target materials, so the change stays on
        // those materials until OnDestroy copies the defaults back.
        if (MatMaps != null && MatMaps.Length > 0)
        {
            foreach (var matMap in MatMaps)
            {
                var target = matMap.Target;
                var source = matMap.Source;

                target.shader = source.shader;
                target.CopyPropertiesFromMaterial(source);
            }
        }

        // Looked up before base.Awake so the spawn object is known before any later frame tries to
        // place the vehicle.
        spawnPointObj = GameObject.FindGameObjectWithTag("StartPosition");

        base.Awake();

        // Outside real gameplay the session drives LocalTestVehicle instead of the profile's
        // vehicle; _local is read only after base.Awake has run.
        if (_local.RealGameplay == false)
        {
            _local.VehicleID = LocalTestVehicle;
        }
    }

    #region Create Job
    /// <summary>
    /// Builds the random job list for a cargo center, returning num - 1 jobs, one of which is a
    /// fixed job. For num = 4, Random.Range(0, 3) picks fixedJobIndex from 0 to 2 and the loop adds
    /// three jobs; for num of 1 or less the loop never runs and the list is empty.
    /// </summary>
    public List<Job> GetAllJobs(int num)
    {
        List<Job> jobList = new List<Job>();

        string[] names = { "Christmas Goods", "Divtek", "OLED TV's" };
        int[] weights = { 5000, 4500, 3500 };
        int[] lightTruckWeights = { 1000, 1500, 2000 };
        int[] cargoIds = {
            4,  5,  20, 21, 22, 23,
            24, 26, 31, 25, 30, 41, 42, 41
                           };

        // The integer Random.Range excludes its upper bound, so fixedJobIndex always falls on an
        // index the loop visits when num is 2 or more.
        int fixedJobIndex = UnityEngine.Random.Range(0, num - 1);

        for (int i = 0; i < num - 1; i++)
        {
            if (i != fixedJobIndex)
            {
                // Every random job in one call gets the same key, for example 3314149 when num is
                // 4.
                int _key = 3314145 + num;
                int _cargoId = cargoIds[UnityEngine.Random.Range(0, cargoIds.Length)];
                string _name = names[UnityEngine.Random.Range(0, names.Length)];
                // The weight table depends on LocalPlayer.IsLightTruck, while the light flag on
                // the next line comes from the vehicle data; both index arrays of length 3, so the
                // random index is valid for either table.
                int _weight = LocalPlayer.Instance().IsLightTruck ? lightTruckWeights[UnityEngine.Random.Range(0, weights.Length)] : weights[UnityEngine.Random.Range(0, weights.Length)];

                int _light = GameData.GetVehicle(Local.VehicleID).LightTruck ? 1 : 0;

                int _trailer = 2;
                int _cargoType = 64;

                jobList.Add(new Job(_key, _cargoId, _name, _weight, _light, _trailer, _cargoType));
            }
            else
            {
                // Fixed job with key 0, cargo 5 and a weight of 1500 that does not change with the
                // truck type.
                jobList.Add(new Job(0, 5, "Divtek", 1500, 0, 2, 64));
            }
        }

        return jobList;
    }

    /// <summary>
    /// Static list of five hard-coded jobs; unlike the instance overload it needs no player or
    /// vehicle state.
    /// </summary>
    public static List<Job> GetAllJobs()
    {

        List<Job> jobList = new List<Job>();

        jobList.Add(new Job(331451, 23, "Christmas Goods", 5000, 1, 2, 64));

        jobList.Add(new Job(331450, 24, "Christmas Goods", 5000, 1, 4, 64));


        jobList.Add(new Job(331449, 25, "Divtek", 1500, 1, 8, 64));

        jobList.Add(new Job(331448, 26, "Divtek", 1500, 0, 9, 64));

        jobList.Add(new Job(331447, 27, "OLED TV's", 1800, 1, 16, 64));

        return jobList;
    }
    #endregion

    /// <summary>
    /// Charges needMoney and adds amount litres through OnBuyFuelComplete; OnBuyFuelCallback calls
    /// it with a cost of 0.
    /// </summary>
    public void BuyFuel(float needMoney, int amount)
    {
        OnBuyFuelComplete(needMoney, amount);
    }


    #region Helpers

    /// <summary>
    /// Cycles the vehicle camera and shows its zero-based index plus one on the camera label, so
    /// camera 0 reads "1".
    /// </summary>
    public void ChangeCamera()
    {
        if (_vim != null)
        {
            int cam = _vim.ChangeCamera();
            GameMenuHelper.Instance.CameraName.text = string.Format("{0}", cam + 1);
        }
    }

    /// <summary>
    /// The button turns green while the headlights are on and white when off, from the state
    /// ChangeHeadlights returns; it does nothing until a vehicle exists.
    /// </summary>
    public void ChangeHeadlights()
    {
        if (_localVehicle != null)
        {
            if (_vim.ChangeHeadlights())
            {
                GameMenuHelper.Instance.Headlights.defaultColor = Color.green;
            }
            else
            {
                GameMenuHelper.Instance.Headlights.defaultColor = Color.white;
            }
        }
    }

    /// <summary>
    /// Takes a pooled object for key, instantiating prefab into the pool first if the pool is
    /// empty, then pops it, places it at pos and rot and activates it. Objects go back into the
    /// pool with ReleaseCacheObject under the same key.
    /// </summary>
    public GameObject CreateCacheObject(string key, GameObject prefab, Vector3 pos, Quaternion rot)
    {
        if (!_objectCache.ContainsKey(key))
        {
            _objectCache.Add(key, new BetterList<GameObject>());
        }

        BetterList<GameObject> cachedObjs = _objectCache[key];
        if (cachedObjs.size == 0)
        {
            cachedObjs.Add(Instantiate(prefab, pos, rot) as GameObject);
        }

        GameObject obj = cachedObjs.Pop();
        obj.transform.position = pos;
        obj.transform.rotation = rot;
        obj.SetActive(true);
        return obj;
    }

    /// <summary>
    /// Receives a boxed bool from the vehicle's cruise-control toggle: blue while cruise control is
    /// active, white otherwise.
    /// </summary>
    private void CruiseCallback(object arg)
    {
        bool active = (bool)arg;
        _gmh.CruiseControl.defaultColor = active ? Color.blue : Color.white;
    }

    /// <summary>
    /// Route filter for light trucks: it accepts an asset only if its custom data has a
    /// "CargoCenter" list with more than three entries whose third entry converts to 1. Any other
    /// asset, or a non-IWAssetData argument, is rejected.
    /// </summary>
    private bool FilterLightCargoCenters(object arg)
    {
        IWAssetData asset = arg as IWAssetData;
        if (asset != null)
        {
            IDictionary custom = asset.custom as IDictionary;

            if (custom != null && custom.Contains("CargoCenter"))
            {
                IList params_list = custom["CargoCenter"] as IList;
                if (params_list.Count > 3)
                {
                    return Convert.ToInt32(params_list[2]) == 1;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Far clip plane used on low quality; Start uses 260 for every other quality, and subclasses
    /// may override this value.
    /// </summary>
    protected virtual float GetLowQualityCameraFarClip()
    {
        return 125f;
    }

    public override TrafficWaypoint GetPlayerVehicleWaypoint()
    {
        if (_vim != null)
        {
            return _vim.Waypoint;
        }

        return null;
    }

    /// <summary>
    /// Resolves the spawn from _local.Spawn, written by OnIWCellChanged as a cell key, a space and
    /// a direction name, for example "3_5 IWEast". The direction is found by substring, so "IWEast"
    /// matches "East"; an empty Spawn starts at cell "0_0" with no direction.
    /// </summary>
    protected override Transform GetSpawnPoint()
    {
        if (string.IsNullOrEmpty(_local.Spawn) == false)
        {
            string[] split = _local.Spawn.Split(' ');
            // Stays 0 (no direction) if the second word names none of the four directions, and
            // that 0 is stored in _activeCellEntry too.
            IWDirection dir = 0;
            if (split[1].IndexOf("East") >= 0)
            {
                dir = IWDirection.IWEast;
            }
            else if (split[1].IndexOf("West") >= 0)
            {
                dir = IWDirection.IWWest;
            }
            else if (split[1].IndexOf("North") >= 0)
            {
                dir = IWDirection.IWNorth;
            }
            else if (split[1].IndexOf("South") >= 0)
            {
                dir = IWDirection.IWSouth;
            }

            // Remembered so that help resets and the first automatic route use the same entry side
            // the player saved.
            _activeCellEntry = dir;
            IWManager.Instance.InitializeSpawn(split[0], dir);
        }
        else
        {
            IWDirection noDirection = 0;
            IWManager.Instance.InitializeSpawn("0_0", noDirection);
        }

        return IWManager.Instance.SpawnPoint;
    }

    /// <summary>
    /// Maps server errors to UI: session and token errors offer a restart that clears the token, an
    /// HTTP error shows a retry message whose callback does nothing, and any other error text goes
    /// to the notification bar as is.
    /// </summary>
    private void HandleResponseError(APIResponse r)
    {
        if (r.Error == "errNoProfile" ||
            r.Error == "errNoProfileLoaded" ||
            r.Error == "errToken")
        {
            MessageManager.Instance.AddMessage("Your session has expired!\nLet's restart the game.", "Error", RestartGameCallback, null);
        }
        else if (r.Error == "HTTP Error")
        {
            MessageManager.Instance.AddMessage("Please check your Internet connection!", "Error", delegate { }, "Retry");
        }
        else
        {
            Notification.Add(r.Error, true);
        }
    }

    // Let help leave player near to current cell when it is far away
    private void HelpResetVehicle()
    {
        // Traffic is cleared first so no AI vehicle is left where the truck is about to be placed.
        TrafficSystem trafficSystem = TrafficSystem.Instance();
        if (trafficSystem != null)
        {
            trafficSystem.Clear();
        }

        IWCell cell = IWPlayer.Instance.Cell;

        BetterList<IWRoadData> entryData = new BetterList<IWRoadData>();
        BetterList<IWRoadData> exitData = new BetterList<IWRoadData>();
        cell.GetAllTrafficEntries(entryData, exitData);

        IWRoadData dataSpawnPoint = null;
        // Prefers the cell entry matching the side the player last entered; if none matches, the
        // first entry is used, which needs the cell to have at least one entry.
        foreach (IWRoadData data in entryData)
        {
            if (data.direction == _activeCellEntry)
            {
                dataSpawnPoint = data;
                break;
            }
        }

        if (dataSpawnPoint == null)
        {
            dataSpawnPoint = entryData[0];
        }

        VehicleInputManager vim = _vim;
        vim.transform.rotation = dataSpawnPoint.waypoint.Transf.rotation;

        GameObject obj = new GameObject("helpspawnpoint");
        RaycastHit hit;
        // Casts down up to 10 units from the entry waypoint with layer mask 4096 and lifts the
        // point by 0.8 units; if the ray hits nothing, the new object keeps its default position
        // at the world origin and the vehicle is moved there.
        if (Physics.Raycast(dataSpawnPoint.waypoint.Transf.position, Vector3.down, out hit, 10f, 4096))
        {
            obj.transform.position = hit.point;
            obj.transform.Translate(0.8f * Vector3.up);
        }

        vim.transform.position = obj.transform.position;

        var truck = vim as CTSVehicle;
        if (truck != null && truck.Trailer != null)
        {
            var trailer = truck.Trailer;
            trailer.Transf.rotation = vim.transform.rotation;
            // The trailer is first aligned with the truck, then shifted by the gap between its
            // anchor and the truck's tow point, so the anchor lands on the tow point.
            Vector3 offset = trailer.Anchor.position - truck.TrailerTowPoint.position;
            trailer.Transf.Translate(-offset, Space.World);
        }

        // The temporary helper object only carried the position, so it is destroyed at once.
        DestroyImmediate(obj);
    }

    /// <summary>
    /// Parses an "x_y" cell key, for example "12_7" to x = 12 and y = 7, routes to it accepting any
    /// entry side, and on a non-empty path shows the start arrows and the distance. With a
    /// four-cell path the label gets 3 cells, so "18km".
    /// </summary>
    public void NavigateToJobDestination(string destination)
    {
        Debug.Log("destination   :  " + destination);
        int sep = destination.IndexOf("_");
        int x = Convert.ToInt32(destination.Substring(0, sep));
        int y = Convert.ToInt32(destination.Substring(sep + 1));
        IWManager.IWRouteData rd = _iw.SetRouteTarget(x, y, IWDirection.IWNorth | IWDirection.IWSouth | IWDirection.IWWest | IWDirection.IWEast, IWDestinationType.IWDestination3, IWPlayer.Instance.Cell);
        if (rd != null && rd.path.size > 0)
        {
            _iw.HideDirectionArrows();
            ShowStartDirectionArrows(rd);
            SetTravelingDistance(rd.path.size - 1);
        }
    }

    /// <summary>
    /// Same flow as OnPayCompleted(APIResponse) except that a no-funds error is not singled out.
    /// When the empty-fuel prompt has already fired (_checkFuel false), the vehicle stays where it
    /// is, the origin is updated and the watch is re-armed; otherwise the vehicle is moved back to
    /// a cell entry. Both add 20 fuel and then resume through OnQuit_No.
    /// </summary>
    private void OnAdCompleted(APIResponse r)
    {
        if (r.IsResponseSuccess())
        {
            // Update token
            _local.Token = SSTools.GetDictString("token", r.Dict);
            OverlayManager.Instance.DoCycle(delegate
            {
                if (_checkFuel == true)
                {
                    HelpResetVehicle();
                    _vim.AddFuel(20);
                }
                else
                {
                    UpdateWorldOrigin();
                    _checkFuel = true;
                    _vim.AddFuel(20);
                }
                OnQuit_No();
            }, null);
        }
        else
        {
            HandleResponseError(r);
        }
    }

    /// <summary>
    /// Re-enables the camera script after the fuel dialog is closed by its ad option.
    /// </summary>
    private void OnAdsFuelCallback(object args)
    {
        _vim.CameraScript.enabled = true;
    }

    private void OnApplicationPause(bool pauseStatus)
    {
    }

    /// <summary>
    /// The dialog passes the chosen amount as a boxed int, and it is bought at a cost of 0.
    /// </summary>
    private void OnBuyFuelCallback(object args)
    {
        _vim.CameraScript.enabled = true;

        BuyFuel(0, (int)args);
    }

    /// <summary>
    /// Deducts funds through UpdateFunds, which also refreshes and animates the funds label, then
    /// fills the tank.
    /// </summary>
    private void OnBuyFuelComplete(float funds, int amount)
    {
        UpdateFunds(-(int)funds);

        _vim.AddFuel(amount);

        Notification.Add("Fuel added!", true);
    }

    private void OnCancelFuelCallback()
    {
        _vim.CameraScript.enabled = true;
    }

    /// <summary>
    /// Entry point when a cargo center loads: it passes the center and its parent cargo cell to
    /// OnJobList, but only while an APIManager component is present.
    /// </summary>
    public void OnCargoCenterLoaded(IWCargoCenter cc, IList jobs)
    {
        if (cc != null)
        {
            IWCargoCell cargoCell = cc.GetComponentInParent<IWCargoCell>();
            if (Api != null)
            {
                object[] objects = new object[] { cc, cargoCell };
                OnJobList(cc, cargoCell, jobs);
            }
        }
    }

    /// <summary>
    /// Shows the trailer button while the vehicle is in a cargo trigger, and refreshes its icon to
    /// match whether a job is active.
    /// </summary>
    public void OnCargoTriggered(bool triggered)
    {
        _gmh.Trailer.gameObject.SetActive(triggered);
        if (triggered)
        {
            UpdateTrailerUI();
        }
    }

    public void OnCruiseControl()
    {
        if (_localVehicle != null)
        {
            _vim.SetCruiseControl(new SSTools.CallbackArg(CruiseCallback));
        }
    }

    /// <summary>
    /// Reverses Awake by copying each Default material back into its Target, so shared materials do
    /// not keep the swapped look after this manager is gone.
    /// </summary>
    protected void OnDestroy()
    {
        if (MatMaps != null && MatMaps.Length > 0)
        {
            foreach (var matMap in MatMaps)
            {
                var target = matMap.Target;
                var def = matMap.Default;

                target.shader = def.shader;
                target.CopyPropertiesFromMaterial(def);
            }
        }
    }

    /// <summary>
    /// Quitting the app runs the same save and fade path as choosing Yes in the quit dialog.
    /// </summary>
    private void OnApplicationQuit()
    {
        OnQuit_Yes();
        Debug.Log("dwada++4135");
    }

    public void OnExitButton()
    {
        ShowQuitConfirm();
    }

    /// <summary>
    /// Function to handle the reward of a finished job
    /// </summary>
    /// <param name="RewardID">The ID of the reward</param>
    private void OnFinishJob(int RewardID)
    {
        // The first callback re-bases the world; the second settles the delivery: it moves the
        // leg's distance and fuel into Stats, freezes the vehicle in first gear and opens the
        // reward dialog.
        OverlayManager.Instance.DoCycle(
            delegate
            {
                UpdateWorldOrigin();
            },
            delegate
            {
                VehicleProperties vp = GameData.GetVehicle(_local.VehicleID);

                // The leg's distance is read and zeroed together so the same metres are not
                // counted twice.
                int trav = _vim.TravelDistance;
                _vim.TravelDistance = 0;

                Stats.Distance += trav;
                Stats.Fuel += _vim.GetFuelConsumed();

                _vim.CameraScript.enabled = false;
                _vim.enabled = false;
                // Set gear to first gear
                Drivetrain dt = _vim.GetComponent<Drivetrain>();
                dt.gear = dt.first;

                // Distance shown in whole km by integer division of metres: 2500 travelled plus a
                // stored 800 gives 3300 / 1000 = 3. Fuel is this leg's consumption plus stored
                // use, rounded.
                _gmh.Reward.Show(_local.AdValue, true, RewardID, (trav + LocalPlayer.Instance().Distance_Use) / 1000, Mathf.RoundToInt(_vim.GetFuelConsumed() + LocalPlayer.Instance().Fuel_Use), OnRewardOk, OnRewardBonus);

                // Reset only after the reward dialog has read the consumption.
                _vim.ResetFuelConsumed();
            });
    }

    /// <summary>
    /// Only vehicles with at least one fuel tank get the fuel button when entering or leaving a
    /// station.
    /// </summary>
    public void OnFuelStation(bool entered)
    {
        if (_localVehicle.GetComponent<Drivetrain>().fuelTanks.Length > 0)
        {
            _gmh.FuelBtn.gameObject.SetActive(entered);
        }
    }

    public void OnFuelStationBtn()
    {
        // Check vehicle not moving
        Drivetrain dt = _localVehicle.GetComponent<Drivetrain>();
        // Refueling needs the vehicle nearly stopped: any drivetrain speed above 1 only shows a
        // notification.
        if(dt.velo > 1)
        {
            Notification.Add("You have to Stop!", true);
            return;
        }

        if (dt.fuelTanks.Length > 0)
        {
            // Only the first tank's capacity and level go to the buy dialog, together with the
            // fuel price and ad value from _local.
            FuelTank ft = dt.fuelTanks[0];
            OverlayManager.Instance.DoCycle(
                delegate
                {
                    UpdateWorldOrigin();
                    _gmh.BuyFuel.Show(ft.tankCapacity, ft.currentFuel, _local.FuelPrice, _local.AdValue, false, OnBuyFuelCallback, OnAdsFuelCallback, OnCancelFuelCallback);
                },
                null);
        }
    }


    /// <summary>
    /// Opens the help dialog in place of the quit dialog; the game stays paused until one of its
    /// options resumes it.
    /// </summary>
    public void OnHelp()
    {
        _gmh.QuitConfirm.SetActive(false);
        _gmh.Help.Show(OnHelpPay, OnHelpAd, OnHelpCancel);
    }

    /// <summary>
    /// Uses up one ad credit and plays a video whose completion runs OnPayCompleted, which refuels
    /// and resets the vehicle.
    /// </summary>
    private void OnHelpAd()
    {
        _vim.CameraScript.enabled = true;
        LocalPlayer.Instance().AdConf--;
        CytarenSdk.PlayVideo(OnPayCompleted);
    }

    /// <summary>
    /// Undoes the pause from ShowQuitConfirm without saving.
    /// </summary>
    private void OnHelpCancel()
    {
        Time.timeScale = 1f;
        AudioListener.pause = false;
    }

    /// <summary>
    /// Help costs a flat 70 funds from LocalPlayer. With 50 funds the result would be -20, so only
    /// a toast is shown and nothing changes; with 100 the balance becomes 30 and help proceeds.
    /// </summary>
    private void OnHelpPay()
    {
        _vim.CameraScript.enabled = true;

        int funds = LocalPlayer.Instance().Funds - 70;
        if (funds >= 0)
        {
            LocalPlayer.Instance().Funds = funds;
            GameMenuHelper.Instance.Funds.text = LocalPlayer.Instance().Funds.ToString();
        }
        else
        {
            CytarenSdk.showToast("No Enough Money !");
            return;
        }

        OnPayCompleted();
    }

    private void OnInitialFadeIn()
    {
    }

    /// <summary>
    /// Handles the world's cell-change event, whose argument is an object array of the new cell and
    /// the waypoint it was entered through. It records the entry side and the spawn string used on
    /// the next load, and on the first call only it routes the player from the saved spawn to the
    /// nearest pickup.
    /// </summary>
    private void OnIWCellChanged(object arg)
    {
        object[] objs = arg as object[];
        IWCell cell = objs[0] as IWCell;
        TrafficWaypoint wp = objs[1] as TrafficWaypoint;

        string key = cell.GetKey();
        // A side counts only when the cell has an exit on that side and the waypoint is one of
        // that side's entries; if none matches, the previous entry side and spawn are kept.
        if (cell.IsExit(IWDirection.IWEast) && cell.IsEastEntry(wp))
        {
            _activeCellEntry = IWDirection.IWEast;
            _local.Spawn = key + " " + IWDirection.IWEast.ToString();
        }
        else if (cell.IsExit(IWDirection.IWWest) && cell.IsWestEntry(wp))
        {
            _activeCellEntry = IWDirection.IWWest;
            _local.Spawn = key + " " + IWDirection.IWWest.ToString();
        }
        else if (cell.IsExit(IWDirection.IWNorth) && cell.IsNorthEntry(wp))
        {
            _activeCellEntry = IWDirection.IWNorth;
            _local.Spawn = key + " " + IWDirection.IWNorth.ToString();
        }
        else if (cell.IsExit(IWDirection.IWSouth) && cell.IsSouthEntry(wp))
        {
            _activeCellEntry = IWDirection.IWSouth;
            _local.Spawn = key + " " + IWDirection.IWSouth.ToString();
        }

        // The sublevel name is added only to the debug label text; the saved spawn key stays the
        // bare cell key.
        if (_iw.Cells[cell.GetKey()].sublevel != null)
        {
            key = key + " - " + _iw.Cells[cell.GetKey()].sublevel.Name;
        }

        if (_spawnNavigate)
        {
            _spawnNavigate = false;

            // Find path when player spawn, first initialize
            string[] split = _local.Spawn.Split(' ');
            // Uses the entry side just recorded, so this relies on the branches above having
            // matched; a direction of 0 skips the automatic route, although the one-time flag is
            // already cleared.
            IWDirection dir = _activeCellEntry;
            if (_iw.Cells.ContainsKey(split[0]))
            {
                cell = _iw.Cells[split[0]].cell;
                if (cell != null)
                {
                    if (dir != 0)
                    {
                        wp = null;
                        switch (dir)
                        {
                            case IWDirection.IWEast:
                                // The first traffic entry on the recorded side is the route's
                                // start waypoint.
                                wp = cell.TrafficEastEntries[0];
                                break;
                            case IWDirection.IWNorth:
                                wp = cell.TrafficNorthEntries[0];
                                break;
                            case IWDirection.IWSouth:
                                wp = cell.TrafficSouthEntries[0];
                                break;
                            case IWDirection.IWWest:
                                wp = cell.TrafficWestEntries[0];
                                break;
                        }

                        IWManager.IWRouteData[] routes = null;
                        // Light trucks search only cargo centers that pass
                        // FilterLightCargoCenters; other vehicles may take any IWDestination3
                        // target. Both searches ask for one route.
                        LightTruck lt = _vim as LightTruck;
                        if (lt != null)
                        {
                            routes = _iw.FindDestinationRoute(cell,
                                wp, IWDestinationType.IWDestination3, 1,
                                FilterLightCargoCenters);
                        }
                        else
                        {
                            routes = _iw.FindDestinationRoute(cell,
                                wp, IWDestinationType.IWDestination3, 1, null);
                        }

                        if (routes.Length > 0)
                        {
                            OnNavigateToPU(routes[0]);
                        }
                    }
                }
            }
        }
        GameMenuHelper.Instance.Debug.text = key;
    }

    /// <summary>
    /// Handles the world's next-target event, whose argument is an object array of the destination
    /// and its route. At the active job's destination cell it enables parking once, and it points
    /// the target cell's arrows at the entry side of the route's last step.
    /// </summary>
    private void OnIWNextTarget(object arg)
    {
        object[] objs = arg as object[];
        IWDestination dest = objs[0] as IWDestination;
        IWManager.IWRouteData route = objs[1] as IWManager.IWRouteData;

        IWCargoCenter cc = dest.Asset as IWCargoCenter;
        if (cc != null)
        {
            IWCargoCell cell = cc.GetComponentInParent<IWCargoCell>();
            if (cell != null)
            {
                if (_job != null && cell.GetKey() == _job.Destination && cc.IsParkingEnabled() == false)
                {
                    cc.EnableParking();
                }

                if (route != null && route.path.size > 0)
                {
                    IWDirection dir = route.path[route.path.size - 1].entry;
                    cell.ResetDirectionArrows();
                    cell.ShowCargoEntryDirection(dir);
                }
            }
        }
        else
        {
            IWFuelStation fs = dest.Asset as IWFuelStation;
            if (fs != null)
            {
                IWFuelStationCell cell = fs.GetComponentInParent<IWFuelStationCell>();
                if (cell != null)
                {
                    if (route != null && route.path.size > 0)
                    {
                        IWDirection dir = route.path[route.path.size - 1].entry;
                        cell.ResetDirectionArrows();
                        cell.ShowFuelEntryDirection(dir);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Remaining cells are the path size minus the current index minus one: size 10 at index 3
    /// leaves 6 cells, shown as "36km".
    /// </summary>
    private void OnIWPathUpdated(object arg)
    {
        IWManager.IWRouteData rd = arg as IWManager.IWRouteData;
        if (rd != null)
        {
            SetTravelingDistance(rd.path.size - rd.pathidx - 1);
        }
    }

    /// <summary>
    /// Handles the target-reached event with the same parking and arrow logic as OnIWNextTarget,
    /// then hides the route distance label because the target has been reached. The argument array
    /// also carries two int indices, and the cast needs both to be present.
    /// </summary>
    private void OnIWTargetReached(object arg)
    {
        object[] objs = arg as object[];
        IWDestination dest = objs[0] as IWDestination;
        IWManager.IWRouteData route = objs[1] as IWManager.IWRouteData;
        int index = (int)objs[2];
        int prevIndex = (int)objs[3];

        IWCargoCenter cc = dest.Asset as IWCargoCenter;
        if (cc != null)
        {
            IWCargoCell cell = cc.GetComponentInParent<IWCargoCell>();
            if (cell != null)
            {
                if (_job != null && cell.GetKey() == _job.Destination && cc.IsParkingEnabled() == false)
                {
                    cc.EnableParking();
                }

                if (route != null && route.path.size > 0)
                {
                    IWDirection dir = route.path[route.path.size - 1].entry;
                    cell.ResetDirectionArrows();
                    cell.ShowCargoEntryDirection(dir);
                }
            }
        }
        else
        {
            IWFuelStation fs = dest.Asset as IWFuelStation;
            if (fs != null)
            {
                IWFuelStationCell cell = fs.GetComponentInParent<IWFuelStationCell>();
                if (cell != null)
                {
                    if (route != null && route.path.size > 0)
                    {
                        IWDirection dir = route.path[route.path.size - 1].entry;
                        cell.ResetDirectionArrows();
                        cell.ShowFuelEntryDirection(dir);
                    }
                }
            }
        }

        _gmh.RouteDistance.gameObject.SetActive(false);

    }

    /// <summary>
    /// Builds the destination choices for a job: it measures the route in cells to every known
    /// destination from the player's cell, then offers the nearest unused ones, one per distinct
    /// distance, up to 15 of them. It finishes by opening the destination dialog.
    /// </summary>
    private void OnJobDest(Job j, IWCargoCenter cc, CargoBase cb)
    {
        j.ClearDestinations();

        // All destinations with their route distance
        List<JobDestination> allDestinations = new List<JobDestination>();
        // Destinations offered to the player
        List<JobDestination> offeredDestinations = new List<JobDestination>();

        int desCount = SheetPathManager.DestinationNames.Length;

        List<Vector2> desCache = SheetPathManager._instance.DestinationCells;
        string[] desName = SheetPathManager.DestinationNames;

        Dictionary<int, int> desDicDistance = new Dictionary<int, int>();
        List<int> distances = new List<int>();

        // Every index gets an entry in allDestinations, even unreachable ones, so
        // allDestinations[i] always lines up with destination i for the lookup further down.
        for (int i = 0; i < desCount; i++)
        {
            // A zero cell marks no location; such destinations and unroutable ones are listed with
            // 0 distance under a fixed fallback name and are never offered.
            if (desCache[i] == Vector2.zero)
            {
                allDestinations.Add(new JobDestination(i, 0, 0, "Passau: Epic Logistics"));
                continue;
            }

            Vector2 uv = desCache[i];
            int x = (int)uv.x;
            int y = (int)uv.y;

            IWManager.IWRouteData rd = _iw.SetRouteTarget(x, y, IWDirection.IWNorth | IWDirection.IWSouth | IWDirection.IWWest | IWDirection.IWEast, IWDestinationType.IWDestination3, IWPlayer.Instance.Cell);

            if (rd == null || rd.path.size == 0)
            {
                allDestinations.Add(new JobDestination(i, 0, 0, "Passau: Epic Logistics"));
                continue;
            }

            int dis = rd.path.size - 1;

            allDestinations.Add(new JobDestination(i, dis, dis, desName[i]));

            // Only destinations at least one cell away that the player has not already delivered
            // to (UsedDestinations) become candidates.
            if (dis > 0 && !LocalPlayer.Instance().UsedDestinations.Contains(i))
            {
                desDicDistance.Add(i, dis);
                distances.Add(dis);
                Debug.Log("+++: " + i);
            }
        }

        distances.Sort();

        int index = 0;
        int dis_last = 0;
        // Walks the sorted distances and takes a destination only when the distance is larger than
        // the last one taken, and for it the first dictionary key with that distance. Distances 3,
        // 5, 5, 8 offer three destinations, one for each of 3, 5 and 8, and the second destination
        // at 5 is never offered.
        for (int k = 0; k < distances.Count; k++)
        {
            if (distances[k] > dis_last)
            {
                dis_last = distances[k];
                index++;
                foreach (int dic_i in desDicDistance.Keys)
                {
                    if (desDicDistance[dic_i].Equals(distances[k]))
                    {
                        offeredDestinations.Add(allDestinations[dic_i]);
                        break;
                    }
                }
            }

            // Stops once 15 distinct distances have been offered.
            if (index >= 15)
            {
                break;
            }
        }

        for (int k = 0; k < offeredDestinations.Count; k++)
        {
            Debug.Log("Destion=  " + offeredDestinations[k].Simpledistance);
            j.AddDestination(offeredDestinations[k]);
        }

        // Show the destination choices
        _gmh.JobDest.Initialize(j, cc, cb);
    }

    // Assigning jobs and parking bay execution logic
    private void OnJobList(IWCargoCenter center, IWCargoCell cell, IList jobs)
    {
        // Jobs are generated only for a center that has not been initialized, one fewer than its
        // spawn count, and each is stamped with the cell key as its pickup.
        if (center != null)
        {
            if (center.Initialized == false)
            {
                List<Job> jobList = GetAllJobs(center.Spawns.Length);

                if (cell != null)
                {
                    for (int i = 0; i < jobList.Count; i++)
                    {
                        jobList[i].Pickup = cell.GetKey();
                    }
                }

                // The coroutine starts only while the center's object is active in the hierarchy;
                // otherwise its jobs are not set up on this call.
                if (center.gameObject.activeInHierarchy)
                {
                    StartCoroutine(Parking(center, cell, jobList));
                }
            }
        }
    }

    /// <summary>
    /// Waits half a second, then gives the jobs to the center, telling it whether a job is active
    /// and whether this cell is that job's destination.
    /// </summary>
    private IEnumerator Parking(IWCargoCenter center, IWCargoCell cell, List<Job> lst)
    {
        yield return new WaitForSeconds(0.5f);

        if (_job != null)
        {
            if (_job.Destination != null && cell != null)
            {
                center.InitJobs(lst, true, _job.Destination == cell.GetKey());
            }
            else
            {
                center.InitJobs(lst, true, false);
            }
        }
        else
        {
            center.InitJobs(lst, false, false);
        }
    }

    private void OnMinimap()
    {
        if (_managerready)
        {
            IWMinimap minimap = IWMinimap.Instance;
        }
    }

    /// <summary>
    /// Routes to the nearest IWDestination4 target from the player's current cell and waypoint, and
    /// shows a notification when no route with a path is found.
    /// </summary>
    public void OnNavigateToFuel()
    {
        IWPlayer player = IWPlayer.Instance;

        _iw.HideDirectionArrows();

        IWManager.IWRouteData[] routes = _iw.FindDestinationRoute(player.Cell, 
            player.Waypoint, IWDestinationType.IWDestination4, 1, null);

        if (routes != null && routes.Length > 0 && routes[0].path != null)
        {
            _iw.SetRoute(routes[0]);
            ShowStartDirectionArrows(routes[0]);
            SetTravelingDistance(routes[0].path.size - 1);
        }
        else
        {
            Notification.Add("Unable to find path to fuel station!", true);
        }
    }

    public void OnNavigateToJob()
    {
        _iw.HideDirectionArrows();

        if (_job != null)
        {
            NavigateToJobDestination(_job.Destination);
        }
    }

    /// <summary>
    /// Makes rd the active route and shows its first arrows and distance; rd must be non-null
    /// because its path is read.
    /// </summary>
    public void OnNavigateToPU(IWManager.IWRouteData rd)
    {
        _iw.SetRoute(rd);
        ShowStartDirectionArrows(rd);
        SetTravelingDistance(rd.path.size - 1);
    }

    /// <summary>
    /// Collects up to two cargo-center routes, only when no job is active, and for each routed cell
    /// the center code at index 1 of its "CargoCenter" data and the matching sprite name. With
    /// several matching assets in one cell the last one wins; with a job active the GPS dialog gets
    /// the job and null arrays.
    /// </summary>
    private void OnOpenGPSBtn()
    {
        IWPlayer player = IWPlayer.Instance;
        LightTruck lt = _vim as LightTruck;
        IWManager.IWRouteData[] rds = null;

        if (_job == null)
        {
            if (lt != null)
            {
                rds = _iw.FindDestinationRoute(player.Cell, 
                    player.Waypoint, IWDestinationType.IWDestination3, 2, 
                    FilterLightCargoCenters);
            }
            else
            {
                rds = _iw.FindDestinationRoute(player.Cell, 
                    player.Waypoint, IWDestinationType.IWDestination3, 2, 
                    null);
            }
        }

        string[] dests = null;
        string[] des_names = null;
        if (rds != null && rds.Length > 0)
        {
            dests = new string[rds.Length];
            des_names = new string[rds.Length];

            for (int i = 0; i < rds.Length; i++)
            {
                IWCellData cell = _iw.Cells[rds[i].key];
                foreach (IWAssetData asset in cell.assets)
                {
                    IDictionary custom = asset.custom as IDictionary;
                    if (custom != null && custom.Contains("CargoCenter"))
                    {
                        IList cargoData = custom["CargoCenter"] as IList;
                        if (cargoData.Count > 1)
                        {
                            dests[i] = cargoData[1] as string;
                            des_names[i] = _gmh.JobDest.FindSpriteName(cargoData[1] as string);
                        }
                    }
                }
            }
        }

        _gmh.SimpleGPS.Show(_job, rds, dests, des_names);
    }

    /// <summary>
    /// Server-paid help: on success it saves the new token and refuels through the same reset flow
    /// as OnPayCompleted(); a no-funds error only shows a notification, and other errors go to
    /// HandleResponseError.
    /// </summary>
    private void OnPayCompleted(APIResponse r)
    {
        if (r.IsResponseSuccess())
        {
            // Update token
            _local.Token = SSTools.GetDictString("token", r.Dict);

            OverlayManager.Instance.DoCycle(delegate
            {
                if (_checkFuel == true)
                {
                    HelpResetVehicle();
                    _vim.AddFuel(20);
                }
                else
                {
                    UpdateWorldOrigin();
                    _vim.AddFuel(20);
                    _checkFuel = true;
                }

                OnQuit_No();
            },
            delegate
            {
            });
        }
        else if (r.Error == "errNoFunds")
        {
            Notification.Add("Not enough money!", true);
        }
        else
        {
            HandleResponseError(r);
        }
    }

    /// <summary>
    /// Local help completion used by the paid and ad options: when the empty-fuel prompt already
    /// fired, it only re-bases the origin and re-arms the watch, otherwise it moves the vehicle
    /// back to a cell entry. Either way it adds 20 fuel and resumes play through OnQuit_No.
    /// </summary>
    private void OnPayCompleted()
    {
        OverlayManager.Instance.DoCycle(delegate
        {
            if (_checkFuel == true)
            {
                HelpResetVehicle();
                _vim.AddFuel(20);
            }
            else
            {
                UpdateWorldOrigin();
                _vim.AddFuel(20);
                _checkFuel = true;
            }

            OnQuit_No();
        },
        delegate
        {
        });

    }

    /// <summary>
    /// Closes the quit dialog and resumes: it saves _local, then restores time scale and audio
    /// paused by ShowQuitConfirm.
    /// </summary>
    public void OnQuit_No()
    {
        _local.Save(GameData);
        _gmh.QuitConfirm.SetActive(false);
        Time.timeScale = 1f;
        AudioListener.pause = false;
    }

    public void OnQuit_Yes()
    {
        OnQuitToMenu(false);
    }

    /// <summary>
    /// Leaves to the menu. When isEnd is false it records the play time in seconds and moves this
    /// session's distance and fuel use into LocalPlayer before fading out; StartLevelLoad then
    /// saves the vehicle and loads the menu.
    /// </summary>
    public void OnQuitToMenu(bool isEnd)
    {
        _local.Save(GameData);

        if (!isEnd)
        {
            Stats.PlayTime = Mathf.RoundToInt(Time.time - _gameStartTime);

            LocalPlayer.Instance().Distance_Use += _vim.TravelDistance;
            LocalPlayer.Instance().Fuel_Use += _vim.GetFuelConsumed();
        }
        _local.LoadAdOnLevelLoad = true;

        _gmh.QuitConfirm.SetActive(false);
        Time.timeScale = 1f;
        AudioListener.pause = false;

        OverlayManager.Instance.DoFadeOut(StartLevelLoad);
    }


    /// <summary>
    /// Saves the active camera and the fuel level on the vehicle data, then quits the application
    /// after an overlay cycle; no play time or mileage is recorded here.
    /// </summary>
    public void OnQuitApp()
    {
        Debug.Log("Quit");
        _gmh.QuitConfirm.SetActive(false);

        VehicleInputManager vim = _vim;
        if (vim != null)
        {
            _local.DriveCam = vim.ActiveCamera;
            GameData.GetVehicle(_local.VehicleID).Fuel = vim.GetFuelLevel();
        }

        _local.Save(GameData);

        OverlayManager.Instance.DoCycle(delegate
        {
            Application.Quit();
        }, null);
    }

    private void OnRewardAdCompleted(APIResponse r)
    {
        if (r.IsResponseSuccess())
        {
            // Update token
            _local.Token = SSTools.GetDictString("token", r.Dict);
        }
        else
        {
            HandleResponseError(r);
        }
    }

    /// <summary>
    /// Completion of the bonus video: it adds one ad credit and pays LocalPlayer.AdValue into the
    /// funds shown by UpdateFunds.
    /// </summary>
    private void GetRewardBonus()
    {
        LocalPlayer.Instance().AdConf++;
        UpdateFunds(LocalPlayer.Instance().AdValue);
    }

    private void OnRewardBonus()
    {
        // Handle Ad Request
        CytarenSdk.PlayVideo(GetRewardBonus);
    }

    /// <summary>
    /// Undoes OnFinishJob's freeze by re-enabling the camera script and vehicle input.
    /// </summary>
    private void OnRewardOk(object arg)
    {
        _vim.CameraScript.enabled = true;

        _vim.enabled = true;

        // RewardUI.Show has credited the reward: show the funds
        UpdateFunds(0);
    }

    /// <summary>
    /// Attaches the picked cargo and starts the job. j.Destination must already be set, since an
    /// empty one skips everything. The overlay callback moves the cargo from the center to the
    /// vehicle, resets gear and the per-leg counters after banking them in Stats, and starts
    /// navigation.
    /// </summary>
    private void OnTakeJob(Job j, IWCargoCenter cc, CargoBase cb, JobDestination jd)
    {
        int jobID = j.ID;
        string destination = j.Destination;
        if (j.ID == jobID && string.IsNullOrEmpty(destination) == false)
        {
            OverlayManager.Instance.DoCycle(delegate
            {
                UpdateWorldOrigin();

                cc.Remove(cb);
                cb.CargoCenter = null;
                _vim.AttachCargo(cb);

                Drivetrain dt = _vim.GetComponent<Drivetrain>();
                dt.gear = dt.first;

                cc.ActivatePickup(false);

                Stats.Distance += _vim.TravelDistance;
                Stats.Fuel += _vim.GetFuelConsumed();

                LocalPlayer.Instance().Distance_Use = 0;
                LocalPlayer.Instance().Fuel_Use = 0;
                _vim.ResetFuelConsumed();
                _vim.TravelDistance = 0;

                NavigateToJobDestination(destination);
                // The callback reads _job.Name, so it relies on _job having been set by the
                // assignment after DoCycle.
                Notification.Add("Job received!\n'" + _job.Name + "'", true);
            },
            null);

            // The job becomes active right away, while attaching the cargo is left to the overlay
            // callback.
            _job = j;
            _job.Destination = destination;
        }
    }

    /// <summary>
    /// Function to handle the taken jobs
    /// </summary>
    public void OnTakeJobDestination(Job j, JobDestination jd, IWCargoCenter cc, CargoBase cb)
    {
        // Job id, destination index, pickup key and profile id are gathered into a dictionary that
        // is not passed anywhere in this method.
        Dictionary<string, object> obj = new Dictionary<string, object>();
        obj.Add("jobid", j.ID);
        obj.Add("destid", jd.Idx);
        obj.Add("cckey", j.Pickup);
        obj.Add("id", _local.ActiveProfile.ID);

        object[] objs = new object[] { j, cc, cb };
        OnTakeJob(j, cc, cb, jd);
        //Save the taken job in the own profile
        LocalPlayer.Instance().SaveJobs(j.ID, j.CargoID, j.Pickup, j.Destination, j.LightTruck, j.CargoType);
        // "Count" is 1 while a job is in progress; delivery in OnTrailerBtn sets it back to 0.
        PlayerPrefs.SetInt("Count", 1);
    }

    /// <summary>
    /// Completes delivery of the attached cargo: it starts the reward flow, detaches the cargo and
    /// clears its links, then returns it to the center or to the object cache. Light trucks reopen
    /// the center's pickup. _job must still be set on entry, because its CargoID is read before it
    /// is cleared.
    /// </summary>
    private void DetachCargoLogic(bool nocell)
    {
        VehicleInputManager vim = _vim;
        // The center is read before DetachCargo, since the cargo's link is cleared afterwards.
        IWCargoCenter cc = vim.Cargo.CargoCenter;
        OnFinishJob(_job.CargoID);
        CargoBase cb = vim.DetachCargo();
        cb.CargoCenter = null;
        cb.Job = null;

        // Visible cargo is put back at the center unless nocell is true; other cargo goes to the
        // pool under "t|" plus its base type, where CreateCacheObject can reuse it.
        if (cb.IsVisibleCargo() && !nocell)
        {
            if (cc != null)
            {
                cc.Add(cb);
            }
        }
        else
        {
            ReleaseCacheObject(
                "t|" + cb.BaseType().ToString(),
                cb.gameObject);
        }

        if (cc != null)
        {
            cc.RemoveParking();
        }

        LightTruck lt = vim as LightTruck;
        if (lt != null && cc != null)
        {
            cc.ActivatePickup(true);
        }

        _job = null;
        _gmh.RouteDistance.gameObject.SetActive(false);
        _gmh.Trailer.gameObject.SetActive(false);

        CytarenSdk.Instance.ShowInterstitial();
    }


    /// <summary>
    /// The trailer button has two roles. With cargo attached it delivers, but only when the cargo's
    /// center is in the job's destination cell. With no cargo it offers the cargo under
    /// CargoBase.current by opening the destination chooser.
    /// </summary>
    protected void OnTrailerBtn()
    {
        if (IWPlayer.Instance != null)
        {
            VehicleInputManager vim = _vim;
            if (vim.Cargo != null)
            {
                IWCargoCenter cc = vim.Cargo.CargoCenter;

                if (cc != null)
                {
                    IWCargoCell cell = cc.GetComponentInParent<IWCargoCell>();

                    _iw.HideDirectionArrows();
                    cell.ResetDirectionArrows();

                    // This needs an active _job whenever cargo is attached and linked to a center;
                    // a center that is not the destination leaves the button doing nothing.
                    if (cell.GetKey() == _job.Destination)
                    {
                        {
                            PlayerPrefs.SetInt("Count", 0);
                            BetterList<JobDestination> destinations = _job.GetDestination();
                            for (int i = 0; i < destinations.size; i++)
                            {
                                // The delivered destination is found by matching its name to the
                                // job's DestinationCompany and is added to UsedDestinations, so
                                // OnJobDest will not offer it again.
                                if (destinations[i].Name == _job.DestinationCompany)
                                {
                                    List<int> usedDestinations = LocalPlayer.Instance().UsedDestinations;
                                    usedDestinations.Add(destinations[i].Idx);
                                    LocalPlayer.Instance().UsedDestinations = usedDestinations;
                                    break;
                                }
                            }


                            Dictionary<string, object> obj = new Dictionary<string, object>();
                            obj.Add("id", _local.ActiveProfile.ID);
                            obj.Add("jobid", _job.ID);

                            DetachCargoLogic(false);
                        }
                    }
                }
            }
            else
            {
                CargoBase cb = CargoBase.current;
                if (cb != null)
                {
                    LightTruck lt = vim as LightTruck;
                    Trailer trailer = cb as Trailer;
                    // Trailers need a heavy truck; light trucks get a notification and nothing is
                    // attached.
                    if (lt != null && trailer != null)
                    {
                        Notification.Add("You need heavy truck to attach trailers!", true);
                        return;
                    }

                    Job j = cb.Job;
                    IWCargoCenter cc = cb.CargoCenter;
                    // The selected center is published to SheetPathManager before OnJobDest builds
                    // the choices.
                    SheetPathManager._instance.CargoCenter = cc;
                    if (cc != null)
                    {
                        Dictionary<string, object> obj = new Dictionary<string, object>();
                        obj.Add("jobid", j.ID);
                        obj.Add("cckey", j.Pickup);
                        obj.Add("id", _local.ActiveProfile.ID);

                        object[] objs = new object[] { j, cc, cb };
                        OnJobDest(j, cc, cb);

                        _gmh.Trailer.gameObject.SetActive(false);
                    }
                }
            }
        }
    }

    protected void PrepareGameplay()
    {
        // Spawn point handling
        _spawnPoint = GetSpawnPoint();
    }

    /// <summary>
    /// Returns an object to the pool under key: it is deactivated and unparented so it no longer
    /// follows a vehicle or center, and a null object is ignored.
    /// </summary>
    public void ReleaseCacheObject(string key, GameObject obj)
    {
        if (obj != null)
        {
            obj.SetActive(false);
            obj.transform.parent = null;

            if (!_objectCache.ContainsKey(key))
            {
                _objectCache.Add(key, new BetterList<GameObject>());
            }

            _objectCache[key].Add(obj);
        }
    }

    /// <summary>
    /// Restart after a session error: the token is cleared before the normal quit-to-menu flow.
    /// </summary>
    private void RestartGameCallback()
    {
        _local.Token = string.Empty;
        OnQuit_Yes();
    }

    public void ResumeNPCs()
    {
        if (IWPlayer.Instance != null)
        {
            IWPlayer player = IWPlayer.Instance;
            if (player.Cell != null)
            {
                player.Cell.ResumeNPCs();
            }
        }
    }

    /// <summary>
    /// Each route cell counts as 6 km, so 3 cells read "18km". A negative count hides the label and
    /// leaves its text unchanged.
    /// </summary>
    private void SetTravelingDistance(int cells)
    {
        if (cells >= 0)
        {
            _gmh.RouteDistance.text = (cells * 6).ToString() + "km";
        }
        _gmh.RouteDistance.gameObject.SetActive(cells >= 0);
    }

    public void ShowDriverCamera(bool show)
    {
        // The camera label's grandparent holds the whole camera control, so that object is toggled
        // instead of the label.
        GameMenuHelper.Instance.CameraName.cachedTransform.parent.parent.gameObject.SetActive(show);
    }

    /// <summary>
    /// Setting the time scale to 0 stops time-based updates and physics, and the audio is paused;
    /// OnQuit_No, OnHelpCancel and OnQuitToMenu restore both.
    /// </summary>
    protected void ShowQuitConfirm()
    {
        _gmh.QuitConfirm.SetActive(true);
        Time.timeScale = 0;
        AudioListener.pause = true;
    }

    /// <summary>
    /// Shows the first arrow of a route in the player's current cell. In fuel and cargo cells a
    /// longer path points at the first exit, and a one-cell path, whose target is this cell, points
    /// at the side the player entered. Other cells show an arrow from the entry side to the first
    /// exit.
    /// </summary>
    private void ShowStartDirectionArrows(IWManager.IWRouteData rd)
    {
        if (rd.path.size == 0)
            return;

        IWCell cell = IWPlayer.Instance.Cell;
        IWFuelStationCell fuelCell = cell as IWFuelStationCell;
        if (fuelCell != null)
        {
            fuelCell.ResetDirectionArrows();
            IWDirection dir = rd.path[0].exit;
            if (rd.path.size > 1)
            {
                fuelCell.ShowFuelExitDirection(dir);
            }
            else
            {
                fuelCell.ShowFuelEntryDirection(_activeCellEntry);
            }
        }
        else
        {
            IWCargoCell cargoCell = cell as IWCargoCell;
            if (cargoCell != null)
            {
                cargoCell.ResetDirectionArrows();
                IWDirection dir = rd.path[0].exit;
                if (rd.path.size > 1)
                {
                    cargoCell.ShowCargoExitDirection(dir);
                }
                else
                {
                    cargoCell.ShowCargoEntryDirection(_activeCellEntry);
                }
            }
            else if (cell != null && rd.path.size > 0)
            {
                cell.HideDirectionArrow();
                cell.ShowDirectionArrow(_activeCellEntry, rd.path[0].exit);
            }
        }
    }

    /// <summary>
    /// After the base spawn it adds IWPlayer if missing, caches the vehicle's VehicleInputManager
    /// in _vim and initializes it with the vehicle data, input scheme, saved camera and gearbox.
    /// </summary>
    protected override void SpawnLocalVehicle(int vehicleID, GameObject spPoint)
    {
        base.SpawnLocalVehicle(vehicleID, spPoint);

        NGUITools.AddMissingComponent<IWPlayer>(_localVehicle);
        Drivetrain dt = _localVehicle.GetComponent<Drivetrain>();
        Axles wheel = _localVehicle.GetComponent<Axles>();
        _vim = _localVehicle.GetComponent<VehicleInputManager>();
        GameMenuHelper.Instance.CameraName.text = string.Format("{0}", _local.DriveCam + 1);

        // A detected gamepad takes priority over the on-screen scheme chosen by InputMode.
        PlayerInput pi = _gamepadInput != null ? _gamepadInput : PlayerInput[(int)_local.InputMode];

        _vim.ShowHeadlamps(Night);

        GearboxType gearbox = _local.Gearbox;
        // Test sessions use the gearbox set in the inspector instead of the profile's.
        if (_local.RealGameplay == false)
        {
            gearbox = TestGearbox;
        }

        _vim.Initialize(GameData.GetVehicle(vehicleID), pi, _local.DriveCam, (int)gearbox);
    }

    //Initializing game
    protected override void Start()
    {
        base.Start();
        _iw = IWManager.Instance;
        _gameStartTime = Time.time;

        string[] names = Input.GetJoystickNames();

        // A gamepad counts as connected only if the first joystick name is non-empty, because
        // Unity can report empty names for disconnected devices.
        if (names.Length > 0 && names[0].Length > 0)
        {
            GameObject obj = new GameObject("__gamepad__");
            // The gamepad input holder is hidden and not saved with the scene.
            obj.hideFlags = HideFlags.DontSave | HideFlags.HideInHierarchy | HideFlags.NotEditable;

            _gamepadInput = obj.AddComponent<GamepadPlayerInput>();

            for (int i = 0; i < PlayerInput.Length; i++)
            {
                PlayerInput[i].gameObject.SetActive(false);
            }
        }
        else
        {
            for (int i = 0; i < PlayerInput.Length; i++)
            {
                PlayerInput[i].gameObject.SetActive((int)_local.InputMode == i);
            }
        }

        if (_local.GameQuality != CTSQuality.eLow)
        {
            MainCamera.farClipPlane = 260f;
        }
        else
        {
            MainCamera.farClipPlane = GetLowQualityCameraFarClip();
        }

        PerfStats.ShowStats = CTSGlobals.ShowFPS;
        PerfStats.StatsLabel.gameObject.SetActive(CTSGlobals.ShowFPS);

        _gmh = GameMenuHelper.Instance;
        if (_gmh != null)
        {
            if (CTSGlobals.Beta)
            {
                _gmh.DevCompleteMission.onClick.Add(new EventDelegate(delegate { Notification.Add("Not implemented!", true); }));
            }

            _gmh.Debug.gameObject.SetActive(CTSGlobals.Beta);
            _gmh.DevCompleteMission.gameObject.SetActive(CTSGlobals.Beta);

            _gmh.ExitButton.onClick.Add(new EventDelegate(OnExitButton));
            _gmh.QuitYes.onClick.Add(new EventDelegate(OnQuit_Yes));
            _gmh.QuitNo.onClick.Add(new EventDelegate(OnQuit_No));

            _gmh.DriverCamera.onClick.Add(new EventDelegate(ChangeCamera));

            _gmh.Trailer.onClick.Add(new EventDelegate(OnTrailerBtn));

            _gmh.FuelBtn.onClick.Add(new EventDelegate(OnFuelStationBtn));

            _gmh.GPS.onClick.Add(new EventDelegate(OnOpenGPSBtn));

            _gmh.CruiseControl.onClick.Add(new EventDelegate(OnCruiseControl));
            _gmh.QuitApp.onClick.Add(new EventDelegate(OnQuitApp));

            _gmh.HelpButton.onClick.Add(new EventDelegate(OnHelp));

            // The headlight button works only in night scenes and starts green, matching the lit
            // lamps from ShowHeadlamps(Night); by day it is hidden.
            if (_gmh.Headlights != null)
            {
                if (Night)
                {
                    _gmh.Headlights.onClick.Add(new EventDelegate(ChangeHeadlights));
                    _gmh.Headlights.defaultColor = Color.green;
                }
                else
                {
                    _gmh.Headlights.gameObject.SetActive(false);
                }
            }
        }

        // A zero change only refreshes and animates the funds label.
        UpdateFunds(0);

        // Fade in
        OverlayManager.Instance.SetBlack();
        _fadeInTimer = vp_Timer.In(1f, delegate
        {
            OverlayManager.Instance.DoFadeIn(OnInitialFadeIn);
        });

        // In real gameplay the profile's vehicle goes into LocalTestVehicle, which Update spawns
        // once the world is ready.
        if (_local.RealGameplay)
        {
            LocalTestVehicle = _local.VehicleID;
        }

        // These subscriptions deliver routing and cell events to the handlers above; the handlers
        // read _gmh, _vim and _iw, all of which are set up by Start or by the spawn.
        _iw.OnPathUpdated += OnIWPathUpdated;
        _iw.OnTargetReached += OnIWTargetReached;

        _iw.OnCellChanged += OnIWCellChanged;

        _iw.OnNextTarget += OnIWNextTarget;
    }

    /// <summary>
    /// Runs after the fade-out: it writes the camera, fuel level and this session's distance into
    /// the vehicle's data, saves, and loads the loader scene with "menu" as the next level.
    /// </summary>
    private void StartLevelLoad()
    {
        VehicleInputManager vim = _vim;
        if (vim != null)
        {
            _local.DriveCam = vim.ActiveCamera;

            VehicleProperties vp = GameData.GetVehicle(_local.VehicleID);
            vp.Fuel = vim.GetFuelLevel();
            vp.Mileage += Stats.Distance;
        }

        _local.Save(GameData);

        CTSGlobals.NextLevelName = "menu";
        Application.LoadLevel("LevelLoader");
    }

    public void SuspendNPCs()
    {
        if (IWPlayer.Instance != null)
        {
            IWPlayer player = IWPlayer.Instance;
            if (player.Cell != null)
            {
                player.Cell.SuspendNPCs();
            }
        }

    }

    /// <summary>
    /// Each frame it spawns the pending vehicle once the world is ready, toggles the quit dialog on
    /// Escape, marks the world ready and prepares the spawn point, and watches for an empty tank.
    /// </summary>
    protected override void Update()
    {
        base.Update();

        if (_managerready)
        {
            // -1 means nothing left to spawn; setting it before spawning keeps the spawn to a
            // single call. Because _managerready is set further down, the vehicle appears one
            // frame after the world reports ready.
            if (LocalTestVehicle != -1)
            {
                int vehicleID = LocalTestVehicle;
                LocalTestVehicle = -1;
                SpawnLocalVehicle(vehicleID, spawnPointObj);
            }
        }

        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (_gmh.QuitConfirm.activeSelf)
                OnQuit_No();
            else
                ShowQuitConfirm();
        }

        // Becomes ready only once, so the spawn point is resolved and the traffic scene is loaded
        // additively only a single time.
        if (!_managerready && IWManager.Instance.IsReady())
        {
            _managerready = true;
            PrepareGameplay();

            // Additive loading traffic
            if (_local.Traffic && !string.IsNullOrEmpty(TrafficLevel))
            {
                Application.LoadLevelAdditiveAsync(TrafficLevel);
            }
        }

        // Check player fuel level.
        if (_checkFuel && _vim != null && _vim.GetFuelLevel() == 0 && 
            Mathf.Abs(_vim.Velocity) < 0.1f && OverlayManager.Instance.IsPlaying() == false)
        {
            _checkFuel = false;
            MessageManager.Instance.AddMessage("You have no fuel, call for help!", 
                "Info", delegate { OnHelp(); }, null);
        }

    }

    /// <summary>
    /// Adds change to _local.Funds and restarts the label's scale tween, so even a zero change
    /// animates the label.
    /// </summary>
    public void UpdateFunds(int change)
    {
        _local.Funds += change;
        _gmh.Funds.text = _local.Funds.ToString();

        TweenScale tw = _gmh.Funds.GetComponent<TweenScale>();
        tw.ResetToBeginning();
        tw.PlayForward();
    }

    /// <summary>
    /// Child 0 of the trailer button is shown with no active job and child 1 with one; WidgetHelper
    /// must hold at least two objects.
    /// </summary>
    private void UpdateTrailerUI()
    {
        WidgetHelper wh = _gmh.Trailer.GetComponent<WidgetHelper>();
        if (_job == null)
        {
            wh.Objects[0].SetActive(true);
            wh.Objects[1].SetActive(false);
        }
        else
        {
            wh.Objects[0].SetActive(false);
            wh.Objects[1].SetActive(true);
        }
    }

    /// <summary>
    /// Grid distance between two cells: (2,3) to (5,1) gives 3 + 2 = 5.
    /// </summary>
    int simpleDes(int x, int y, int x_, int y_)
    {
        return Mathf.Abs(x - x_) + Mathf.Abs(y - y_);
    }

    /// <summary>
    /// Moves the world origin to the player's cell. A non-zero shift means the world moved, so
    /// traffic is cleared and the vehicle, the camera if it is unparented, and any trailer are
    /// moved by the same shift to stay in place relative to the world.
    /// </summary>
    public void UpdateWorldOrigin()
    {
        IWCell cell = IWPlayer.Instance.Cell;
        Vector3 shift = Vector3.zero;
        if (cell != null)
        {
            shift = _iw.SetWorldOrigin(cell.X, cell.Y);
        }

        // if update it mean player move to the new cell
        if (shift != Vector3.zero)
        {
            // remove all traffic ai
            TrafficSystem trafficSystem = TrafficSystem.Instance();
            if (trafficSystem != null)
            {
                trafficSystem.Clear();
            }

            Vector3 pos = _vim.transform.position;
            _vim.transform.position = pos + shift;
            Debug.Log("name:   ++===" + _vim.gameObject.name);
            // The vehicle's distance reference is reset so the jump from the shift does not count
            // as distance travelled.
            _vim.ResetDistancePosition();

            // A parented camera moves with its parent, so only a free camera is shifted.
            if (MainCamera.transform.parent == null)
            {
                pos = MainCamera.transform.position;
                MainCamera.transform.position = pos + shift;
            }

            CTSVehicle truck = _vim as CTSVehicle;
            if (truck != null)
            {
                Trailer trailer = truck.Trailer;
                if (trailer != null)
                {
                    pos = trailer.Transf.position;
                    trailer.Transf.position = pos + shift;
                }
            }
        }
    }

    /// <summary>
    /// Caches the APIManager component on first read; it stays null if this object has none.
    /// </summary>
    public APIManager Api
    {
        get
        {
            if (_api == null)
            {
                _api = GetComponent<APIManager>();
            }

            return _api;
        }
    }

    public VehicleInputManager VIM
    {
        get { return _vim; }
    }

    /// <summary>
    /// Creates this session's stats record on the active profile on first use and tags it with the
    /// current vehicle ID; later reads return the same record.
    /// </summary>
    public Stats Stats
    {
        get
        {
            if (_stats == null)
            {
                _stats = LocalPlayer.Instance().ActiveProfile.AddStats();
                _stats.VehicleId = _local.VehicleID;
            }

            return _stats;
        }
    }
    #endregion
}
