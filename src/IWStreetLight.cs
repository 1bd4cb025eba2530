using UnityEngine;

/// <summary>
/// 
/// The street light is just a ext command to control lights turning on/off for night time
/// 
/// </summary>
public class IWStreetLight : IWAsset
{
    /// <summary>
    /// Night is read only once, at start, so a later change to gm.Night does not reach these
    /// lights. If the manager is not a CTSGameManager, the lights keep their authored state.
    /// </summary>
    void Start()
    {
        CTSGameManager gm = GameManager.Instance() as CTSGameManager;
        if ( gm != null)
        {
            Light[] ls = GetComponentsInChildren<Light>();
            foreach( Light l in ls)
            {
                l.enabled = gm.Night;
            }
        }
    }
}
