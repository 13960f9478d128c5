namespace TileWorld {

    public static class TileWorldNeighbourCounter {

        // how many of the four diagonal neighbours at that range are not equal to invert
        public static int CountDiagonalNeighbours(bool[,] _map, int _x, int _y, int _range, bool _countOffMap, bool _invert) {
            return Count(_map, _x - _range, _y - _range, _countOffMap, _invert) + Count(_map, _x + _range, _y - _range, _countOffMap, _invert)
                + Count(_map, _x - _range, _y + _range, _countOffMap, _invert) + Count(_map, _x + _range, _y + _range, _countOffMap, _invert);
        }

        // how many of the four straight neighbours at that range are not equal to invert
        public static int CountCrossNeighbours(bool[,] _map, int _x, int _y, int _range, bool _countOffMap, bool _invert) {
            return Count(_map, _x - _range, _y, _countOffMap, _invert) + Count(_map, _x + _range, _y, _countOffMap, _invert)
                + Count(_map, _x, _y - _range, _countOffMap, _invert) + Count(_map, _x, _y + _range, _countOffMap, _invert);
        }

        static int Count(bool[,] _map, int _x, int _y, bool _countOffMap, bool _invert) {
            // a cell off the map counts only when asked
            if (_x < 0 || _y < 0 || _x >= _map.GetLength(0) || _y >= _map.GetLength(1)) {
                return _countOffMap ? 1 : 0;
            }
            return _map[_x, _y] != _invert ? 1 : 0;
        }
    }
}
