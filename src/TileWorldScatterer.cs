using UnityEngine;
using System.Collections;
namespace TileWorld {

    /// <summary>
    /// RequireComponent makes Unity add a TileWorldCreator to this GameObject. GetSpawnPosition and
    /// mapExist fetch it with GetComponent, so they rely on it being there.
    /// </summary>
    [RequireComponent(typeof(TileWorldCreator))]
    public class TileWorldObjectScatterer : MonoBehaviour {

        /// <summary>
        /// Values run row by row from the top-left, so each value's position in the list equals the
        /// 0–8 index used by SelectedPositionToInt, SelectedPositionToEnum and the switch in
        /// GetSpawnPosition.
        /// </summary>
        public enum spawnPosition 
        {
            topLeft,
            topCenter,
            topRight,
            middleLeft,
            middleCenter,
            middleRight,
            bottomLeft,
            bottomCenter,
            bottomRight
        }

        // definitions
        public TileWorldCreator creator;
        /// <summary>
        /// Index 0–8 into the 3×3 grid of map sectors: 0 is top-left, 8 is bottom-right.
        /// PlaceStartEndObjects writes it back from its enum argument.
        /// </summary>
        public int startPositionSelected;
        /// <summary>
        /// The default of 8 puts the end marker in the bottom-right sector, while the start
        /// defaults to 0, the top-left.
        /// </summary>
        public int endPositionSelected = 8;
        /// <summary>
        /// Added to the chosen cell's tile coordinate. The 0.5 x and z defaults put the object in
        /// the middle of the tile, and y is used as the height directly.
        /// </summary>
        public Vector3 startPositionOffset = new Vector3(0.5F, 0.5F, 0.5F);
        public Vector3 endPositionOffset = new Vector3(0.5F, 0.5F, 0.5F);
        /// <summary>
        /// Prefab for the start marker. When null, no start marker is created.
        /// </summary>
        public GameObject startPositionGo;
        public GameObject endPositionGo;
        /// <summary>
        /// A value of 0 makes GetSpawnPosition keep creator.invert as it is; any other value flips
        /// it.
        /// </summary>
        public int placeTileTypeSelect;
        /// <summary>
        /// Size of one sector in tiles, recomputed on every GetSpawnPosition call.
        /// </summary>
        private float _widthT;
        private float _heightT;
        /// <summary>
        /// Sector column 0–2 chosen by GetSpawnPosition.
        /// </summary>
        private int _xOffset;

        /// <summary>
        /// Prefabs to scatter. Every list from weights down to rndScalingChildsMax is read with the
        /// same index as objects, so each must hold at least objects.Count entries.
        /// </summary>
        public System.Collections.Generic.List<GameObject> objects = new System.Collections.Generic.List<GameObject>();
        /// <summary>
        /// Per-cell placement chance. An object is placed only when its weight exceeds a fresh
        /// random value in [0,1], so 0 never places and 0.3 places on roughly 30% of qualifying
        /// cells.
        /// </summary>
        public System.Collections.Generic.List<float> weights = new System.Collections.Generic.List<float>();
        public System.Collections.Generic.List<bool> showObjects = new System.Collections.Generic.List<bool>();
        /// <summary>
        /// Parent of all clusters. It is destroyed and rebuilt on every placement run.
        /// </summary>
        public GameObject worlContainerObjects;
        /// <summary>
        /// Parent of the start and end markers, replaced on each PlaceStartEndObjects call.
        /// </summary>
        public GameObject containerStartEnd;
        public System.Collections.Generic.List<Vector3> offsets = new System.Collections.Generic.List<Vector3>();
        /// <summary>
        /// A value of 0 selects the rule needing a diagonal neighbour count of 0. Any other value
        /// selects the rule needing at least 4.
        /// </summary>
        public System.Collections.Generic.List<int> placeTileSelect = new System.Collections.Generic.List<int>();
        /// <summary>
        /// Maximum random rotation per axis in degrees. Each axis draws a value from 0 up to this
        /// number.
        /// </summary>
        public System.Collections.Generic.List<Vector3> rndRotation = new System.Collections.Generic.List<Vector3>();
        public System.Collections.Generic.List<Vector3> rndScalingMin = new System.Collections.Generic.List<Vector3>();
        public System.Collections.Generic.List<Vector3> rndScalingMax = new System.Collections.Generic.List<Vector3>();
        /// <summary>
        /// When true, the X scale draw is used on all three axes and the Y and Z ranges are
        /// ignored.
        /// </summary>
        public System.Collections.Generic.List<bool> uniformScaling = new System.Collections.Generic.List<bool>();
        // childs
        public System.Collections.Generic.List<bool> spawnChilds = new System.Collections.Generic.List<bool>();
        /// <summary>
        /// Radius of the sphere around the parent position in which children are dropped before
        /// their tile test.
        /// </summary>
        public System.Collections.Generic.List<float> spawnRadius = new System.Collections.Generic.List<float>();
        /// <summary>
        /// Number of child copies tried per placed object. A value of 0 or less spawns none.
        /// </summary>
        public System.Collections.Generic.List<int> childCount = new System.Collections.Generic.List<int>();
        public System.Collections.Generic.List<Vector3> rndRotationChilds = new System.Collections.Generic.List<Vector3>();
        public System.Collections.Generic.List<bool> uniformScalingChilds = new System.Collections.Generic.List<bool>();
        public System.Collections.Generic.List<Vector3> rndScalingChildsMin = new System.Collections.Generic.List<Vector3>();
        public System.Collections.Generic.List<Vector3> rndScalingChildsMax = new System.Collections.Generic.List<Vector3>();
        /// <summary>
        /// Percentage from 0 to 100, advanced per cluster by PlaceRandomObjectsIE so callers can
        /// poll it while the coroutine runs.
        /// </summary>
        public float progress;
        /// <summary>
        /// One GameObject per map cluster. All object types in a run share these clusters, and each
        /// one ends up under worlContainerObjects.
        /// </summary>
        public System.Collections.Generic.List<GameObject> clusters = new System.Collections.Generic.List<GameObject>();
        public void Awake() {
            // set progress to zero
            progress = 0;
        }

