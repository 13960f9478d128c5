/*
 * Merges the meshes of every object below a cluster into one new mesh placed on the cluster
 * itself, with the first merged object's material and, if asked, a mesh collider on the same mesh,
 * then destroys the merged objects. A cluster with no mesh filter below it is left unchanged.
 */
using UnityEngine;
namespace TileWorld {

    public static class TileWorldCombiner {

        // one mesh on the cluster from its children's meshes, the children removed
        public static void CombineMesh(GameObject _cluster, bool _addCollider) {
            System.Collections.Generic.List<MeshFilter> _filters = new System.Collections.Generic.List<MeshFilter>();
            foreach (MeshFilter _filter in _cluster.GetComponentsInChildren<MeshFilter>()) {
                // GetComponentsInChildren also returns the cluster's own filter, which must not be
                // merged into itself or destroyed.
                if (_filter.gameObject != _cluster) {
                    _filters.Add(_filter);
                }
            }
            // nothing to merge
            if (_filters.Count < 1) {
                return;
            }
            CombineInstance[] _combine = new CombineInstance[_filters.Count];
            for (int i = 0; i < _filters.Count; i++) {
                _combine[i].mesh = _filters[i].sharedMesh;
                // Each part's vertices are carried into world space by its own matrix before
                // merging, so parts keep their placement relative to each other.
                _combine[i].transform = _filters[i].transform.localToWorldMatrix;
            }
            Mesh _mesh = new Mesh();
            _mesh.name = _cluster.name;
            _mesh.CombineMeshes(_combine);
            _cluster.AddComponent<MeshFilter>().sharedMesh = _mesh;
            _cluster.AddComponent<MeshRenderer>().sharedMaterial = _filters[0].GetComponent<MeshRenderer>().sharedMaterial;
            if (_addCollider) {
                _cluster.AddComponent<MeshCollider>().sharedMesh = _mesh;
            }
            for (int i = 0; i < _filters.Count; i++) {
                Object.DestroyImmediate(_filters[i].gameObject);
            }
        }
    }
}
