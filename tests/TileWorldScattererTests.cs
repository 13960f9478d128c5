/*
 * Checks the scatterer through the same path the example uses: Program.MakeWorld builds a creator
 * and scatterer, World adds the start and end objects, and Program.AddSlot fills the object slots.
 * After a placing call, Placed reads back which cells hold clones of a given slot by walking the
 * cluster children. Each test builds its own world, so no state is shared between tests. The undo
 * stack and mapExist are tested on their own.
 */
using UnityEngine;
using TileWorld;
using Xunit;

// each part of the scatterer, used as the example start joins it: a GameObject with the creator and the scatterer
public class TileWorldScattererTests {

    // top row first: three rows of blocks over three of open ground with one block at (3, 1)
    static readonly string[] _map = { "######", "######", "######", "......", "...#..", "......" };

    /// <summary>
    /// mapExist is called as the inspector would before any placing; the mapExist test shows that
    /// creator is set to the creator component after it.
    /// </summary>
    static TileWorldObjectScatterer World(string[] _rows) {
        TileWorldObjectScatterer _scatterer = Program.MakeWorld(_rows);
        _scatterer.mapExist();
        _scatterer.startPositionGo = new GameObject();
        _scatterer.endPositionGo = new GameObject();
        return _scatterer;
    }

    // the cells of the clones of one object, found under the clusters
    static System.Collections.Generic.List<(int, int)> Placed(TileWorldObjectScatterer _scatterer, string _name) {
        System.Collections.Generic.List<(int, int)> _cells = new System.Collections.Generic.List<(int, int)>();
        foreach (GameObject _cluster in _scatterer.clusters) {
            // Every cluster has to hang under worlContainerObjects.
            Assert.Same(_scatterer.worlContainerObjects.transform, _cluster.transform.parent);
            for (int i = 0; i < _cluster.transform.childCount; i++) {
                Transform _t = _cluster.transform.GetChild(i);
                // Clones are matched by the object's name plus "(Clone)", the name Unity gives
                // instantiated copies.
                if (_t.gameObject.name == _name + "(Clone)") {
                    // The cast truncates the centred position, so 2.5 becomes cell 2.
                    _cells.Add(((int)_t.position.x, (int)_t.position.z));
                }
            }
        }
        // Sorting makes the comparison independent of placement order; tuples sort by x, then by
        // y.
        _cells.Sort();
        return _cells;
    }

    [Fact]
    public void StartAndEndGoToTheChosenNinths() {
        // on a 9 by 9 open map the one spot of a ninth with open ground on all four diagonals is its centre
        TileWorldObjectScatterer _scatterer = World(new string[] { ".........", ".........", ".........", ".........", ".........", ".........", ".........", ".........", "........." });
        _scatterer.PlaceStartEndObjects(TileWorldObjectScatterer.spawnPosition.bottomLeft, TileWorldObjectScatterer.spawnPosition.topRight);
        Assert.Equal("TWC_StartEnd", _scatterer.containerStartEnd.name);
        Assert.Equal(2, _scatterer.containerStartEnd.transform.childCount);
        Assert.Equal(new Vector3(1.5F, 0.5F, 1.5F), _scatterer.containerStartEnd.transform.GetChild(0).position);
        Assert.Equal(new Vector3(7.5F, 0.5F, 7.5F), _scatterer.containerStartEnd.transform.GetChild(1).position);
    }

    [Fact]
    public void EndFallsBackToAnotherNinthInsideTheMap() {
        // 10 wide: the top right ninth runs past the map's edge and, with column 8 blocked, holds no spot on it
        string[] _rows = new string[10];
        for (int y = 0; y < 10; y++) {
            // Every row is open except column 8, so the only spots available to the right lie in
            // column 9, at the edge.
            _rows[y] = "........#.";
        }
        TileWorldObjectScatterer _scatterer = World(_rows);
        // Without a start object only the end is placed, so child 0 is read as the end.
        _scatterer.startPositionGo = null;
        _scatterer.endPositionSelected = 2;
        _scatterer.PlaceStartEndObjectsEditor();
        Vector3 _end = _scatterer.containerStartEnd.transform.GetChild(0).position;
        Assert.NotEqual(new Vector3(-1, -1, -1), _end);
        // The end has to land at an x no greater than 8 and stay inside the map's height.
        Assert.InRange(_end.x, 0F, 8F);
        Assert.InRange(_end.z, 0F, 10F);
    }

