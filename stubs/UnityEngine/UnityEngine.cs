// stand-in for the Unity engine, which is not rebuilt here: only the members that the project's code calls.
// no scene, no frame loop, no renderer; a parent only moves its children (no parent rotation or scale)
namespace UnityEngine {

    public class Object {
        public string name;

        // clones the object with its components and children
        public static GameObject Instantiate(GameObject _original, Vector3 _position, Quaternion _rotation) {
            GameObject _clone = Clone(_original);
            _clone.name = _original.name + "(Clone)";
            _clone.transform.position = _position;
            _clone.transform.rotation = _rotation;
            return _clone;
        }

        static GameObject Clone(GameObject _original) {
            GameObject _clone = new GameObject();
            _clone.name = _original.name;
            _clone.transform.position = _original.transform.position;
            _clone.transform.rotation = _original.transform.rotation;
            _clone.transform.localScale = _original.transform.localScale;
            foreach (Component _component in _original.components) {
                if (!(_component is Transform)) {
                    _clone.components.Add(_component.CloneTo(_clone));
                }
            }
            foreach (Transform _child in _original.transform.children) {
                Clone(_child.gameObject).transform.parent = _clone.transform;
            }
            return _clone;
        }

        public static void Destroy(Object _object) {
            // Unity's Destroy waits until the end of the current frame, but this stub removes the
            // object at once. Like DestroyImmediate here, it casts its argument to GameObject, so
            // it cannot take a single component, which Unity's Destroy can.
            DestroyImmediate(_object);
        }

        // with no scene, a destroyed object is only taken out of its parent
        public static void DestroyImmediate(Object _object) {
            ((GameObject)_object).transform.parent = null;
        }
    }

    public class GameObject : Object {
        internal System.Collections.Generic.List<Component> components = new System.Collections.Generic.List<Component>();
        public readonly Transform transform;

        public GameObject() {
            transform = AddComponent<Transform>();
        }

        public GameObject gameObject {
            get { return this; }
        }

        public T AddComponent<T>() where T : Component, new() {
            T _component = new T();
            _component.gameObject = this;
            components.Add(_component);
            return _component;
        }

        public T GetComponent<T>() where T : Component {
            foreach (Component _component in components) {
                if (_component is T _found) {
                    return _found;
                }
            }
            return null;
        }

        // its own components first, then its children's
        public T[] GetComponentsInChildren<T>() where T : Component {
            System.Collections.Generic.List<T> _found = new System.Collections.Generic.List<T>();
            foreach (Component _component in components) {
                if (_component is T _t) {
                    _found.Add(_t);
                }
            }
            foreach (Transform _child in transform.children) {
                _found.AddRange(_child.gameObject.GetComponentsInChildren<T>());
            }
            return _found.ToArray();
        }
    }

    public class Component : Object {
        public GameObject gameObject { get; internal set; }

        public Transform transform {
            get { return gameObject.transform; }
        }

        public T GetComponent<T>() where T : Component {
            return gameObject.GetComponent<T>();
        }

        internal Component CloneTo(GameObject _owner) {
            Component _clone = (Component)MemberwiseClone();
            _clone.gameObject = _owner;
            return _clone;
        }
    }

    public class MonoBehaviour : Component {
        // no frame loop here: the routine runs through to its end at once
        public void StartCoroutine(System.Collections.IEnumerator _routine) {
            // The values the routine yields are never read, so a wait or a nested IEnumerator that
            // it yields does nothing here. Unity would wait for the one and run the other as a
            // nested coroutine.
            while (_routine.MoveNext()) {
            }
        }
    }

    public class Transform : Component {
        private Vector3 _localPosition;
        private Transform _parent;
        internal System.Collections.Generic.List<Transform> children = new System.Collections.Generic.List<Transform>();
        public Quaternion rotation = Quaternion.identity;
        public Vector3 localScale = new Vector3(1, 1, 1);

        public Vector3 position {
            get { return _parent == null ? _localPosition : _parent.position + _localPosition; }
            set { _localPosition = _parent == null ? value : value + _parent.position * -1F; }
        }

        // keeps the world position, as the engine does
        public Transform parent {
            get { return _parent; }
            set {
                Vector3 _position = position;
                if (_parent != null) {
                    _parent.children.Remove(this);
                }
                _parent = value;
                if (_parent != null) {
                    _parent.children.Add(this);
                }
                position = _position;
            }
        }

        public int childCount {
            get { return children.Count; }
        }

        public Transform GetChild(int _index) {
            return children[_index];
        }

        public Matrix4x4 localToWorldMatrix {
            get { return Matrix4x4.TRS(position, rotation, localScale); }
        }
    }

    public struct Vector3 {
        public float x;
        public float y;
        public float z;

        public Vector3(float _x, float _y, float _z) {
            x = _x;
            y = _y;
            z = _z;
        }

        public static Vector3 operator +(Vector3 _a, Vector3 _b) {
            return new Vector3(_a.x + _b.x, _a.y + _b.y, _a.z + _b.z);
        }

        public static Vector3 operator *(Vector3 _a, float _d) {
            return new Vector3(_a.x * _d, _a.y * _d, _a.z * _d);
        }

        public static bool operator ==(Vector3 _a, Vector3 _b) {
            return _a.x == _b.x && _a.y == _b.y && _a.z == _b.z;
        }

        public static bool operator !=(Vector3 _a, Vector3 _b) {
            return !(_a == _b);
        }

        public override bool Equals(object _other) {
            return _other is Vector3 _v && this == _v;
        }

