/*
 * Unit tests for GameLogic and GameData with no engine running. Game builds a board by writing
 * save text and passing it to GameData.Deserialize. That text holds width, height, two zero lines,
 * the tile count and a blank line, then tiles as index,x,y,value joined by '|'. Cells turns a game
 * into a map from occupied (x, y) to value.
 */
using System.Collections.Generic;
using System.Linq;
using JALMEZA.Gaming.The2048;
using Xunit;

public class The2048Tests
{
    /// <summary>A 4x4 game in the save format holding the given tiles (x, y, value).</summary>
    static GameData Game(params (int x, int y, int v)[] tiles)
    {
        // For tiles (0, 0, 2) and (1, 0, 2) this gives "0,0,0,2|1,1,0,2".
        string current = string.Join("|", tiles.Select((t, i) => i + "," + t.x + "," + t.y + "," + t.v));
        return GameData.Deserialize("4\n4\n0\n0\n" + tiles.Length + "\n\n" + current);
    }

    static Dictionary<(int, int), int> Cells(GameData data)
    {
        // Tiles of value 0 are left out, so only occupied cells are counted; two tiles on one cell
        // would make ToDictionary throw.
        return data.CurrentTitles.Where(t => t.Value > 0).ToDictionary(t => (t.X, t.Y), t => t.Value);
    }

    [Fact]
    public void NewGameHasTwoTilesOfTwoOnDistinctCells()
    {
        GameData data = GameLogic.GenerateNewGame(2, 4, 4);
        Assert.Equal(2, Cells(data).Count);
        Assert.All(data.CurrentTitles, t => Assert.Equal(2, t.Value));
        Assert.Equal(GameStates.Continue, data.State);
        Assert.Equal(0, data.Score);
    }

    [Fact]
    public void MoveSlidesMergesScoresAndAddsATile()
    {
        GameData data = Game((0, 0, 2), (1, 0, 2), (2, 0, 4));
        // Left on 2, 2, 4 merges the 2s into a 4 at x 0, and the 4 slides to x 1 without merging
        // again. Score becomes 4, one new tile makes 3 cells, and LastTitles keeps the 3 tiles
        // from before the move.
        GameLogic.SubmitInteraction(data, Interactions.Left);
        Dictionary<(int, int), int> cells = Cells(data);
        Assert.Equal(4, cells[(0, 0)]);
        Assert.Equal(4, cells[(1, 0)]);
        Assert.Equal(3, cells.Count);
        Assert.Equal(4, data.Score);
        Assert.Equal(3, data.LastTitles.Length);
        Assert.Equal(GameStates.Continue, data.State);
    }

    [Fact]
    public void MergesNearestTheWallFirstAndOncePerPair()
    {
        GameData four = Game((0, 0, 2), (1, 0, 2), (2, 0, 2), (3, 0, 2));
        // Four 2s merge pairwise into 4, 4 for 8 points; no tile merges twice in one move.
        GameLogic.SubmitInteraction(four, Interactions.Left);
        Assert.Equal(8, four.Score);
        Assert.Equal(new[] { 4, 4 }, new[] { Cells(four)[(0, 0)], Cells(four)[(1, 0)] });

        GameData three = Game((0, 1, 2), (0, 2, 2), (0, 3, 2));
        // Down on three 2s merges the two nearest the wall (y 3 and y 2) into a 4 at y 3, and the
        // remaining 2 lands at y 2.
        GameLogic.SubmitInteraction(three, Interactions.Down);
        Assert.Equal(4, Cells(three)[(0, 3)]);
        Assert.Equal(2, Cells(three)[(0, 2)]);
    }

    [Fact]
    public void ReachingTwoThousandFortyEightWins()
    {
        GameData data = Game((2, 0, 1024), (3, 0, 1024));
        // 1024 + 1024 moving right gives 2048 at x 3 and sets the Win flag.
        GameLogic.SubmitInteraction(data, Interactions.Right);
        Assert.Equal(2048, Cells(data)[(3, 0)]);
        Assert.True(data.State.HasFlag(GameStates.Win));
    }

    [Fact]
    public void FullBoardWithoutEqualNeighboursLoses()
    {
        List<(int, int, int)> tiles = new List<(int, int, int)>();
        for (int x = 0; x < 4; x++)
        {
            for (int y = 0; y < 4; y++)
            {
                // Checkerboard of 2 and 4 by the parity of x + y, so no neighbours match.
                tiles.Add((x, y, (x + y) % 2 == 0 ? 2 : 4));
            }
        }
        GameData data = Game(tiles.ToArray());
        GameLogic.SubmitInteraction(data, Interactions.Up);
        // State is exactly Lose and no tile is added.
        Assert.Equal(GameStates.Lose, data.State);
        Assert.Equal(16, data.CurrentTitles.Length);
    }

    [Fact]
    public void NoNewTileWhenNothingMoved()
    {
        // Both tiles are already at x 0, so left moves nothing: no new tile and no score.
        GameData data = Game((0, 0, 2), (0, 1, 4));
        GameLogic.SubmitInteraction(data, Interactions.Left);
        Assert.Equal(2, data.CurrentTitles.Length);
        Assert.Equal(0, data.Score);
    }

    [Fact]
    public void SavedTextLoadsBackTheSameGame()
    {
        GameData data = GameLogic.GenerateNewGame(2, 4, 4);
        GameLogic.SubmitInteraction(data, Interactions.Up);
        // Save text read back and written again must give the same string.
        GameData loaded = GameData.Deserialize(data.SerializedString);
        Assert.Equal(data.SerializedString, loaded.SerializedString);
        Assert.Equal(data.CurrentTitles.Length, loaded.CurrentTitles.Length);
    }

    [Theory]
    [InlineData("4\n4\n0\n0\n1\n")]
    [InlineData("4\n4\n0\n0\n1\n\n0,1,2")]
    [InlineData("4\n4\nten\n0\n1\n\n0,1,2,2")]
    public void MalformedSavedTextGivesNull(string text)
    {
        // Each malformed text gives null: no tile section, a tile with three fields, or a
        // non-numeric header line.
        Assert.Null(GameData.Deserialize(text));
    }
}
