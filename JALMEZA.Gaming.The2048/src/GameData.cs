/*
 * Holds one 2048 board: its size, score, state, the next tile ID and two tile lists, the tiles
 * before the last move and the tiles after it. GameLogic creates and changes it through the
 * internal setters and CurrentIndex, while outside code can only read it. SerializedString writes
 * the whole object as seven newline-separated lines, and Deserialize reads that same layout back,
 * returning null when the text does not fit it.
 */
using System;
using System.Collections.Generic;
namespace JALMEZA.Gaming.The2048
{
    public class GameData
    {
        private uint width;
        private uint height;
        private int score;
        private Title[] lastTitles;
        private Title[] currentTitles;
        private GameStates state;
        /// <summary>
        /// Next tile ID to hand out; GameLogic takes it with CurrentIndex++ for every new tile, so
        /// IDs are unique and follow creation order.
        /// </summary>
        internal int CurrentIndex;

        public uint Witdh
        {
            get
            {
                return this.width;
            }
        }
        public uint Height
        {
            get
            {
                return this.height;
            }
        }
        public Title[] LastTitles
        {
            get
            {
                return this.lastTitles;
            }
            internal set
            {
                this.lastTitles = value;
            }
        }
        public Title[] CurrentTitles
        {
            get
            {
                return this.currentTitles;
            }
            internal set
            {
                this.currentTitles = value;
            }
        }
        public GameStates State
        {
            get
            {
                return this.state;
            }
            internal set
            {
                this.state = value;
            }
        }
        public int Score
        {
            get
            {
                return this.score;
            }
            internal set
            {
                this.score = value;
            }
        }

        /// <summary>
        /// A new board starts with score 0, state Continue and empty tile arrays rather than null
        /// ones, so the serializer and GameLogic can read Length without null checks.
        /// </summary>
        internal GameData(uint width, uint height)
        {
            this.width = width;
            this.height = height;
            this.score = 0;
            this.state = GameStates.Continue;
            this.lastTitles = new Title[0];
            this.currentTitles = new Title[0];
        }
        /// <summary>
        /// The layout is width, height, score, state as a byte, CurrentIndex, then one line of last
        /// tiles and one line of current tiles, each tile written as ID,X,Y,Value and separated by
        /// a pipe.
        /// </summary>
        public string SerializedString
        {
            get
            {
                var _str = "";
                _str += this.width + "\n";
                _str += this.height + "\n";
                _str += this.score + "\n";
                _str += (byte)this.state + "\n";
                _str += this.CurrentIndex + "\n";
                if (this.lastTitles.Length > 0)
                {
                    for (var i = 0; i < this.lastTitles.Length; i++)
                    {
                        _str += this.lastTitles[i].ID + "," + this.lastTitles[i].X + "," + this.lastTitles[i].Y + "," + this.lastTitles[i].Value + "|";
                    }
                    // Drops the pipe after the final tile and ends the line.
                    _str = _str.Substring(0, _str.Length - 1) + "\n";
                }
                else
                {
                    // With no last tiles the line stays empty, which Deserialize reads back as
                    // zero tiles.
                    _str += "\n";
                }
                if (this.currentTitles.Length > 0)
                {
                    for (var i = 0; i < this.currentTitles.Length; i++)
                    {
                        _str += this.currentTitles[i].ID + "," + this.currentTitles[i].X + "," + this.currentTitles[i].Y + "," + this.currentTitles[i].Value + "|";
                    }
                }
                else
                {
                    _str += "\n";
                }
                // The last character is either the pipe after the final current tile or, with no
                // current tiles, the extra newline. So two empty lists end the text with two
                // newlines, and every case splits into exactly seven lines.
                _str = _str.Substring(0, _str.Length - 1);
                return _str;
            }
        }

        public static GameData Deserialize(string data)
        {
            // Empty entries are kept, so an empty tile line still counts toward the seven lines
            // that SerializedString produces.
            var _parts = data.Split(new string[] {"\n"}, StringSplitOptions.None);
            if (_parts.Length != 7)
            {
                return null;
            }
            // Only FormatException is caught; a number outside its type's range throws
            // OverflowException, which reaches the caller.
            try
            {
                var _w = uint.Parse(_parts[0]);
                var _h = uint.Parse(_parts[1]);
                var _game = new GameData(_w, _h);
                _game.score = int.Parse(_parts[2]);
                // The byte is cast directly, so the values 0 to 3 map to Continue, Lose, Win and
                // Over.
                _game.state = (GameStates)byte.Parse(_parts[3]);
                _game.CurrentIndex = int.Parse(_parts[4]);
                var _titles = new List<Title>();
                // RemoveEmptyEntries turns an empty line into zero tiles. Every other entry must
                // have exactly four comma fields, or the whole result is null.
                var _titleTexts = _parts[5].Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
                for (var i = 0; i < _titleTexts.Length; i++)
                {
                    var _fields = _titleTexts[i].Split(new string[] { "," }, StringSplitOptions.None);
                    if (_fields.Length != 4)
                    {
                        return null;
                    }
                    _titles.Add(new Title(int.Parse(_fields[0]), int.Parse(_fields[1]), int.Parse(_fields[2]), int.Parse(_fields[3])));
                }
                // ToArray copies the list, so clearing it below for the current tiles leaves
                // lastTitles intact.
                _game.lastTitles = _titles.ToArray();
                _titleTexts = _parts[6].Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
                _titles.Clear();
                for (var i = 0; i < _titleTexts.Length; i++)
                {
                    var _fields = _titleTexts[i].Split(new string[] { "," }, StringSplitOptions.None);
                    if (_fields.Length != 4)
                    {
                        return null;
                    }
                    _titles.Add(new Title(int.Parse(_fields[0]), int.Parse(_fields[1]), int.Parse(_fields[2]), int.Parse(_fields[3])));
                }
                _game.currentTitles = _titles.ToArray();
                return _game;
            }
            catch (FormatException)
            {
                return null;
            }
        }

        private GameData()
        {
        }
    }
}
