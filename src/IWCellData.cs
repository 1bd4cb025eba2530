/*
 * Holds one cell's layout record and converts it to and from a dictionary of plain values. The
 * Data getter writes only the keys whose values are set, and the setter reads those keys back.
 * Nested assets and NPC targets are handed to their own Data properties, so each level converts
 * itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class IWCellData
{
	public int prefabid;
	public IWCell cell;

	// Random seed used in the cell, if any
	public uint randomseed;

	public string assetlink;

	public bool destinations;
	public int altitude;

	public List<IWAssetData> assets = new List<IWAssetData>();
	
	public List<int> destassets;
	
	public List<IWNPCData> npctargets;

	public int maxnpcs;
	public int minnpcs;

	public IWSubLevel sublevel;

	public IWCellData(int prefid, IWCell c)
	{
		prefabid = prefid;
		cell = c;
	}

	public override string ToString()
	{
		return prefabid.ToString();
	}

	public IDictionary Data
	{
		get 
		{
			Dictionary<string, object> dict = new Dictionary<string, object>();
			
			// "id" is always written. "link" and "alt" are left out when they are empty or zero,
			// so a cell at altitude 0 has no "alt" key and the setter then leaves altitude
			// unchanged.
			dict.Add("id", prefabid);
			
			if (!string.IsNullOrEmpty(assetlink))
			{
				dict.Add("link", assetlink);
			}
			
			if (destinations)
			{
				dict.Add("dst", destassets);
			}
			
			if (altitude != 0)
			{
				dict.Add("alt", altitude);
			}
			
			if (assets.Count > 0)
			{
				List<object> assetslist = new List<object>();
				foreach (IWAssetData assetdata in assets)
				{
					assetslist.Add(assetdata.Data);
				}
				dict.Add("assets", assetslist);
			}
			
			// The min and max counts travel inside the NPC block, so they are written only when at
			// least one target exists.
			if (npctargets != null && npctargets.Count > 0)
			{
				Dictionary<string, object> npcs = new Dictionary<string, object>();
				npcs.Add("min", minnpcs);
				npcs.Add("max", maxnpcs);
				List<IList> npctargetlist = new List<IList>();
				foreach(IWNPCData npctarget in npctargets)
				{
					npctargetlist.Add(npctarget.Data);
				}
				npcs.Add("targets", npctargetlist);
				dict.Add("npcs", npcs);
			}

			return dict;
		}

		set
		{
			IDictionary dict = value;

			prefabid = SSTools.GetDictInt("id", dict);

			assetlink = SSTools.GetDictString("link", dict);
			// The "dst" key alone sets destinations to true, even when its value is not a list.
			if (dict.Contains("dst"))
			{
				destinations = true;
				IList destlist = dict["dst"] as IList;
				if (destlist != null)
				{
					destassets = new List<int>();
					foreach (object obj in destlist)
					{
						// Each entry is unboxed as long before narrowing to int, so the parsed
						// values must be boxed 64-bit integers; a boxed int here raises
						// InvalidCastException.
						destassets.Add((int)((long)obj));
					}
				}
			}

			if (dict.Contains("alt"))
			{
				altitude = SSTools.GetDictInt("alt", dict);
			}
            
			if (dict.Contains("assets"))
			{
                // Entries are appended to the existing list without clearing it, so assigning Data
                // twice duplicates the assets.
                foreach (IList assetlist in (dict["assets"] as IList))
                {
                      IWAssetData assetdata = new IWAssetData();
                      assetdata.Data = assetlist;
                      assets.Add(assetdata);
                }
			}

			if (dict.Contains("npcs"))
			{
				IDictionary npcs = dict["npcs"] as IDictionary;
				minnpcs = SSTools.GetDictInt("min", npcs);
				maxnpcs = SSTools.GetDictInt("max", npcs);
				IList npctargetlist = npcs["targets"] as IList;
				// Targets are appended the same way, keeping any already in the list.
				if (npctargets == null)
				{
					npctargets = new List<IWNPCData>();
				}
				foreach(IList npctarget in npctargetlist)
				{
					IWNPCData npcdata = new IWNPCData();
					npcdata.Data = npctarget;
					npctargets.Add(npcdata);
				}
			}
		}
	}
}
