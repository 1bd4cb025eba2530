/*
 * Builds a tiled minimap in which an overhead camera captures each IWManager cell into a slot of a
 * larger texture. Each texture is saved as a PNG named by land, tile and level version, so later
 * runs can reuse it. Start computes cells per texture and lists the cached files. The first Update
 * finds the cell bounds and starts _CreateMinimap, which renders, saves and creates one UI tile
 * per texture, then sets _done. After that, Update shifts and rotates the tiles with the player
 * and keeps textures loaded only for tiles visible in the panel.
 */
using UnityEngine;
using System;
using System.Collections;
using System.IO;
using System.Collections.Generic;

public class IWMinimap : MonoBehaviour
{
    # region Public_Members

        public int Size = 64;
        public int MapTexSize = 512;
        public Camera _cam;
        public GameObject MinimapCellPrefab;
        public Light SunLight;
        public UIPanel MinimapPanel;
        public Transform MinimapParent;
        public GameObject MinimapArrow;

        public static IWMinimap Instance
        {
            get {
                return _instance;
            }
        }
    # endregion Public_Members

   
   # region Protected_Members

        
        /// <summary>
        /// Set at the end of _CreateMinimap; tile movement in Update and IsReady both depend on it.
        /// </summary>
        protected bool _done;
        protected bool _start = true;
        protected IWManager _iw;
        protected List<string> _keys;
        /// <summary>
        /// Cells per texture side: 512 / 64 gives 8.
        /// </summary>
        protected int _cntpertex;
        protected Dictionary<string, IWMinimapTextureData> _txs = new Dictionary<string, IWMinimapTextureData>();
        /// <summary>
        /// Listed once in Start; files written afterwards are not in this snapshot.
        /// </summary>
        protected string[] _cacheFiles;
        protected bool _fog;
        protected Color _sunColor;
        protected Color _ambientColor;
        /// <summary>
        /// These start at opposite extremes, so the first parsed key sets both bounds.
        /// </summary>
        protected int _minx = Int32.MaxValue;
        protected int _maxx = Int32.MinValue;
        protected int _miny = Int32.MaxValue;
        protected int _maxy = Int32.MinValue;
        private Color32[] _backColor;
        protected BetterList<IWMinimapCellData> _minimapCells = new BetterList<IWMinimapCellData>();

        private static IWMinimap _instance;
    # endregion Protected_Members


    # region Unity_Methods
        void Awake()
        {
            _instance = this;
        }
        
        // Use this for initialization
        void Start()
        {
            // Start runs before the first Update, so this is set before the coroutine divides by
            // it.
            _cntpertex = MapTexSize / Size;
            _cacheFiles = UnifiedIO.Directory.EnumerateFiles(Application.persistentDataPath);
        }

        void OnDestroy()
        {
            _instance = null;
        }
        