        /// <summary>
        /// Converts the stored indices to enum values, so editor code can place markers from the
        /// serialized ints.
        /// </summary>
        public void PlaceStartEndObjectsEditor() {
            PlaceStartEndObjects(SelectedPositionToEnum(startPositionSelected), SelectedPositionToEnum(endPositionSelected));
        }
        

        /// <summary>
        /// Rebuilds the marker container and instantiates each assigned prefab at a random
        /// qualifying cell of its chosen sector. If that sector has none, it falls back to other
        /// sectors.
        /// </summary>
        public void PlaceStartEndObjects(spawnPosition _selectedStartPosition, spawnPosition _selectedEndPosition) {
            // The indices are stored first because the fallback search below reads the fields, not
            // the arguments.
            startPositionSelected = SelectedPositionToInt(_selectedStartPosition);
            endPositionSelected = SelectedPositionToInt(_selectedEndPosition);
            // destroy container and start/end positions
            if (containerStartEnd != null) {
                // DestroyImmediate removes the old markers at once, which also works in edit mode.
                DestroyImmediate(containerStartEnd);
            }
            // crete objects container
            containerStartEnd = new GameObject();
            containerStartEnd.name = "TWC_StartEnd";
            // place start and end position
            if (startPositionGo != null) {
                // GetSpawnPosition returns (-1,-1,-1) when the sector has no valid cell. That
                // value is how failure is detected here and below.
                GameObject _goStart = Instantiate(startPositionGo, GetSpawnPosition(startPositionSelected, startPositionOffset), Quaternion.identity);
                if (_goStart.transform.position == new Vector3(-1, -1, -1)) {
                    int _yOffsetTmp = 0;
                    Vector3 _secPosition = new Vector3(-1, -1, -1);
                    // Find the row base of the chosen index: 0–2 gives 0, 3–5 gives 3, and 6–8
                    // gives 6. Any other value keeps 0.
                    if (startPositionSelected < 3) 
                    {
                        _yOffsetTmp = 0;
                    } 
                    else if (startPositionSelected > 2 && startPositionSelected < 6) 
                    {
                        _yOffsetTmp = 3;
                    } 
                    else if (startPositionSelected > 5 && startPositionSelected < 9) 
                    {
                        _yOffsetTmp = 6;
                    }
                    // test in line
                    for (int i = 0; i < 3; i++) {
                        if (i - _yOffsetTmp < 3) {
                            _secPosition = GetSpawnPosition(i + _yOffsetTmp, startPositionOffset);
                            if (_secPosition != new Vector3(-1, -1, -1)) {
                                _goStart.transform.position = _secPosition;
                                break;
                            }
                        }
                    }
                    // Still nothing, so visit other rows in turn. For the start marker, base 0
                    // tries 3, then 6, then 0 again; base 3 tries 6, 0, 3; base 6 tries 0, 3, 6.
                    // Once a spot is found no branch matches, so the remaining passes do nothing.
                    if (_secPosition == new Vector3(-1, -1, -1)) {
                        // test whole map
                        for (int j = 0; j < 3; j++) {
                            if (_yOffsetTmp == 0 && _secPosition == new Vector3(-1, -1, -1)) {
                                _yOffsetTmp = 3;
                                for (int i = 0; i < 3; i++) {
                                    if (i - _yOffsetTmp < 3) {
                                        _secPosition = GetSpawnPosition(i + _yOffsetTmp, startPositionOffset);
                                        if (_secPosition != new Vector3(-1, -1, -1)) {
                                            _goStart.transform.position = _secPosition;
                                            break;
                                        }
                                    }
                                } 
                            } else if (_yOffsetTmp == 3 && _secPosition == new Vector3(-1, -1, -1)) {
                                _yOffsetTmp = 6;
                                for (int i = 0; i < 3; i++) {
                                    if (i - _yOffsetTmp < 3) {
                                        _secPosition = GetSpawnPosition(i + _yOffsetTmp, startPositionOffset);
                                        if (_secPosition != new Vector3(-1, -1, -1)) {
                                            _goStart.transform.position = _secPosition;
                                            break;
                                        }
                                    }
                                } 
                            } else if (_yOffsetTmp == 6 && _secPosition == new Vector3(-1, -1, -1)) {
                                _yOffsetTmp = 0;
                                for (int i = 0; i < 3; i++) {
                                    if (i - _yOffsetTmp < 3) {
                                        _secPosition = GetSpawnPosition(i + _yOffsetTmp, startPositionOffset);
                                        if (_secPosition != new Vector3(-1, -1, -1)) {
                                            _goStart.transform.position = _secPosition;
                                            break;
                                        }
                                    }
                                } 
                            }
                        }
                    }
                }
                // The marker is parented even when every search failed, in which case it stays at
                // (-1,-1,-1).
                _goStart.gameObject.transform.parent = containerStartEnd.transform;
            }
            if (endPositionGo != null) {
                GameObject _goEnd = Instantiate(endPositionGo, GetSpawnPosition(endPositionSelected, endPositionOffset), Quaternion.identity);
                if (_goEnd.transform.position == new Vector3(-1, -1, -1)) {
                    int _yOffsetTmp = 0;
                    Vector3 _secPosition = new Vector3(-1, -1, -1);
                    if (endPositionSelected < 3) 
                    {
                        _yOffsetTmp = 0;
                    } 
                    else if (endPositionSelected > 2 && endPositionSelected < 6) 
                    {
                        _yOffsetTmp = 3;
                    } 
                    else if (endPositionSelected > 5 && endPositionSelected < 9) 
                    {
                        _yOffsetTmp = 6;
                    }
                    // test in line
                    for (int i = 0; i < 3; i++) {
                        if (i - _yOffsetTmp < 3) {
                            _secPosition = GetSpawnPosition(i + _yOffsetTmp, endPositionOffset);
                            if (_secPosition != new Vector3(-1, -1, -1)) {
                                _goEnd.transform.position = _secPosition;
                                break;
                            }
                        }
                    }
                    // The end marker cycles the rows in the other direction: base 0 tries 6, 3, 0;
                    // base 3 tries 0, 6, 3; base 6 tries 3, 0, 6.
                    if (_secPosition == new Vector3(-1, -1, -1)) {
                        // test whole map
                        for (int j = 0; j < 3; j++) {
                            if (_yOffsetTmp == 0 && _secPosition == new Vector3(-1, -1, -1)) {
                                _yOffsetTmp = 6;
                                for (int i = 0; i < 3; i++) {
                                    if (i - _yOffsetTmp < 3) {
                                        _secPosition = GetSpawnPosition(i + _yOffsetTmp, endPositionOffset);
                                        if (_secPosition != new Vector3(-1, -1, -1)) {
                                            _goEnd.transform.position = _secPosition;
                                            break;
                                        }
                                    }
                                } 
                            } else if (_yOffsetTmp == 3 && _secPosition == new Vector3(-1, -1, -1)) {
                                _yOffsetTmp = 0;
                                for (int i = 0; i < 3; i++) {
                                    if (i - _yOffsetTmp < 3) {
                                        _secPosition = GetSpawnPosition(i + _yOffsetTmp, endPositionOffset);
                                        if (_secPosition != new Vector3(-1, -1, -1)) {
                                            _goEnd.transform.position = _secPosition;
                                            break;
                                        }
                                    }
                                } 
                            } else if (_yOffsetTmp == 6 && _secPosition == new Vector3(-1, -1, -1)) {
                                _yOffsetTmp = 3;
                                for (int i = 0; i < 3; i++) {
                                    if (i - _yOffsetTmp < 3) {
                                        _secPosition = GetSpawnPosition(i + _yOffsetTmp, endPositionOffset);
                                        if (_secPosition != new Vector3(-1, -1, -1)) {
                                            _goEnd.transform.position = _secPosition;
                                            break;
                                        }
                                    }
                                } 
                            } 
                        }
                    }
                }
                _goEnd.gameObject.transform.parent = containerStartEnd.transform;
            }
        }

