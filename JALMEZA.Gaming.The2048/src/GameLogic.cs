/*
 * Runs the 2048 rules on a GameData. GenerateNewGame places the starting tiles, each of value 2,
 * on random free cells. SubmitInteraction performs one move: it copies the live tiles, slides them
 * toward the chosen wall, merges equal neighbours, adds the merged values to the score, sets Win
 * or Lose, and spawns one new tile if the move changed anything. It changes and returns the same
 * GameData, keeping the tiles from before the move in LastTitles and the moved copies, which share
 * their IDs, in CurrentTitles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace JALMEZA.Gaming.The2048
{
    // Continue = 0000 0000 = 0b00000000
    // Lose     = 0000 0001 = 0b00000001
    // Win      = 0000 0010 = 0b00000010
    // Over     = 0000 0011 = 0b00000011
    [Flags]
    public enum GameStates : byte
    {
        Continue = 0,
        Lose = 1,
        Win = 2,
        /// <summary>
        /// Over holds both the Lose and the Win bit, so a state that receives both through |= reads
        /// as Over.
        /// </summary>
        Over = 3
    }
    public enum Interactions
    {
        Up,
        Down,
        Left,
        Right
    }
    public static class GameLogic
    {
        /// <summary>
        /// One generator shared by both methods, for picking cells and for the value of each new
        /// tile.
        /// </summary>
        private static Random RandGenerator = new Random((int)DateTime.Now.Ticks);
        public static GameData GenerateNewGame(uint initialTitles, uint width, uint height)
        {
            var _taken = new uint[width, height]; // 已填 1 ; 未填 0
            // Clamped to the cell count so the loop below can always find a free cell; it retries
            // random cells until each tile lands on an untaken one.
            initialTitles = Math.Min(initialTitles, width * height);
            var _titles = new List<Title>();
            var _data = new GameData(width, height);
            while (initialTitles > 0)
            {
                var _x = GameLogic.RandGenerator.Next((int)width);
                var _y = GameLogic.RandGenerator.Next((int)height);
                if (_taken[_x, _y] == 0)
                {
                    _taken[_x, _y] = 1;
                    // Each starting tile has value 2 and takes the next ID from CurrentIndex.
                    _titles.Add(new Title(_data.CurrentIndex++, _x, _y, 2));
                    initialTitles--;
                }
            }
            _data.CurrentTitles = _titles.ToArray();
            return _data;
        }
        public static GameData SubmitInteraction(GameData data, Interactions interaction)
        {
            var _map = new int[data.Witdh, data.Height][];
            var _pTitles = new List<Title>();
            var _cTitles = new List<Title>();
            // Tiles with value 0 were merged away by the previous move and are dropped here. The
            // original tiles become LastTitles, while fresh copies with the same IDs are the ones
            // moved, so LastTitles keeps the positions from before the move.
            for (var i = 0; i < data.CurrentTitles.Length; i++)
            {
                if (data.CurrentTitles[i].Value > 0)
                {
                    _pTitles.Add(data.CurrentTitles[i]);
                    var _title = new Title(data.CurrentTitles[i].ID, data.CurrentTitles[i].X, data.CurrentTitles[i].Y, data.CurrentTitles[i].Value);
                    _cTitles.Add(_title);
                    // _map holds each tile's target position as [x, y], starting at its current
                    // cell; empty cells stay null.
                    _map[_title.X, _title.Y] = new int[] { _title.X, _title.Y };
                }
            }
            data.LastTitles = _pTitles.ToArray();
            int counter = 0;
            bool swapAxes;
            int xSize, ySize;
            int xMove, yMove;
            int xStartPosition, yStartPosition;
            int add;
            // Up and Down swap the axes (swapAxes): the outer loop walks columns and the inner
            // loop walks Y. Traversal starts at the wall the tiles move toward, and add is the
            // step toward that wall.
            switch (interaction)
            {
                case Interactions.Left:
                    swapAxes = false;
                    ySize = (int)data.Height;
                    xSize = (int)data.Witdh;
                    yMove = 1;
                    xMove = 1;
                    yStartPosition = 0;
                    xStartPosition = 0;
                    add = -1;
                    break;
                case Interactions.Right:
                    swapAxes = false;
                    ySize = (int)data.Height;
                    xSize = (int)data.Witdh;
                    yMove = 1;
                    xMove = -1;
                    yStartPosition = 0;
                    xStartPosition = xSize - 1;
                    add = 1;
                    break;
                case Interactions.Up:
                    swapAxes = true;
                    ySize = (int)data.Witdh;
                    xSize = (int)data.Height;
                    yMove = 1;
                    xMove = 1;
                    yStartPosition = 0;
                    xStartPosition = 0;
                    add = -1;
                    break;
                // Down, and any value outside the four named ones, takes this branch.
                default:
                    swapAxes = true;
                    ySize = (int)data.Witdh;
                    xSize = (int)data.Height;
                    yMove = 1;
                    xMove = -1;
                    yStartPosition = 0;
                    xStartPosition = xSize - 1;
                    add = 1;
                    break;
            }
            // Set when a tile slides or merges, so any change to the board allows a new tile.
            bool hasChanged = false;
            // Slides tiles without merging. counter adds add for every empty cell passed since the
            // wall, and each tile shifts by that amount along the move axis, at index _i of its
            // _map entry. For Left on the row [empty, 2, empty, 4], the 2 moves from x 1 to 0 and
            // the 4 from x 3 to 1.
            for (int i = yStartPosition; i < ySize && i >= 0; i += yMove)
            {
                // Each line is compacted on its own, so the gap count restarts at the wall.
                counter = 0;
                for (int ii = xStartPosition; ii < xSize && ii >= 0; ii += xMove)
                {
                    var _x = swapAxes ? i : ii;
                    var _y = swapAxes ? ii : i;
                    var _i = swapAxes ? 1 : 0;
                    if (_map[_x, _y] == null)
                    {
                        counter += add;
                    }
                    else
                    {
                        _map[_x, _y][_i] += counter;
                        if (counter != 0)
                        {
                            hasChanged = true;
                        }
                    }
                }
            }
            // Grid of the copied tiles at their slid positions; the merge pass below works on it.
            var _titles = new Title[data.Witdh, data.Height];
            for (int i = 0; i < _cTitles.Count; i++)
            {
                var _r = _map[_cTitles[i].X, _cTitles[i].Y];
                _cTitles[i].X = _r[0];
                _cTitles[i].Y = _r[1];
                _titles[_cTitles[i].X, _cTitles[i].Y] = _cTitles[i];
            }
            var _score = 0;
            // Merge pass: walking out from the wall, each tile is compared with its neighbour one
            // step further out. On a match the nearer tile gets value 0, and the farther one
            // doubles and moves one cell toward the wall together with every tile behind it up to
            // the first gap. Left on [2, 2, 2, 2] first gives [4, 2, 2, empty] and then [4, 4,
            // empty, empty], adding 8 to the score.
            for (int i = yStartPosition; i < ySize && i >= 0; i += yMove)
            {
                for (int ii = xStartPosition; ii < xSize && ii >= 0; ii += xMove)
                {
                    // The last cell of a line has no outer neighbour to compare with.
                    if (ii + xMove < xSize && ii + xMove >= 0)
                    {
                        var _x = swapAxes ? i : ii;
                        var _y = swapAxes ? ii : i;
                        var _x0 = swapAxes ? _x : _x + xMove;
                        var _y0 = swapAxes ? _y + xMove : _y;
                        if (_titles[_x, _y] != null && _titles[_x0, _y0] != null && _titles[_x, _y].Value == _titles[_x0, _y0].Value)
                        {
                            // The zeroed tile stays in _cTitles at its old cell, so the returned
                            // CurrentTitles still includes it with value 0; its grid slot is
                            // overwritten by the shift below.
                            _titles[_x, _y].Value = 0;
                            _titles[_x0, _y0].Value *= 2;
                            hasChanged = true;
                            _score += _titles[_x0, _y0].Value;
                            if (_titles[_x0, _y0].Value == 2048)
                            {
                                data.State |= GameStates.Win;
                            }
                            // A shifted tile's old grid slot is cleared only at the end of the
                            // line or when no tile follows it; otherwise the next iteration
                            // overwrites it. The end checks also keep iii + xMove inside the grid.
                            for (int iii = ii + xMove; iii < xSize && iii >= 0; iii += xMove)
                            {
                                if (swapAxes)
                                {
                                    if (_titles[_x, iii] != null)
                                    {
                                        _titles[_x, iii].Y += add;
                                        _titles[_x, iii - xMove] = _titles[_x, iii];
                                        if (iii == 0 || iii == xSize - 1 || _titles[_x, iii + xMove] == null)
                                        {
                                            _titles[_x, iii] = null;
                                        }
                                    }
                                    else
                                    {
                                        break;
                                    }
                                }
                                else
                                {
                                    if (_titles[iii, _y] != null)
                                    {
                                        _titles[iii, _y].X += add;
                                        _titles[iii - xMove, _y] = _titles[iii, _y];
                                        if (iii == 0 || iii == xSize - 1 || _titles[iii + xMove, _y] == null)
                                        {
                                            _titles[iii, _y] = null;
                                        }
                                    }
                                    else
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // After merging, the grid holds no zero-valued tiles, so null marks each free cell.
            var _emptyCells = new List<int[]>();
            for (int i = 0; i < data.Witdh; i++)
            {
                for (int ii = 0; ii < data.Height; ii++)
                {
                    if (_titles[i, ii] == null)
                    {
                        _emptyCells.Add(new int[] { i, ii });
                    }
                }
            }
            // A full board is lost only when no two horizontally or vertically adjacent tiles
            // share a value; a full board also gets no new tile.
            if (_emptyCells.Count == 0)
            {
                var _continue = true;
                for (var i = 0; i < data.Witdh; i++)
                {
                    for (var ii = 0; ii < data.Height; ii++)
                    {
                        if ((i + 1 < data.Witdh && _titles[i, ii].Value == _titles[i + 1, ii].Value) || (ii + 1 < data.Height && _titles[i, ii].Value == _titles[i, ii + 1].Value))
                        {
                            _continue = false;
                            break;
                        }
                    }
                }
                if (_continue)
                {
                    data.State |= GameStates.Lose;
                }
            }
            else if (hasChanged)
            {
                // A tile spawns only after a move that slid or merged something. Next(3) < 2 makes
                // it a 2 two times in three and a 4 otherwise, and it takes the next ID.
                var _index = GameLogic.RandGenerator.Next(_emptyCells.Count);
                _cTitles.Add(new Title(data.CurrentIndex++, _emptyCells[_index][0], _emptyCells[_index][1], GameLogic.RandGenerator.Next(3) < 2 ? 2 : 4));
            }
            data.CurrentTitles = _cTitles.ToArray();
            // The score grows by the sum of the values created by merges in this move.
            data.Score += _score;
            return data;
        }
    }
    /// <summary>
    /// One tile. Its ID stays the same across moves, so entries in LastTitles and CurrentTitles can
    /// be matched by it, and a Value of 0 marks a tile merged away in the last move.
    /// </summary>
    public class Title
    {
        public int ID;
        public int X;
        public int Y;
        public int Value;
        public Title(int id, int x, int y, int value)
        {
            ID = id;
            X = x;
            Y = y;
            Value = value;
        }
    }
}