        // Update is called once per frame
        void Update()
        {
            // get min and max
            if (_start) {
                _start = false;
                _iw = IWManager.Instance;
                // gat map bounds
                foreach (string key in _iw.Cells.Keys) {
                    int indx1 = key.IndexOf("_");
                    int x = Int32.Parse(key.Substring(0, indx1));
                    int y = Int32.Parse(key.Substring(indx1 + 1));

                    if (x < _minx) {
                        _minx = x;
                    }
                    if (x > _maxx) {
                        _maxx = x;
                    }

                    if (y < _miny) {
                        _miny = y;
                    }
                    if (y > _maxy) {
                        _maxy = y;
                    }
                }
                _keys = new List<string>(_iw.Cells.Keys);
                Debug.Log("Map size: " + (_maxx - _minx) + " x " + (_maxy - _miny) + ", min=(" + _minx + ", " + _miny + "), max=(" + _maxx + ", " + _maxy + ")");
                StartCoroutine(_CreateMinimap());
            }
            
            if (_done) {
                IWPlayer player = IWPlayer.Instance;
                if (player != null) {
                    // World position is scaled to map units: with Size 64, a player at z = 216
                    // shifts every tile by 216 * 64 / 108 = 128 on local x, and world x moves
                    // tiles along negative local y.
                    Vector3 postex = new Vector3(player.Transf.position.z * Size / 108f, -player.Transf.position.x * Size / 108f, 0);
                    foreach (IWMinimapCellData mcd in _minimapCells) {
                        mcd.MinimapCell.localPosition = mcd.BasePos + postex;
                    }
                    MinimapParent.localEulerAngles = new Vector3(0, 0, player.Transf.localEulerAngles.y - 90.0f);
                
                    // A null tex marks an unloaded tile. A tile entering the panel's view reads
                    // its PNG from path and enables the UITexture; a tile leaving it has its
                    // texture detached, destroyed and nulled, and its UITexture disabled.
                    foreach (IWMinimapCellData mcd in _minimapCells) {
                        if (MinimapPanel.IsVisible(mcd.UITex)) {
                            if (mcd.TextureData.tex == null) {
                                Debug.Log("IWMinimap: loading " + mcd.TextureData.path);
                                byte[] picdata = UnifiedIO.File.ReadBytes(mcd.TextureData.path);
                                // LoadImage replaces the texture's size with that of the PNG.
                                mcd.TextureData.tex = new Texture2D(MapTexSize, MapTexSize, TextureFormat.RGB24, false);
                                mcd.TextureData.tex.LoadImage(picdata);
                                mcd.TextureData.tex.Apply();
                                mcd.UITex.mainTexture = mcd.TextureData.tex;
                                mcd.UITex.enabled = true;
                            }
                        }
                        else {
                            if (mcd.TextureData.tex != null) {
                                mcd.UITex.mainTexture = null;
                                DestroyImmediate(mcd.TextureData.tex);
                                mcd.TextureData.tex = null;
                                mcd.UITex.enabled = false;
                            }
                        }
                    }
                }
            }
        }
    # endregion Unity_Methods


    # region IntoCircleMap_Methods