        /// <summary>
        /// Splits the map into a 3×3 grid of sectors, each ceil(width/3) by ceil(height/3) tiles.
        /// It returns a random qualifying cell of the chosen sector in world space, or (-1,-1,-1)
        /// if there is none. For example, width 20 gives 7-tile sectors, so column 2 covers x
        /// 14–20.
        /// </summary>
        Vector3 GetSpawnPosition(int _selectedPosition, Vector3 _posOffset) {
            // get invert state
            bool _invert = false;
            // A placeTileTypeSelect of 0 keeps creator.invert and anything else flips it. The
            // result fills off-map cells and is passed to the neighbour counter.
            if (placeTileTypeSelect == 0) {
                _invert = creator.invert;
            } else {
                _invert = !creator.invert;
            }
            // get map and size and height
            creator = GetComponent<TileWorldCreator>();
            _widthT = Mathf.Ceil(creator.width/3F);
            _heightT = Mathf.Ceil(creator.height/3F);
            int _openCells = 0;
            _xOffset = 0;
            int _yOffset = 0;
            // Index to sector: the top row (0–2) maps to y band 2 and the bottom row (6–8) to y
            // band 0. An index outside 0–8 leaves both offsets at 0, which is the bottom-left
            // sector.
            switch (_selectedPosition) {
                // top 
                case 0:
                    _xOffset = 0;
                    _yOffset = 2;
                    break;
                case 1:
                    _xOffset = 1;
                    _yOffset = 2;
                    break;
                case 2:
                    _xOffset = 2;
                    _yOffset = 2;
                    break;
                // middle
                case 3:
                    _xOffset = 0;
                    _yOffset = 1;
                    break;
                case 4:
                    _xOffset = 1;
                    _yOffset = 1;
                    break;
                case 5:
                    _xOffset = 2;
                    _yOffset = 1;
                    break;
                // bottom
                case 6:
                    _xOffset = 0;
                    _yOffset = 0;
                    break;
                case 7:
                    _xOffset = 1;
                    _yOffset = 0;
                    break;
                case 8:
                    _xOffset = 2;
                    _yOffset = 0;
                    break;
            }
            // A copy of just this sector, indexed from 0, so the neighbour counts below run on the
            // sector alone.
            bool[,] _worldMap = new bool[(int)_widthT,(int)_heightT];

            for (int y = 0; y < _heightT; y++) {
                for (int x = 0; x < _widthT; x++) {
                    // Bounds are checked before reading the map. The last sector column or row
                    // runs past the map when width or height is not a multiple of 3; with width
                    // 20, column 2 reaches x 20.
                    if (x + (int)_widthT * _xOffset < creator.width && y + (int)_heightT * _yOffset < creator.height) {
                     _worldMap[x,y] = creator.worldMap[0].map[x + (int)_widthT * _xOffset,y + (int)_heightT * _yOffset];
                        // Counts sector cells equal to creator.invert. If fewer than 4 are found,
                        // the search below is skipped and the sentinel is returned.
                        if ( creator.worldMap[0].map[x + (int)_widthT * _xOffset,y + (int)_heightT * _yOffset] == creator.invert) {
                        _openCells++;
                        }
                    } else {
                        // off the map: never a spot
                        _worldMap[x,y] = !_invert;
                    }
                } 
            }
            Vector3 _trueVector = new Vector3(-1,-1,-1);
            System.Collections.Generic.List<Vector3> _trueSpawnPositions = new System.Collections.Generic.List<Vector3>();
            int _trueCount = 0;
            if (_openCells >= 4) {
                for (int y = 0; y < _heightT; y++) {
                    for (int x = 0; x < _widthT; x++) {
                        // A cell qualifies when CountDiagonalNeighbours on the sector copy, passed
                        // !_invert, returns at least 4.
                        _trueCount = TileWorldNeighbourCounter.CountDiagonalNeighbours(_worldMap, x, y, 1, false, !_invert);
                        if (_trueCount >= 4) {
                            // Converts back to map coordinates by adding the sector origin. For
                            // example, x 3 in column 2 with 7-tile sectors gives 17, plus offset
                            // x. Map y becomes world z, and the height comes from offset y alone.
                            _trueSpawnPositions.Add(new Vector3(x + (int)_widthT * _xOffset + _posOffset.x, _posOffset.y, y + (int)_heightT * _yOffset + _posOffset.z));
                        }
                    }
                }
            }
            if (_trueSpawnPositions.Count > 0) {
                // Random.Range with ints excludes its upper bound, so any index from 0 to Count-1
                // can be picked.
                _trueVector = _trueSpawnPositions[Random.Range(0,_trueSpawnPositions.Count)];
            }
            return _trueVector;
        }

