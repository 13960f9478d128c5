using TileWorld;
using Xunit;

public class TileWorldNeighbourCounterTests {

    [Fact]
    public void CountsTheNeighboursThatAreNotInvert() {
        // top row first: blocks at (0, 0), (1, 1), (0, 2) and (2, 2)
        bool[,] _map = Program.MakeWorld(new string[] { "#.#", ".#.", "#.." }).GetComponent<TileWorldCreator>().worldMap[0].map;
        // diagonal against straight neighbours, and invert flipping what counts
        Assert.Equal(3, TileWorldNeighbourCounter.CountDiagonalNeighbours(_map, 1, 1, 1, false, false));
        // The cross neighbours of (1, 1) are (1, 0), (0, 1), (2, 1) and (1, 2), all open.
        Assert.Equal(0, TileWorldNeighbourCounter.CountCrossNeighbours(_map, 1, 1, 1, false, false));
        // With invert true open cells count: the one open diagonal, (2, 0), and all four cross
        // neighbours.
        Assert.Equal(1, TileWorldNeighbourCounter.CountDiagonalNeighbours(_map, 1, 1, 1, false, true));
        Assert.Equal(4, TileWorldNeighbourCounter.CountCrossNeighbours(_map, 1, 1, 1, false, true));
        // at the corner and off the map only the neighbours on the map count
        Assert.Equal(1, TileWorldNeighbourCounter.CountDiagonalNeighbours(_map, 0, 0, 1, false, false));
        Assert.Equal(2, TileWorldNeighbourCounter.CountCrossNeighbours(_map, 0, 0, 1, false, true));
        // (3, 1) lies past the right edge. Of its neighbours only (2, 0), (2, 1) and (2, 2) are on
        // the map, and only (2, 2) is a block.
        Assert.Equal(1, TileWorldNeighbourCounter.CountDiagonalNeighbours(_map, 3, 1, 1, false, false));
        Assert.Equal(0, TileWorldNeighbourCounter.CountCrossNeighbours(_map, 3, 1, 1, false, false));
    }
}