        /// <summary>
        /// Renders each cell whose texture is not cached, yielding once per rendered cell, then
        /// saves new textures and builds the UI tiles. Fog, sun colour and ambient light are
        /// overridden meanwhile and restored at the end.
        /// </summary>
        IEnumerator _CreateMinimap()
        {
            _fog = RenderSettings.fog;
            RenderSettings.fog = false;
            _sunColor = SunLight.color;
            SunLight.color = Color.white;
            _ambientColor = RenderSettings.ambientLight;
            RenderSettings.ambientLight = new Color(0.5f, 0.5f, 0.5f);

            char[] separator = { '/', '\\' };
            // File name without folder or extension, lower-cased: "levels/Town.map" gives "town".
            string landname = _iw.SavePath.Substring(_iw.SavePath.LastIndexOfAny(separator)+1);
            landname = landname.Substring(0, landname.LastIndexOf(".")).ToLower();
                                       
            while (_keys.Count > 0) {
                string key = _keys[_keys.Count - 1];
                _keys.RemoveAt(_keys.Count - 1);
                
                int indx1 = key.IndexOf("_");
                int x = Int32.Parse(key.Substring(0, indx1));
                int y = Int32.Parse(key.Substring(indx1 + 1));

                // Tile column counts down from the largest x, and tile row counts up from the
                // smallest y. With _maxx 12, _miny 0 and 8 cells per tile, cell 10_3 lands in tile
                // 0_0 at slot ax 2, ay 3.
                int tx = (_maxx - x) / _cntpertex;
                int ty = (y - _miny) / _cntpertex;

                int ax = (_maxx - x)%_cntpertex;
                int ay = (y - _miny)%_cntpertex;
                
                string texkey = tx + "_" + ty;

                if (!_txs.ContainsKey(texkey)) {
                    IWMinimapTextureData txdata = new IWMinimapTextureData(null, false, (Application.persistentDataPath + "/" + landname + texkey + "-" + _iw.LevelVersion + ".png"));
                    string filename = landname + texkey;
                    foreach (string filepath in _cacheFiles) {
                        // Cached file names start with land name, tile key and a dash, and the
                        // text between the last dash and the last dot is the version. Only the
                        // first such file is checked: if its version equals LevelVersion it is
                        // reused, otherwise it is deleted.
                        if (Path.GetFileName(filepath).ToLower().StartsWith(filename + "-")) {
                            int lastIndex = filepath.LastIndexOf("-");
                            string version = filepath.Substring(lastIndex + 1, filepath.LastIndexOf(".") - lastIndex - 1);
                            if (IWManager.Instance.LevelVersion == int.Parse(version)) {
                                txdata.cache = true;
                            }
                            else {
                                UnifiedIO.File.Delete(filepath);
                            }
                            break;
                        }
                    }
                    if (!txdata.cache) {
                        txdata.tex = new Texture2D(MapTexSize, MapTexSize, TextureFormat.RGB24, false);
                        // Fresh textures are filled with one fixed colour, so slots without a cell
                        // keep it.
                        if (_backColor == null) {
                            _backColor = new Color32[MapTexSize*MapTexSize];
                            for (int i = 0; i < _backColor.Length; ++i) {
                                Color32 c = _backColor[i];
                                c.a = 255;
                                c.r = 114;
                                c.g = 145;
                                c.b = 105;
                                _backColor[i] = c;
                            }
                        }
                        txdata.tex.SetPixels32(_backColor);
                    }
                    _txs.Add(texkey, txdata);
                }
                if (_txs[texkey].cache == false) {
                    IWCellData cellData = _iw.Cells[key];
                    IWCell cell = _iw.GetCell(x, y, cellData.altitude, -1, IWDirection.IWEast, null);
                    _cam.transform.parent = cell.Transf;
                    _cam.transform.localPosition = new Vector3(0, 100, 0);
                    // Waits until the frame is rendered, so the camera's target texture holds this
                    // cell when RenderMapCell reads it.
                    yield return new WaitForEndOfFrame();
                    RenderMapCell(_txs[texkey].tex, ax, ay);
                    _cam.transform.parent = null;
                    _iw.ReleaseCell(cell);
                }
            }

            // encode and release textures

            foreach (string key in _txs.Keys) {
                IWMinimapTextureData txdata = _txs[key];
                // New textures are written, then destroyed and nulled, so Update later reloads
                // them from the file.
                if (!txdata.cache) {
                    UnifiedIO.File.WriteBytes(txdata.path, txdata.tex.EncodeToPNG());
                    DestroyImmediate(txdata.tex);
                    txdata.tex = null;
                }

                int indx1 = key.IndexOf("_");
                int tx = Int32.Parse(key.Substring(0, indx1));
                int ty = Int32.Parse(key.Substring(indx1 + 1));

                // With Size 64, _maxx 12 and _miny 0: ox = 800 and oy = -32, so tile 0_0 sits at
                // (-800, -32) and tile 1_0 at (-288, -32).
                int ox = _maxx * Size + Size / 2;
                int oy = _miny * Size - Size / 2;

                GameObject go = (GameObject)Instantiate(MinimapCellPrefab);
                UITexture uitex = go.GetComponent<UITexture>();
                go.transform.parent = MinimapParent;
                go.transform.localPosition = new Vector3(tx * MapTexSize - ox, ty * MapTexSize + oy, 0);
                go.transform.localScale = Vector3.one;
                IWMinimapCellData mcd = new IWMinimapCellData();
                mcd.MinimapCell = go.transform;
                mcd.BasePos = go.transform.localPosition;
                mcd.TextureData = txdata;
                mcd.UITex = uitex;
                mcd.TexX = tx;
                mcd.TexY = ty;
                uitex.enabled = false;

                _minimapCells.Add(mcd);
            }

            _backColor = null;

            _txs.Clear();

            RenderSettings.fog = _fog;
            SunLight.color = _sunColor;
            RenderSettings.ambientLight = _ambientColor;
            _cam.enabled = false;
            // The key list is always empty here, so _done becomes true.
            _done = _keys.Count == 0;
            // Hides the panel and disables this component, so Update stops until Show(true) is
            // called.
            Show(false);
        }