        /// <summary>
        /// Starts the coroutine so placement is spread over frames. Progress is reset first so a
        /// poller does not see the previous run's 100.
        /// </summary>
        public void PlaceRandomObjects(bool _merge, bool _addCollider) {
            // set progress to zero
            progress = 0;
            // start IEnumerator
            StartCoroutine(PlaceRandomObjectsIE(_merge, _addCollider));
        }

        /// <summary>
        /// For each object type in list order, walks the map cluster by cluster, tests every cell
        /// of the cluster and instantiates into it. It yields once per cluster and can merge the
        /// meshes at the end. Later object types add to the clusters that earlier types filled.
        /// </summary>
        public IEnumerator PlaceRandomObjectsIE(bool _merge, bool _addCollider) 
        {
            int _diagonalNeighbours = 0;
            bool _invert = false;
            // destroy container and clusters
            if (worlContainerObjects != null) DestroyImmediate(worlContainerObjects);
            // crete objects container
            worlContainerObjects = new GameObject();
            worlContainerObjects.name = "TWC_Objects";

            // destroy old clusters
            for (int c = 0; c < clusters.Count;c++) {
                // Destroy defers removal to the end of the frame. The editor variant uses
                // DestroyImmediate here instead.
                Destroy(clusters[c]);
            }
            // A fresh list has Count 0, so the first object type recreates every cluster.
            clusters = new System.Collections.Generic.List<GameObject>();
            // placing loop
            for (int i = 0; i < objects.Count; i++) {
                // init _invert
                if (placeTileSelect[i] == 0) {
                    // A placeTileSelect of 0 selects the rule requiring a diagonal count of 0.
                    // Otherwise the rule requiring at least 4 applies.
                    _invert = true;
                } else {
                    _invert = false;
                }
                // calculate cluster size
                float _clusterSize = creator.clusterSize;
                // width / (width / clusterSize) reduces to clusterSize apart from float rounding,
                // then it is floored. For example, width 20 with clusterSize 5 gives 5 tiles per
                // cluster side.
                int _xSize = (int)Mathf.Floor(creator.width / (creator.width / _clusterSize));
                int _ySize = (int)Mathf.Floor(creator.height / (creator.height / _clusterSize));
                int _xStep = 0;
                int _yStep = 0;
                int _c = 0;
                GameObject _container = null;
                // Each cluster of each object type adds an equal share. For example, 16 clusters
                // and 2 object types give 100/16/2 = 3.125 per step.
                float _progressStep = 100F / (Mathf.Ceil(creator.width / _clusterSize)*Mathf.Ceil(creator.height / _clusterSize))/objects.Count;
                // The cluster count is ceil(width/clusterSize) × ceil(height/clusterSize), for
                // example 4 × 4 = 16 on a 20×20 map with size 5.
                for (int _i = 0; _i < Mathf.Ceil(creator.width / _clusterSize) * Mathf.Ceil(creator.height / _clusterSize); _i++) {
                    // create clusters
                    if (clusters.Count != Mathf.Ceil(creator.width / _clusterSize) * Mathf.Ceil(creator.height / _clusterSize)) 
                    {
                        _container = new GameObject();
                        _container.name = "cluster_" + _i;
                        clusters.Add(_container);
                    }
                    // Cell range of this cluster: _xStep and _yStep pick the block. For example,
                    // steps (1,2) with size 5 cover x 5–9 and y 10–14. Cells past the map are
                    // filtered by the bounds tests below.
                    for (int y = 0 + _ySize * _yStep; y < _ySize + _ySize * _yStep; y++) {
                        for (int x = 0 + _xSize * _xStep; x < _xSize + _xSize * _xStep; x++) {
                            // rnd
                            float _rnd = Random.Range(0F, 1F);
                            // get pos count
                            _diagonalNeighbours = TileWorldNeighbourCounter.CountDiagonalNeighbours(creator.worldMap[0].map, x, y, 1, false, creator.invert);
                            // Rule for placeTileSelect 0. Bounds are checked here before any layer
                            // map is indexed.
                            if (_invert && y < creator.height && y >= 0 && x < creator.width && x >= 0) {
                                // test for layer > 1
                                if (creator.layerCount > 1) {
                                    if (creator.mapIndex + 1 < creator.layerCount) {
                                        // When a layer exists above the current one, the cell must
                                        // also differ from creator.invert in worldMap[mapIndex+1].
                                        // The current layer's cell must equal creator.invert, and
                                        // the layer-0 diagonal count must be 0.
                                        if (_diagonalNeighbours == 0 && creator.worldMap[creator.mapIndex].map[x, y] == creator.invert && creator.worldMap[creator.mapIndex + 1].map[x, y] != creator.invert && 
                                        weights[i] > _rnd && objects[i] != null) {
                                                InstantiateObjects(x, y, i, clusters[_i], _invert);
                                        }
                                    } else {
                                        // On the top layer there is no next layer to check, so
                                        // only the current layer's cell is tested.
                                        if (_diagonalNeighbours == 0 && creator.worldMap[creator.mapIndex].map[x, y] == creator.invert && 
                                            weights[i] > _rnd && objects[i] != null) {
                                                InstantiateObjects(x, y, i, clusters[_i], _invert);
                                        }
                                    }
                                } else {
                                    // test when switching between layers
                                    if (_diagonalNeighbours == 0 && creator.worldMap[creator.mapIndex].map[x, y] == creator.invert && 
                                        weights[i] > _rnd && objects[i] != null) {
                                            InstantiateObjects(x, y, i, clusters[_i], _invert);
                                    }
                                }  
                            } else if (y < creator.height && y >= 0 && x < creator.width && x >= 0 && _diagonalNeighbours >= 4 && creator.worldMap[0].map[x, y] == !creator.invert
                             && weights[i] > _rnd && objects[i] != null) {
                                InstantiateObjects(x, y, i, clusters[_i], _invert);
                            }
                        }  
                    }
                    // Moves to the next cluster in row-major order. _c counts columns; after the
                    // last column, ceil(width/clusterSize)-1, the walk goes up one row and back to
                    // column 0.
                    if (_c >= Mathf.Ceil(creator.width / _clusterSize)-1) {
                            _yStep++;
                            _xStep = 0;
                            _c = 0;
                    } else {
                        _xStep++;
                        _c++;
                    }
                    // parent new cluster to container
                    clusters[_i].transform.parent = worlContainerObjects.transform;
                    progress = progress + _progressStep;
                    // Yields one frame per cluster so the frame loop keeps running and progress
                    // can be observed between steps.
                    yield return null;
                }
            }
            // merge on finish
            if (_merge) {
                // Merging happens after all object types, so each cluster is combined once with
                // every type's objects in it.
                for (int i = 0; i < clusters.Count;i++) {
                    TileWorldCombiner.CombineMesh(clusters[i], _addCollider);
                }
            }
            // set progress to 100 at the end
            progress = 100;
        }

