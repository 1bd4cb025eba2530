/*
 * Plain record of one placed asset: index, prefab id, integer position, three rotation values and
 * an optional custom payload. It can be copied, compared, and packed to or read from a flat list
 * through Data.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public class IWAssetData {
    public int idx;
    public int prefabid;
    public int PositionX;
    public int PositionY;
    public int PositionZ;
    public int rot;
    public int RotationY;
    public int RotationZ;
    public object custom;

    public IWAssetData() {
        
    }

    /// <summary>
    /// Copies every field; custom is assigned as it is, so a reference payload ends up shared by
    /// both records.
    /// </summary>
    public IWAssetData(IWAssetData a) {
        idx = a.idx;
        prefabid = a.prefabid;
        PositionX = a.PositionX;
        PositionY = a.PositionY;
        PositionZ = a.PositionZ;
        rot = a.rot;
        RotationY = a.RotationY;
        RotationZ = a.RotationZ;
        custom = a.custom;
    }

    /// <summary>
    /// Compares the eight integer fields only; custom is not part of the comparison.
    /// </summary>
    public override bool Equals(object obj)
    {
        if (obj == null)
        {
            return false;
        }

        IWAssetData a = obj as IWAssetData;
        if (a == null)
        {
            return false;
        }

        return (idx == a.idx) && (prefabid == a.prefabid) && (PositionX == a.PositionX) && (PositionY == a.PositionY) && (rot == a.rot) && (PositionZ == a.PositionZ) && (RotationY == a.RotationY) && (RotationZ == a.RotationZ);

    }

    public IList Data {
        // The layout is idx, prefabid, PositionX, PositionY, rot. PositionZ, RotationY and
        // RotationZ follow only if any of them is nonzero, then custom if set. E.g. Z=0 with
        // RotationY=90 gives eight items, or nine with custom.
        get {
            List<object> data = new List<object>();
            data.Add(idx);
            data.Add(prefabid);
            data.Add(PositionX);
            data.Add(PositionY);
            data.Add(rot);
            if(PositionZ!=0 || RotationY!=0 || RotationZ!=0) {
                data.Add(PositionZ);
                data.Add(RotationY);
                data.Add(RotationZ);
            }

            if(custom!=null) data.Add(custom);
            
            return data;
        }
        set {
            // Needs at least five items; Convert.ToInt32 accepts any convertible numeric type the
            // list holds.
            idx = Convert.ToInt32(value[0]);
            prefabid = Convert.ToInt32(value[1]);
            PositionX = Convert.ToInt32(value[2]);
            PositionY = Convert.ToInt32(value[3]);
            rot = Convert.ToInt32(value[4]);
            // Fields absent from a shorter list keep their previous values.
            if(value.Count >= 8) {
                PositionZ = Convert.ToInt32(value[5]);
                RotationY = Convert.ToInt32(value[6]);
                RotationZ = Convert.ToInt32(value[7]);
            }
            // The count decides where custom sits. Nine or more items put it at index 8, six or
            // seven at index 5 (five ints plus custom), and five or exactly eight mean no custom
            // is read.
            if(value.Count>8)
                custom = value[8];
            else if(value.Count>5 && value.Count < 8)
                custom = value[5];
        }
    }
}
