// example start: does the engine's and the editor's part on the stand-in in stubs/UnityEngine
// (makes the GameObject, adds the components, calls what the editor or a game would call) and prints what each call did
using UnityEngine;
using TileWorld;

public static class Program {

    public static void Main(string[] _args) {
        // The first argument is the path of a map text file, so the program needs one argument;
        // MakeWorld turns its lines into layer 0 of the creator.
        TileWorldObjectScatterer _scatterer = MakeWorld(System.IO.File.ReadAllLines(_args[0]));
        // the inspector asks first
        if (!_scatterer.mapExist()) {
            // mapExist is false when the creator has no layer or layer 0 has no map array, so an
            // empty file ends the run here.
            System.Console.WriteLine("no map");
            return;
        }
        // The start and end objects are assigned before any start/end placing, as the tests' World
        // helper also does.
        _scatterer.startPositionGo = new GameObject();
        _scatterer.startPositionGo.name = "S";
        _scatterer.endPositionGo = new GameObject();
        _scatterer.endPositionGo.name = "E";
        // Slot "o" takes open ground (place tile 0) with weight 0.3 and no children; slot "t"
        // takes blocks (place tile 1) with weight 0.5 and three children. This follows the legend
        // PrintMap uses.
        AddSlot(_scatterer, Placeholder("o"), 0.3F, 0, 0);
        AddSlot(_scatterer, Placeholder("t"), 0.5F, 1, 3);

        // place start and end
        _scatterer.PlaceStartEndObjectsEditor();
        // PrintChildren lists whatever containerStartEnd holds after each call, so the two headers
        // show the effect of each placement.
        PrintChildren("start/end (top left, bottom right):", _scatterer.containerStartEnd);
        _scatterer.PlaceStartEndObjects(TileWorldObjectScatterer.spawnPosition.middleLeft, TileWorldObjectScatterer.spawnPosition.topCenter);
        PrintChildren("start/end (middle left, top center):", _scatterer.containerStartEnd);
        // scatter objects
        _scatterer.PlaceRandomObjectsEditor(false, false);
        PrintMap(_scatterer);
        for (int i = 0; i < _scatterer.clusters.Count; i++) {
            System.Console.WriteLine(_scatterer.clusters[i].name + ": " + _scatterer.clusters[i].transform.childCount + " objects");
        }
        // merge clusters
        _scatterer.Merge();
        PrintMerged("merged:", _scatterer);
        // scatter at runtime, merged with colliders
        _scatterer.PlaceRandomObjects(true, true);
        PrintMerged("at runtime, progress " + _scatterer.progress + ":", _scatterer);
        // undo stack
        TileWorldUndoStack<int> _undo = new TileWorldUndoStack<int>();
        for (int i = 1; i <= 12; i++) {
            _undo.Push(i);
        }
        System.Console.Write("undo stack gave back:");
        while (_undo.Count > 0) {
            System.Console.Write(" " + _undo.Pop());
        }
        System.Console.WriteLine("; then " + _undo.Pop());
    }

    // one text line a row, the first the top row: '#' a block, '.' open ground
    public static TileWorldObjectScatterer MakeWorld(string[] _rows) {
        GameObject _world = new GameObject();
        _world.name = "TileWorld";
        TileWorldCreator _creator = _world.AddComponent<TileWorldCreator>();
        // With no rows, no layer is added and width and height stay 0, which makes mapExist false.
        if (_rows.Length > 0) {
            // The width comes from the first row, so every row needs at least that many
            // characters.
            _creator.width = _rows[0].Length;
            _creator.height = _rows.Length;
            _creator.clusterSize = 4;
            _creator.layerCount = 1;
            _creator.addCollider = true;
            TileWorldCreator.MapLayer _layer = new TileWorldCreator.MapLayer();
            _layer.map = new bool[_creator.width, _creator.height];
            for (int y = 0; y < _creator.height; y++) {
                for (int x = 0; x < _creator.width; x++) {
                    // Map row y = 0 is the bottom, the last text line. For 3 rows, y = 0 reads
                    // _rows[2] and y = 2 reads _rows[0].
                    _layer.map[x, y] = _rows[_creator.height - 1 - y][x] == '#';
                }
            }
            _creator.worldMap.Add(_layer);
        }
        TileWorldObjectScatterer _scatterer = _world.AddComponent<TileWorldObjectScatterer>();
        // Awake is called by hand, the engine's part, before the scatterer is used; the tests show
        // it resets progress to 0.
        _scatterer.Awake();
        return _scatterer;
    }