        /// <summary>
        /// Does the same placement as PlaceRandomObjectsIE, but in one synchronous call with no
        /// progress, yields or merge. It uses DestroyImmediate, which also works outside play mode,
        /// and returns early when the creator has no layers.
        /// </summary>
        public void PlaceRandomObjectsEditor(bool _merge, bool _addCollider) {
            if (creator.worldMap.Count < 1) {
                return;
            }
            int _diagonalNeighbours = 0;
            bool _invert = false;
            // destroy container and clusters
            if (worlContainerObjects != null) DestroyImmediate(worlContainerObjects);
            // crete objects container
            worlContainerObjects = new GameObject();
            worlContainerObjects.name = "TWC_Objects";
            // destroy old clusters
            for (int c = 0; c < clusters.Count;c++) {
                // Removes old clusters immediately rather than at the end of the frame.
                DestroyImmediate(clusters[c]);
            }
            clusters = new System.Collections.Generic.List<GameObject>();
            // placing loop
            for (int i = 0; i < objects.Count; i++) {
                // init _invert
                if (placeTileSelect[i] == 0) {
                    _invert = true;
                } else {
                    _invert = false;
                }
                // calculate cluster size
                float _clusterSize = creator.clusterSize;
                int _xSize = (int)Mathf.Floor(creator.width / (creator.width / _clusterSize));
                int _ySize = (int)Mathf.Floor(creator.height / (creator.height / _clusterSize));
                int _xStep = 0;
                int _yStep = 0;
                int _c = 0;
                GameObject _container = null;
                // Same cluster walk as the coroutine: clusters are built by the first object type
                // and reused by the rest.
                for (int _i = 0; _i < Mathf.Ceil(creator.width / _clusterSize) * Mathf.Ceil(creator.height / _clusterSize); _i++) {
                    // create clusters
                    if (clusters.Count != Mathf.Ceil(creator.width / _clusterSize) * Mathf.Ceil(creator.height / _clusterSize)) 
                    {
                        _container = new GameObject();
                        _container.name = "cluster_" + _i;
                        clusters.Add(_container);
                    }
                    for (int y = 0 + _ySize * _yStep; y < _ySize + _ySize * _yStep; y++) {
                        for (int x = 0 + _xSize * _xStep; x < _xSize + _xSize * _xStep; x++) {
                            // rnd
                            float _rnd = Random.Range(0F, 1F);
                            // get pos count
                            _diagonalNeighbours = TileWorldNeighbourCounter.CountDiagonalNeighbours(creator.worldMap[0].map, x, y, 1, false, creator.invert);
                            if (_invert && y < creator.height && y >= 0 && x < creator.width && x >= 0) {
                                // test for layer > 1
                                if (creator.layerCount > 1) {
                                    if (creator.mapIndex + 1 < creator.layerCount) {
                                        if (_diagonalNeighbours == 0 && creator.worldMap[creator.mapIndex].map[x, y] == creator.invert && creator.worldMap[creator.mapIndex + 1].map[x, y] != creator.invert && 
                                        weights[i] > _rnd && objects[i] != null) {
                                                InstantiateObjects(x, y, i, clusters[_i], _invert);
                                        }
                                    } else {
                                        if (_diagonalNeighbours == 0 && creator.worldMap[creator.mapIndex].map[x, y] == creator.invert && 
                                            weights[i] > _rnd && objects[i] != null) {
                                                InstantiateObjects(x, y, i, clusters[_i], _invert);
                                        }
                                    }
                                } else {
                                    // test when switching between layers
                                    if (_diagonalNeighbours == 0 && creator.worldMap[0].map[x, y] == creator.invert && 
                                        weights[i] > _rnd && objects[i] != null) {
                                            InstantiateObjects(x, y, i, clusters[_i], _invert);
                                    }
                                }  
                            } else if (y < creator.height && y >= 0 && x < creator.width && x >= 0 && _diagonalNeighbours >= 4 && creator.worldMap[0].map[x, y] == !creator.invert
                             && weights[i] > _rnd && objects[i] != null) {
                                InstantiateObjects(x, y, i, clusters[_i], _invert);
                            }
                        }  
                    }
                    // Row-major advance, identical to the coroutine: after the last column, go to
                    // the next row.
                    if (_c >= Mathf.Ceil(creator.width / _clusterSize)-1) {
                            _yStep++;
                            _xStep = 0;
                            _c = 0;
                    } else {
                        _xStep++;
                        _c++;
                    }
                    // parent new cluster to container
                    clusters[_i].transform.parent = worlContainerObjects.transform;
                }
            }
        }