    [Fact]
    public void ScatterPlacesEachSlotOnTheCellsItsRuleAllows() {
        TileWorldObjectScatterer _scatterer = World(_map);
        Program.AddSlot(_scatterer, Program.Placeholder("open"), 1, 0, 0);
        Program.AddSlot(_scatterer, Program.Placeholder("block"), 1, 1, 0);
        // A weight of 0 means this slot is never placed.
        Program.AddSlot(_scatterer, Program.Placeholder("never"), 0, 0, 0);
        _scatterer.PlaceRandomObjectsEditor(false, false);
        // The 6 by 6 map with clusterSize 4 gives four clusters.
        Assert.Equal(4, _scatterer.clusters.Count);
        // open ground with no block diagonally beside it
        Assert.Equal(new[] { (0, 0), (0, 1), (1, 0), (1, 1), (2, 1), (3, 0), (4, 1), (5, 0), (5, 1) }, Placed(_scatterer, "open"));
        // blocks with blocks on all four diagonals
        Assert.Equal(new[] { (1, 4), (2, 4), (3, 4), (4, 4) }, Placed(_scatterer, "block"));
        Assert.Empty(Placed(_scatterer, "never"));

        // with two layers open ground also needs a block above it on the next layer
        TileWorldCreator _creator = _scatterer.creator;
        // Layer 1 has blocks at (1, 1) and (2, 2). Cell (2, 2) was already ruled out on layer 0,
        // so only (1, 1) survives.
        _creator.layerCount = 2;
        _creator.worldMap.Add(new TileWorldCreator.MapLayer());
        _creator.worldMap[1].map = new bool[6, 6];
        _creator.worldMap[1].map[1, 1] = true;
        _creator.worldMap[1].map[2, 2] = true;
        _scatterer.PlaceRandomObjectsEditor(false, false);
        Assert.Equal(new[] { (1, 1) }, Placed(_scatterer, "open"));

        // no layer: nothing is done
        TileWorldObjectScatterer _empty = World(new string[0]);
        _empty.PlaceRandomObjectsEditor(false, false);
        Assert.Null(_empty.worlContainerObjects);
    }

    [Fact]
    public void MergeLeavesOneMeshOnEachClusterWhereItsObjectsStood() {
        TileWorldObjectScatterer _scatterer = World(_map);
        Program.AddSlot(_scatterer, Program.Placeholder("open"), 1, 0, 0);
        _scatterer.PlaceRandomObjectsEditor(false, false);
        // With no random turn or scale, each clone's world vertices are its position plus its mesh
        // vertices, taken in child order.
        System.Collections.Generic.List<System.Collections.Generic.List<Vector3>> _expected = new System.Collections.Generic.List<System.Collections.Generic.List<Vector3>>();
        foreach (GameObject _cluster in _scatterer.clusters) {
            System.Collections.Generic.List<Vector3> _vertices = new System.Collections.Generic.List<Vector3>();
            for (int i = 0; i < _cluster.transform.childCount; i++) {
                Transform _t = _cluster.transform.GetChild(i);
                foreach (Vector3 _v in _t.GetComponent<MeshFilter>().sharedMesh.vertices) {
                    _vertices.Add(_t.position + _v);
                }
            }
            _expected.Add(_vertices);
        }
        _scatterer.Merge();
        // the two upper clusters hold no open ground: nothing to merge
        Assert.Null(_scatterer.clusters[2].GetComponent<MeshFilter>());
        Assert.Null(_scatterer.clusters[3].GetComponent<MeshFilter>());
        for (int c = 0; c < 2; c++) {
            GameObject _cluster = _scatterer.clusters[c];
            Assert.Equal(0, _cluster.transform.childCount);
            Assert.Equal(_expected[c], _cluster.GetComponent<MeshFilter>().sharedMesh.vertices);
            // The collider reuses the merged mesh because MakeWorld set addCollider.
            Assert.Same(_cluster.GetComponent<MeshFilter>().sharedMesh, _cluster.GetComponent<MeshCollider>().sharedMesh);
            Assert.NotNull(_cluster.GetComponent<MeshRenderer>().sharedMaterial);
        }
    }