        public override int GetHashCode() {
            return (x, y, z).GetHashCode();
        }

        public override string ToString() {
            return "(" + x + ", " + y + ", " + z + ")";
        }
    }

    public struct Quaternion {
        public float x;
        public float y;
        public float z;
        public float w;

        public Quaternion(float _x, float _y, float _z, float _w) {
            x = _x;
            y = _y;
            z = _z;
            w = _w;
        }

        public static Quaternion identity {
            get { return new Quaternion(0, 0, 0, 1); }
        }

        // degrees, turned about z, then x, then y, as in the engine
        public static Quaternion Euler(Vector3 _euler) {
            float _half = (float)System.Math.PI / 360F;
            float _cx = (float)System.Math.Cos(_euler.x * _half), _sx = (float)System.Math.Sin(_euler.x * _half);
            float _cy = (float)System.Math.Cos(_euler.y * _half), _sy = (float)System.Math.Sin(_euler.y * _half);
            float _cz = (float)System.Math.Cos(_euler.z * _half), _sz = (float)System.Math.Sin(_euler.z * _half);
            return new Quaternion(_cy * _sx * _cz + _sy * _cx * _sz, _sy * _cx * _cz - _cy * _sx * _sz,
                _cy * _cx * _sz - _sy * _sx * _cz, _cy * _cx * _cz + _sy * _sx * _sz);
        }
    }

    public struct Matrix4x4 {
        public float m00, m01, m02, m03;
        public float m10, m11, m12, m13;
        public float m20, m21, m22, m23;

        public static Matrix4x4 TRS(Vector3 _pos, Quaternion _q, Vector3 _s) {
            Matrix4x4 _m = new Matrix4x4();
            _m.m00 = (1 - 2 * (_q.y * _q.y + _q.z * _q.z)) * _s.x;
            _m.m01 = 2 * (_q.x * _q.y - _q.z * _q.w) * _s.y;
            _m.m02 = 2 * (_q.x * _q.z + _q.y * _q.w) * _s.z;
            _m.m10 = 2 * (_q.x * _q.y + _q.z * _q.w) * _s.x;
            _m.m11 = (1 - 2 * (_q.x * _q.x + _q.z * _q.z)) * _s.y;
            _m.m12 = 2 * (_q.y * _q.z - _q.x * _q.w) * _s.z;
            _m.m20 = 2 * (_q.x * _q.z - _q.y * _q.w) * _s.x;
            _m.m21 = 2 * (_q.y * _q.z + _q.x * _q.w) * _s.y;
            _m.m22 = (1 - 2 * (_q.x * _q.x + _q.y * _q.y)) * _s.z;
            _m.m03 = _pos.x;
            _m.m13 = _pos.y;
            _m.m23 = _pos.z;
            return _m;
        }

        public Vector3 MultiplyPoint3x4(Vector3 _p) {
            return new Vector3(m00 * _p.x + m01 * _p.y + m02 * _p.z + m03, m10 * _p.x + m11 * _p.y + m12 * _p.z + m13,
                m20 * _p.x + m21 * _p.y + m22 * _p.z + m23);
        }
    }

    public static class Mathf {
        public static float Ceil(float _f) {
            return (float)System.Math.Ceiling(_f);
        }

        public static float Floor(float _f) {
            return (float)System.Math.Floor(_f);
        }
    }

    public static class Random {
        private static System.Random _random = new System.Random();

        // both ends included
        public static float Range(float _min, float _max) {
            return _min + (_max - _min) * _random.Next(16777217) / 16777216F;
        }

        // upper end excluded
        public static int Range(int _min, int _max) {
            return _random.Next(_min, _max);
        }

        public static Vector3 insideUnitSphere {
            get {
                Vector3 _p;
                do {
                    _p = new Vector3(Range(-1F, 1F), Range(-1F, 1F), Range(-1F, 1F));
                } while (_p.x * _p.x + _p.y * _p.y + _p.z * _p.z > 1F);
                return _p;
            }
        }
    }

    public class RequireComponent : System.Attribute {
        /// <summary>
        /// The type is ignored, so AddComponent in this stub adds no required component. Unity adds
        /// the required component when a script marked with this attribute is added.
        /// </summary>
        public RequireComponent(System.Type _requiredComponent) {
        }
    }

    public class Mesh : Object {
        public Vector3[] vertices = new Vector3[0];
        public int[] triangles = new int[0];

        // each instance's vertices moved by its matrix, its triangles re-indexed
        public void CombineMeshes(CombineInstance[] _combine) {
            System.Collections.Generic.List<Vector3> _vertices = new System.Collections.Generic.List<Vector3>();
            System.Collections.Generic.List<int> _triangles = new System.Collections.Generic.List<int>();
            foreach (CombineInstance _instance in _combine) {
                foreach (int _index in _instance.mesh.triangles) {
                    _triangles.Add(_vertices.Count + _index);
                }
                foreach (Vector3 _vertex in _instance.mesh.vertices) {
                    _vertices.Add(_instance.transform.MultiplyPoint3x4(_vertex));
                }
            }
            vertices = _vertices.ToArray();
            triangles = _triangles.ToArray();
        }
    }

    public struct CombineInstance {
        public Mesh mesh;
        public Matrix4x4 transform;
    }

    public class Material : Object {
    }

    public class MeshFilter : Component {
        public Mesh sharedMesh;
    }

    public class MeshRenderer : Component {
        public Material sharedMaterial;
    }

    public class MeshCollider : Component {
        public Mesh sharedMesh;
    }
}