        /// <summary>
        /// Places one prefab instance at tile (x,y) with random rotation and scale, then tries its
        /// children. Tile x becomes world x plus offset x, tile y becomes world z plus offset z,
        /// and the height is offset y; tile (4,7) with offset (0.5,0,0.5) lands at (4.5,0,7.5).
        /// </summary>
        void InstantiateObjects(int x, int y, int i, GameObject _container, bool _invert) {
            // get rnd parameters
            float _rndScaleX = Random.Range(rndScalingMin[i].x, rndScalingMax[i].x);
            // Each scale axis is drawn independently from [min,max] of that axis.
            float _rndScaleY = Random.Range(rndScalingMin[i].y, rndScalingMax[i].y);
            float _rndScaleZ = Random.Range(rndScalingMin[i].z, rndScalingMax[i].z);
            // Rotation per axis is drawn from 0 to the configured maximum in degrees, the unit
            // Quaternion.Euler expects.
            float _rndRotationX = Random.Range(0, rndRotation[i].x);
            float _rndRotationY = Random.Range(0, rndRotation[i].y);
            float _rndRotationZ = Random.Range(0, rndRotation[i].z);
            Quaternion _rnd = Quaternion.Euler(new Vector3(_rndRotationX, _rndRotationY, _rndRotationZ));
            Vector3 _offset = new Vector3(x + offsets[i].x, offsets[i].y, y + offsets[i].z);
            
            // instantiate object
            GameObject _object = Instantiate(objects[i].gameObject, _offset, _rnd);
            // Assigning the parent keeps the world position given at instantiation.
            _object.transform.parent = _container.transform;
            if (uniformScaling[i]) {
                // The prefab's own scale is replaced outright here, not multiplied as for
                // children.
                _object.transform.localScale = new Vector3(_rndScaleX, _rndScaleX, _rndScaleX);
            } else {
                _object.transform.localScale = new Vector3(_rndScaleX, _rndScaleY, _rndScaleZ);
            }
            // childs spawn
            SpawnChilds(x,y,_offset, i, _invert, _container);
        }

