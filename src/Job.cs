/*
 * Holds a delivery job and the destinations it can go to. Both Job and JobDestination are built
 * either from explicit values or from a positional list of parsed data. Destinations are added and
 * looked up on the job, either by position in the list or by their own Idx.
 */
using System.Collections.Generic;
using System.Collections;

public class JobDestination
{
    public JobDestination(int idx, int simpleDis, int reward, string name)
    {
        _idx = idx;
        _simpledistance = simpleDis;
        _reward = reward;
        _name = name;
    }

    /// <summary>
    /// Expects [idx, distance, reward, name] with numbers boxed as long; an empty list leaves every
    /// field at its default.
    /// </summary>
    public JobDestination(IList data)
    {
        if (data.Count > 0)
        {
            _idx = (int)(long)data[0];
            _simpledistance = (int)(long)data[1];
            _reward = (int)(long)data[2];
            _name = data[3] as string;
        }
    }

    public int Idx { get { return _idx; } }
    public string Name { get { return _name; } }
    public int Reward { get { return _reward;}}
    public int Simpledistance { get { return _simpledistance;}}

    private int _idx;
    private string _name;
    private int _simpledistance;
    private int _reward;

}

public class Job
{
    public string Des_name = string.Empty;

    public Job(int _id, int _cargoid , string _name , int _weight , int _lightT, int trailer, int cargoType)
    {
        this._id = _id;
        this._cargoid = _cargoid;
        this._name = _name;
        this._weight = _weight;
        this._lightTruck = (_lightT != 0);
        this._trailer = trailer;
        this._cargotype = cargoType;
    }

    /// <summary>
    /// Expects [id, cargoId, name, weight, lightTruck, trailer, cargoType] with numbers boxed as
    /// long, where any non-zero lightTruck counts as true; an empty list leaves the job with
    /// default values.
    /// </summary>
    public Job( IList data)
    {
        if ( data.Count > 0)
        {
            _id = ( int) (long) data[ 0];
            _cargoid = ( int) (long) data[ 1];
            _name = data[ 2] as string;
            _weight = ( int)(long) data[ 3];
            _lightTruck = ((int)(long)data[ 4] != 0);
            _trailer = ( int) (long) data[ 5];
            _cargotype = ( int) (long) data[ 6];
        }
    }

    public void AddDestination(JobDestination jd)
    {
        _destinations.Add(jd);
    }

    public void ClearDestinations()
    {
        _destinations.Clear();
    }

    /// <summary>
    /// Looks up by position and returns null when idx is at or past the count.
    /// </summary>
    public JobDestination GetDestination(int idx)
    {
        if (_destinations.size > idx)
        {
            return _destinations[idx];
        }
        return null;
    }

    /// <summary>
    /// Searches by the destination's own Idx, not its position; with duplicate Idx values the first
    /// added wins, and no match gives null.
    /// </summary>
    public JobDestination GetDestinationID(int idx)
    {
        for (int i = 0; i < _destinations.size; ++i)
        {
            if (_destinations[i].Idx == idx)
            {
                return _destinations[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Returns the job's live list, so changes made through it change the job's destinations.
    /// </summary>
    public BetterList<JobDestination> GetDestination()
    {
        return _destinations;
    }

    public int CargoID { get { return _cargoid; } }
    public int CargoType { get { return _cargotype; } }
    public string Destination { get { return _destination; } set { _destination = value; } }
    public string DestinationCompany { get; set; }
    public string DestinationCompanyIcon { get; set; }
    public BetterList<JobDestination> Destinations { get { return _destinations; } }
    public int ID { get { return _id; } }
    public bool LightTruck { get { return _lightTruck; } }
    public string Name { get { return _name; } set { _name = value; } }
    public string Pickup { get { return _pickup; } set { _pickup = value; } }
    public int TrailerType { get { return _trailer; } }
    public int Weight { get { return _weight; } }
    /// <summary>
    /// Not set by either constructor; they stay 0 until assigned.
    /// </summary>
    public int CoordinateX, CoordinateY;

    private int _id;
    private BetterList<JobDestination> _destinations = new BetterList<JobDestination>();
    private string _name;
    private bool _lightTruck;
    private int _trailer;
    private int _cargotype;
    private int _cargoid;
    private int _weight;
    private string _destination;
    private string _pickup;

}