        /// <summary>
        /// Copies a Size x Size block from the lower-left of the camera's target texture into slot
        /// (x, y); for slot 2, 3 with Size 64 it writes at pixel (128, 192).
        /// </summary>
        void RenderMapCell(Texture2D tx, int x, int y)
        {
            Debug.Log("RenderMapCell: " + x + ", " + y);
            // ReadPixels reads from the active render texture, so it is set only for the copy.
            RenderTexture.active = _cam.targetTexture;
            tx.ReadPixels(new Rect(0, 0, Size, Size), x*Size, y*Size);
            RenderTexture.active = null;
        }

        /// <summary>
        /// Parents an element to the tile holding cell (cellx, celly), using the same tile and slot
        /// maths as _CreateMinimap. Nothing happens if no tile matches, for example before
        /// generation finishes.
        /// </summary>
        public void AddMinimapElement(int cellx, int celly, int offsetx, int offsety, GameObject elem)
        {
            int tx = (_maxx - cellx) / _cntpertex;
            int ty = (celly - _miny) / _cntpertex;
                
            int ax = (_maxx - cellx)%_cntpertex;
            int ay = (celly - _miny)%_cntpertex;

            // Integer maths: Size 64, ax 2 and offsetx 0 give 128 + 54 * 64 / 108 = 160. The x
            // offset is subtracted from 54, while the y offset is added.
            int elemx = Size * ax + (54-offsetx)*Size / 108;
            int elemy = Size * ay + (54+offsety)*Size / 108;   
            foreach (IWMinimapCellData mcd in _minimapCells) {
                if (mcd.TexX == tx && mcd.TexY == ty) {
                    elem.transform.parent = mcd.MinimapCell;
                    elem.transform.localScale = Vector3.one;
                    elem.transform.localPosition = new Vector3(elemx, elemy, 0);
                    return;
                }
            }
        }

        public void ChangeParents(UIPanel panel, Transform parent)
        {
            // The old parent is reset because Update rotated it; from now on Update rotates the
            // new parent.
            MinimapParent.transform.rotation = Quaternion.identity;

            MinimapParent = parent;
            MinimapPanel = panel;

            foreach (IWMinimapCellData mcd in _minimapCells) {
                mcd.MinimapCell.parent = MinimapParent;
            }
        }

        public bool IsReady()
        {
            return _done;
        }

        public bool IsVisible()
        {
            return MinimapPanel.cachedGameObject.activeSelf;
        }

        public void Show(bool show)
        {
            enabled = show;
            MinimapPanel.cachedGameObject.SetActive(show);
            MinimapArrow.SetActive(show);
        }

        public void ShowArrow(bool show)
        {
            MinimapArrow.SetActive(show);
        }
    
    
    # endregion IntoCircleMap_Methods
}

public class IWMinimapCellData
{
    public Transform MinimapCell;
    public Vector3 BasePos;
    public UITexture UITex;
    public IWMinimapTextureData TextureData;
    public int TexX;
    public int TexY;
}

/// <summary>
/// tex is null whenever the image exists only as the file at path; cache is true when an up-to-date
/// file was found during generation.
/// </summary>
public class IWMinimapTextureData
{
    public Texture2D tex;
    public bool cache;
    public string path;
    
    public IWMinimapTextureData(Texture2D t, bool c, string p)
    {
        tex = t;
        cache = c;
        path = p;
    }
}

public class IWNPCData
{
    public int id;
    public int posx;
    public int posz;
    public int posy;
    
    public List<int> targets = new List<int>();

    public IWNPCData()
    {
        targets = new List<int>();
    }

    public IWNPCData(int id)
    {
        targets = new List<int>();
        this.id = id;
    }

    /// <summary>
    /// Flat list form: [id, posx, posz, target ids...], without posy. The setter reads the same
    /// layout and adds the ids from index 3 on to targets.
    /// </summary>
    public IList Data
    {
        get {
            List<int> d = new List<int>();
            d.Add(id);
            d.Add(posx);
            d.Add(posz);
            d.AddRange(targets);
            return d;
        }
        set {
            id = Convert.ToInt32(value[0]);
            posx = Convert.ToInt32(value[1]);
            posz = Convert.ToInt32(value[2]);
            
            for(int i=3; i<value.Count; ++i) {
                targets.Add(Convert.ToInt32(value[i]));
            }
        }
    }
}