        /// <summary>
        /// Scatters childCount extra copies of the same prefab around the parent position. Only
        /// copies landing on a qualifying tile are kept; the others are destroyed at once.
        /// </summary>
        void SpawnChilds(int _x, int _y, Vector3 _pos, int _index, bool _invert, GameObject _container) {
            if (spawnChilds[_index]) {
                for (int i = 0;i < childCount[_index]; i++) {
                    // get rnd parameters
                    float _rndRotationX = Random.Range(0, rndRotationChilds[_index].x);
                    float _rndRotationY = Random.Range(0, rndRotationChilds[_index].y);
                    float _rndRotationZ = Random.Range(0, rndRotationChilds[_index].z);
                    float _rndScaleX = Random.Range(rndScalingChildsMin[_index].x, rndScalingChildsMax[_index].x);
                    float _rndScaleY = Random.Range(rndScalingChildsMin[_index].y, rndScalingChildsMax[_index].y);
                    float _rndScaleZ = Random.Range(rndScalingChildsMin[_index].z, rndScalingChildsMax[_index].z);
                    Quaternion _rnd = Quaternion.Euler(new Vector3(_rndRotationX, _rndRotationY, _rndRotationZ));
                    
                    // instantiate childs
                    GameObject _object = Instantiate(objects[_index].gameObject, Random.insideUnitSphere * spawnRadius[_index] + _pos, _rnd);
                    // Shifts x and z by this component's transform position and replaces y with
                    // the transform height plus offset y, so the sphere's vertical part is
                    // dropped.
                    _object.transform.position = new Vector3(this.transform.position.x + _object.transform.position.x, this.transform.position.y + offsets[_index].y, this.transform.position.z + _object.transform.position.z);
                    if (uniformScalingChilds[_index]) {
                        // Children multiply the prefab's existing local scale by the draw. In
                        // uniform mode the X draw is applied to all three axes.
                        _object.transform.localScale = new Vector3(_object.transform.localScale.x * _rndScaleX, _object.transform.localScale.y * _rndScaleX, _object.transform.localScale.z * _rndScaleX);
                    } else {
                        _object.transform.localScale = new Vector3(_object.transform.localScale.x * _rndScaleX, _object.transform.localScale.y * _rndScaleY, _object.transform.localScale.z * _rndScaleZ);
                    }

                    // test if position is not in map
                    float _xChild = Mathf.Ceil(_object.transform.position.x) - 1;
                    float _zChild = Mathf.Ceil(_object.transform.position.z) - 1;
                    
                    // Tiles must be strictly above 0 on both axes and below width and height. So
                    // children that map to column 0 or row 0 are always destroyed.
                    if (_xChild < creator.width && _zChild < creator.height && _xChild > 0 && _zChild > 0) {
                        // The value passed to the counters is creator.invert XOR _invert: it is
                        // true only when exactly one of the two is true.
                        bool invert = false;
                        if (creator.invert) {
                            invert = !_invert;
                        } else {
                            invert = _invert;
                        }
                        int _crossNeighbours = TileWorldNeighbourCounter.CountCrossNeighbours(creator.worldMap[0].map, (int)_xChild, (int)_zChild, 1, false, invert);
                        // The child is kept only if its layer-0 cell differs from that value,
                        // CountCrossNeighbours returns more than 2 and CountDiagonalNeighbours
                        // more than 3. Every other case destroys it immediately.
                        if (creator.worldMap[0].map[(int)_xChild, (int)_zChild] != invert && _crossNeighbours > 2) {
                            int _diagonalNeighbours = TileWorldNeighbourCounter.CountDiagonalNeighbours(creator.worldMap[0].map, (int)_xChild, (int)_zChild, 1, false, invert);
                            if (_diagonalNeighbours > 3) {
                                // Kept children join the parent's cluster, so a later merge
                                // includes them.
                                _object.transform.parent = _container.transform;
                            } else {
                                DestroyImmediate(_object.gameObject);
                            }
                        } else {
                            DestroyImmediate(_object.gameObject); 
                        }
                    } else {
                        DestroyImmediate(_object.gameObject);
                    }
                }
            }
        }