    [Fact]
    public void RuntimeScatterPlacesAClusterAFrameAndMergesAtTheEnd() {
        TileWorldObjectScatterer _scatterer = World(_map);
        Program.AddSlot(_scatterer, Program.Placeholder("open"), 1, 0, 0);
        Program.AddSlot(_scatterer, Program.Placeholder("block"), 1, 1, 0);
        // With addCollider off, the editor merge adds no colliders, yet the runtime call below
        // with true, true still gives every cluster one.
        _scatterer.creator.addCollider = false;
        _scatterer.PlaceRandomObjectsEditor(false, false);
        _scatterer.Merge();
        System.Collections.Generic.List<Vector3[]> _editor = new System.Collections.Generic.List<Vector3[]>();
        foreach (GameObject _cluster in _scatterer.clusters) {
            Assert.Null(_cluster.GetComponent<MeshCollider>());
            _editor.Add(_cluster.GetComponent<MeshFilter>().sharedMesh.vertices);
        }

        System.Collections.IEnumerator _routine = _scatterer.PlaceRandomObjectsIE(true, true);
        float _last = 0;
        int _frames = 0;
        // Each MoveNext is one frame, and progress must rise on every frame.
        while (_routine.MoveNext()) {
            Assert.True(_scatterer.progress > _last);
            _last = _scatterer.progress;
            _frames++;
        }
        // four clusters for each of two slots
        Assert.Equal(8, _frames);
        Assert.Equal(100, _scatterer.progress);
        for (int c = 0; c < 4; c++) {
            // Every allowed cell is filled with no randomness, so the runtime and editor runs give
            // the same vertices.
            Assert.Equal(_editor[c], _scatterer.clusters[c].GetComponent<MeshFilter>().sharedMesh.vertices);
            Assert.NotNull(_scatterer.clusters[c].GetComponent<MeshCollider>());
        }
        // Awake resets progress to 0.
        _scatterer.Awake();
        Assert.Equal(0, _scatterer.progress);
    }

    [Fact]
    public void MapExistFindsTheCreatorAndNeedsAMapOnLayerZero() {
        TileWorldObjectScatterer _scatterer = Program.MakeWorld(new string[0]);
        Assert.False(_scatterer.mapExist());
        TileWorldCreator _creator = _scatterer.GetComponent<TileWorldCreator>();
        Assert.Same(_creator, _scatterer.creator);
        // A layer without a map array still counts as no map.
        _creator.worldMap.Add(new TileWorldCreator.MapLayer());
        Assert.False(_scatterer.mapExist());
        _creator.worldMap[0].map = new bool[1, 1];
        Assert.True(_scatterer.mapExist());
    }

    [Fact]
    public void UndoStackGivesBackTheNewestTenLastFirst() {
        TileWorldUndoStack<int> _stack = new TileWorldUndoStack<int>();
        for (int i = 1; i <= 12; i++) {
            _stack.Push(i);
        }
        // Peek returns the newest item without removing it, since the next Pop still gives 12.
        Assert.Equal(12, _stack.Peek());
        for (int i = 12; i >= 3; i--) {
            Assert.Equal(i, _stack.Pop());
        }
        // The two oldest pushes were dropped, and popping the empty stack gives 0.
        Assert.Equal(0, _stack.Pop());
    }
}
