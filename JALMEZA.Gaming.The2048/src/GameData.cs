using System;
using System.Collections.Generic;
namespace JALMEZA.Gaming.The2048
{
    /// <summary>
    /// Holds one game: board size, score, state, the tiles before the last move and the tiles after
    /// it, and the next tile ID to hand out. SubmitInteraction changes the instance in place.
    /// </summary>
    public class GameData
    {
        private uint w;
        private uint h;
        private int s;
        private Title[] tl;
        private Title[] tc;
        private GameStates st;
        /// <summary>
        /// This is the next ID to give a new tile. It rises with each tile created and is saved so
        /// restored games keep IDs unique.
        /// </summary>
        internal int CurrentIndex;

        public uint Witdh
        {
            get
            {
                return this.w;
            }
        }
        public uint Height
        {
            get
            {
                return this.h;
            }
        }
        public Title[] LastTitles
        {
            get
            {
                return this.tl;
            }
            internal set
            {
                this.tl = value;
            }
        }
        public Title[] CurrentTitles
        {
            get
            {
                return this.tc;
            }
            internal set
            {
                this.tc = value;
            }
        }
        public GameStates State
        {
            get
            {
                return this.st;
            }
            internal set
            {
                this.st = value;
            }
        }
        public int Score
        {
            get
            {
                return this.s;
            }
            internal set
            {
                this.s = value;
            }
        }

        internal GameData(uint width, uint height)
        {
            this.w = width;
            this.h = height;
            this.s = 0;
            this.st = GameStates.Continue;
            this.tl = new Title[0];
            this.tc = new Title[0];
        }
        /// <summary>
        /// Writes exactly seven lines: width, height, score, state as a byte, CurrentIndex, last
        /// tiles and current tiles. Each tile is "ID,X,Y,Value", and tiles are joined by "|". An
        /// empty tile list gives an empty line.
        /// </summary>
        public string SerializedString
        {
            get
            {
                var _str = "";
                _str += this.w + "\n";
                _str += this.h + "\n";
                _str += this.s + "\n";
                _str += (byte)this.st + "\n";
                _str += this.CurrentIndex + "\n";
                if (this.tl.Length > 0)
                {
                    for (var i = 0; i < this.tl.Length; i++)
                    {
                        _str += this.tl[i].ID + "," + this.tl[i].X + "," + this.tl[i].Y + "," + this.tl[i].Value + "|";
                    }
                    // Drops the trailing "|" and ends the line, so the current-tiles line follows.
                    _str = _str.Substring(0, _str.Length - 1) + "\n";
                }
                else
                {
                    _str += "\n";
                }
                if (this.tc.Length > 0)
                {
                    for (var i = 0; i < this.tc.Length; i++)
                    {
                        _str += this.tc[i].ID + "," + this.tc[i].X + "," + this.tc[i].Y + "," + this.tc[i].Value + "|";
                    }
                }
                else
                {
                    _str += "\n";
                }
                // Removes the last character. With tiles this is the trailing "|". With no tiles
                // it is the "\n" just added, which leaves the seventh line empty and keeps the
                // count at seven.
                _str = _str.Substring(0, _str.Length - 1);
                return _str;
            }
        }

        /// <summary>
        /// Returns null when there are not exactly seven lines, when a tile does not have exactly
        /// four fields, or when parsing throws FormatException.
        /// </summary>
        public static GameData Deserialize(string data)
        {
            var _data = data;
            var _parts = _data.Split(new string[] {"\n"}, StringSplitOptions.None);
            if (_parts.Length != 7)
            {
                return null;
            }
            try
            {
                var _w = uint.Parse(_parts[0]);
                var _h = uint.Parse(_parts[1]);
                var _r = new GameData(_w, _h);
                _r.s = int.Parse(_parts[2]);
                _r.st = (GameStates)byte.Parse(_parts[3]);
                _r.CurrentIndex = int.Parse(_parts[4]);
                var _l = new List<Title>();
                // RemoveEmptyEntries lets an empty tile line load as no tiles.
                var _sps = _parts[5].Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
                for (var i = 0; i < _sps.Length; i++)
                {
                    var _sp = _sps[i].Split(new string[] { "," }, StringSplitOptions.None);
                    if (_sp.Length != 4)
                    {
                        return null;
                    }
                    _l.Add(new Title(int.Parse(_sp[0]), int.Parse(_sp[1]), int.Parse(_sp[2]), int.Parse(_sp[3])));
                }
                _r.tl = _l.ToArray();
                _sps = _parts[6].Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
                _l.Clear();
                for (var i = 0; i < _sps.Length; i++)
                {
                    var _sp = _sps[i].Split(new string[] { "," }, StringSplitOptions.None);
                    if (_sp.Length != 4)
                    {
                        return null;
                    }
                    _l.Add(new Title(int.Parse(_sp[0]), int.Parse(_sp[1]), int.Parse(_sp[2]), int.Parse(_sp[3])));
                }
                _r.tc = _l.ToArray();
                return _r;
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