        /// <summary>
        /// Fetches creator if it is unset. Returns true only when at least one layer exists and
        /// layer 0's map array is non-null.
        /// </summary>
        public bool mapExist() {
            if (creator == null) {
                creator = GetComponent<TileWorldCreator>();
            }
            bool _tmp = false;
            // if world map has no layers break up
            if (creator.worldMap.Count < 1) {
                _tmp = false;
            // test if map exist
            } else if (creator.worldMap[0].map != null) {
                _tmp = true;
            } else {
                _tmp = false;
            }
            return _tmp;
        }

        /// <summary>
        /// Combines every current cluster, taking the collider flag from creator.addCollider. It
        /// acts on whatever clusters the last placement run built.
        /// </summary>
        public void Merge() {
            for (int i = 0; i < clusters.Count;i++) {
                TileWorldCombiner.CombineMesh(clusters[i], creator.addCollider);
            }
        }

        /// <summary>
        /// Turns an enum value into its 0–8 index. Because the cases follow declaration order, the
        /// result equals the value's position in the enum.
        /// </summary>
        int SelectedPositionToInt(spawnPosition _selectedPosition) {
            int _tmp = 0;
            switch (_selectedPosition) {
                case spawnPosition.topLeft:
                    _tmp = 0;
                    break;
                case spawnPosition.topCenter:
                    _tmp = 1;
                    break;
                case spawnPosition.topRight:
                    _tmp = 2;
                    break;
                case spawnPosition.middleLeft:
                    _tmp = 3;
                    break;
                case spawnPosition.middleCenter:
                    _tmp = 4;
                    break;
                case spawnPosition.middleRight:
                    _tmp = 5;
                    break;
                case spawnPosition.bottomLeft:
                    _tmp = 6;
                    break;
                case spawnPosition.bottomCenter:
                    _tmp = 7;
                    break;
                case spawnPosition.bottomRight:
                    _tmp = 8;
                    break;
            }
            return _tmp;
		}

        /// <summary>
        /// Inverse of SelectedPositionToInt. Any int outside 0–8 falls back to topLeft.
        /// </summary>
        spawnPosition SelectedPositionToEnum(int _selectedPosition) {
            spawnPosition _tmp = spawnPosition.topLeft;
			switch (_selectedPosition) {
                case 0:
                    _tmp = spawnPosition.topLeft;
                    break;
                case 1:
                    _tmp = spawnPosition.topCenter;
                    break;
                case 2:
                    _tmp = spawnPosition.topRight;
                    break;
                case 3:
                    _tmp = spawnPosition.middleLeft;
                    break;
                case 4:
                    _tmp = spawnPosition.middleCenter;
                    break;
                case 5:
                    _tmp = spawnPosition.middleRight;
                    break;
                case 6:
                    _tmp = spawnPosition.bottomLeft;
                    break;
                case 7:
                    _tmp = spawnPosition.bottomCenter;
                    break;
                case 8:
                    _tmp = spawnPosition.bottomRight;
                    break;
            }
            return _tmp;
		}
    }


    /// <summary>
    /// A bounded last-in-first-out stack built on LinkedList. The newest item sits at Last, and
    /// growing past the capacity drops the oldest from First.
    /// </summary>
    [System.Serializable]
    public class TileWorldUndoStack<T> : System.Collections.Generic.LinkedList<T>
    {
        /// <summary>
        /// Capacity: a Push that makes Count 11 removes the first node, so at most 10 entries
        /// remain.
        /// </summary>
        private const int _size = 10;

        public TileWorldUndoStack() {

        }

        /// <summary>
        /// Returns the newest entry without removing it. On an empty stack Last is null and reading
        /// Value throws NullReferenceException, so check Count first.
        /// </summary>
        public T Peek()
        {
            return Last.Value;
        }

        /// <summary>
        /// Removes and returns the newest entry. On an empty stack it returns default(T) instead of
        /// throwing, so a null or zero result may mean the stack was empty.
        /// </summary>
        public T Pop()
        {
            var _node = Last;
            if(_node != null)
            {
                RemoveLast();
                return _node.Value;
            }
            return default(T);
        }

        public void Push(T value)
        {
            var _node = new System.Collections.Generic.LinkedListNode<T>(value);
            AddLast(_node);
            // Trimming after adding always keeps the new value. With 10 items, pushing an 11th
            // removes the oldest and leaves 10.
            if(Count > _size) RemoveFirst();
        }
    }


}