    // a blank placeholder: one quad
    public static GameObject Placeholder(string _name) {
        GameObject _object = new GameObject();
        _object.name = _name;
        Mesh _mesh = new Mesh();
        // A 0.5 by 0.5 square in the XZ plane at height 0, centred on the object's origin.
        _mesh.vertices = new Vector3[] { new Vector3(-0.25F, 0, -0.25F), new Vector3(0.25F, 0, -0.25F), new Vector3(0.25F, 0, 0.25F), new Vector3(-0.25F, 0, 0.25F) };
        _mesh.triangles = new int[] { 0, 2, 1, 0, 3, 2 };
        _object.AddComponent<MeshFilter>().sharedMesh = _mesh;
        // A material is set so Merge has one to carry over to the cluster's renderer.
        _object.AddComponent<MeshRenderer>().sharedMaterial = new Material();
        return _object;
    }

    // an object slot as the inspector fills it: placed at the cell's centre, no random turn or scale
    public static void AddSlot(TileWorldObjectScatterer _scatterer, GameObject _object, float _weight, int _placeTile, int _childCount) {
        // Every slot list gets exactly one entry here, so index i in each list describes slot i.
        _scatterer.objects.Add(_object);
        _scatterer.weights.Add(_weight);
        _scatterer.showObjects.Add(true);
        // The offset puts a clone at its cell's centre, so cell (2, 1) gives x 2.5 and z 1.5,
        // which PrintMap floors back to the cell.
        _scatterer.offsets.Add(new Vector3(0.5F, 0, 0.5F));
        _scatterer.placeTileSelect.Add(_placeTile);
        _scatterer.rndRotation.Add(new Vector3(0, 0, 0));
        _scatterer.rndScalingMin.Add(new Vector3(1, 1, 1));
        _scatterer.rndScalingMax.Add(new Vector3(1, 1, 1));
        _scatterer.uniformScaling.Add(true);
        // Children are spawned only when a count above zero is asked for.
        _scatterer.spawnChilds.Add(_childCount > 0);
        _scatterer.spawnRadius.Add(1.5F);
        _scatterer.childCount.Add(_childCount);
        // Children turn freely about Y and scale uniformly between half and full size.
        _scatterer.rndRotationChilds.Add(new Vector3(0, 360, 0));
        _scatterer.uniformScalingChilds.Add(true);
        _scatterer.rndScalingChildsMin.Add(new Vector3(0.5F, 0.5F, 0.5F));
        _scatterer.rndScalingChildsMax.Add(new Vector3(1, 1, 1));
    }

    static void PrintChildren(string _title, GameObject _container) {
        System.Console.WriteLine(_title);
        for (int i = 0; i < _container.transform.childCount; i++) {
            Transform _child = _container.transform.GetChild(i);
            System.Console.WriteLine("  " + _child.gameObject.name + " at " + _child.position);
        }
    }

    // the map, top row first, with start (S), end (E) and the objects (o on open ground, t on blocks) marked
    static void PrintMap(TileWorldObjectScatterer _scatterer) {
        TileWorldCreator _creator = _scatterer.creator;
        char[,] _cells = new char[_creator.width, _creator.height];
        for (int y = 0; y < _creator.height; y++) {
            for (int x = 0; x < _creator.width; x++) {
                // Only layer 0 is drawn; a cell equal to invert is open ground.
                _cells[x, y] = _creator.worldMap[0].map[x, y] == _creator.invert ? '.' : '#';
            }
        }
        // A copy is made so that adding the start/end container leaves the scatterer's clusters
        // list unchanged.
        System.Collections.Generic.List<GameObject> _containers = new System.Collections.Generic.List<GameObject>(_scatterer.clusters);
        _containers.Add(_scatterer.containerStartEnd);
        foreach (GameObject _container in _containers) {
            for (int i = 0; i < _container.transform.childCount; i++) {
                Transform _t = _container.transform.GetChild(i);
                // (-1, -1, -1): no spot was found
                if (_t.position != new Vector3(-1, -1, -1)) {
                    // The floor of x and z gives the cell index. The mark is the first letter of
                    // the name, so clone "o(Clone)" marks 'o' and the start object marks 'S'.
                    _cells[(int)Mathf.Floor(_t.position.x), (int)Mathf.Floor(_t.position.z)] = _t.gameObject.name[0];
                }
            }
        }
        // Rows are printed from the highest y down so the output reads like the input file.
        for (int y = _creator.height - 1; y >= 0; y--) {
            string _row = "";
            for (int x = 0; x < _creator.width; x++) {
                _row += _cells[x, y];
            }
            System.Console.WriteLine(_row);
        }
    }

    static void PrintMerged(string _title, TileWorldObjectScatterer _scatterer) {
        System.Console.WriteLine(_title);
        foreach (GameObject _cluster in _scatterer.clusters) {
            MeshFilter _filter = _cluster.GetComponent<MeshFilter>();
            // A cluster without a MeshFilter had nothing to merge.
            System.Console.WriteLine("  " + _cluster.name + ": " + (_filter == null ? "nothing merged" : _filter.sharedMesh.vertices.Length + " vertices, "
                + (_cluster.GetComponent<MeshCollider>() != null ? "with" : "no") + " collider"));
        }
    }
}
