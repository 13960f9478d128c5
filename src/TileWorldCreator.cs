using UnityEngine;
namespace TileWorld {

    // the tile map that the scatterer places on: layers of cells indexed [x, y]
    public class TileWorldCreator : MonoBehaviour {

        public class MapLayer {
            public bool[,] map;
        }

        public int width;
        public int height;
        // a cell equal to invert is open ground, any other a block
        public bool invert;
        public System.Collections.Generic.List<MapLayer> worldMap = new System.Collections.Generic.List<MapLayer>();
        public int clusterSize;
        public int layerCount;
        public int mapIndex;
        public bool addCollider;
    }
}
