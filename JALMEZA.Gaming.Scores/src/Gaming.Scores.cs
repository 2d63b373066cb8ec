/*
 * Keeps a leaderboard in two places: a ranked list of local scores saved to PlayerPrefs, and a
 * remote score service reached by HTTP POST. Initialise must succeed first, since it sets the app
 * ID and loads the saved list; every remote call checks the Initialised flag and returns an empty
 * or zero result without it. Each remote call builds a dictionary of form fields, which
 * GenerateEncodedData turns into a URL-encoded body and RequestHttp posts, and then parses the
 * service's line-based reply. The Async variants run the same blocking calls on a new thread and
 * pass their results to the OnSubmitted, OnRequested or OnRanked events.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading;

using UnityEngine;

namespace JALMEZA.Gaming{
    public static class Scores{
        #region Handlers
        [Flags]
        public enum RecordIDTypes:uint {
            DeviceID = 1,
            FacebookID = 2,
            GoogleID = 4,
            TwitterID = 8,
            All = DeviceID | FacebookID | GoogleID | TwitterID
        }

        [Flags]
        public enum OrderTypes:byte{
            Highest = 0,
            Lowest =1
        }
        #endregion

        #region Data types
        /// <summary>
        /// Pairs an identifier with the kind of account it belongs to; the two are sent as
        /// "type|value", e.g. "2|12345" for a Facebook ID.
        /// </summary>
        public struct RecordID {
            /// <summary>
            /// The value
            /// </summary>
            public string Value;
            /// <summary>
            /// The type
            /// </summary>
            public RecordIDTypes Type;

            public RecordID (string value, RecordIDTypes type) {
                Value = value;
                Type = type;
            }

            /// <summary>
            /// Create IDs from facebook GraphUser.score data (use <para>me/scores</para> from Facebook's Graph API)
            /// </summary>
            /// <param name="data">
            /// Facebook.GraphUser.scores
            /// </param>
            /// <returns>
            /// The from facebook data.
            /// </returns>
            public static RecordID[] FromFacebookData(object data){
                // IDs collected before a cast fails or an entry lacks an id are still returned, and
                // data that is not a list gives an empty array.
                List<RecordID> id = new List<RecordID>();
                try {
                    List<object> list = (List<object>)data;
                    for (int i = 0; i < list.Count; i++) {
                        Dictionary<string, object> dict = (Dictionary<string, object>)list[i];
                        id.Add(new RecordID((string)dict["id"], RecordIDTypes.FacebookID));
                    }
                }
                catch(InvalidCastException){
                }
                catch(IndexOutOfRangeException){
                }
                catch(KeyNotFoundException){
                }

                return id.ToArray();
            }
        }

        /// <summary>
        /// Rank is the dense rank within the list the record came from: equal scores share a rank.
        /// </summary>
        public class Record{
            public string Nickname;
            public uint Score;

            public RecordID ID;
            public DateTime Time;
            public uint Rank;
        }

        /// <summary>
        /// Successed is true when the service answered "1" for this ID.
        /// </summary>
        public struct SubmitResult{
            public RecordID ID;
            public bool Successed;
        }

        /// <summary>
        /// Scores submision callback
        /// </summary>
        /// <param name='Results'>
        /// Result of the submission for each ID
        /// </param>
        public delegate void ScoreSubmitedHandler(SubmitResult[] Results);

        /// <summary>
        /// Scores request callback
        /// </summary>
        /// <param name='Results'>
        /// Array containing the results
        /// </param>
        public delegate void ScoreRequestedHandler(Record[] Results);

        /// <summary>
        /// Score ranked hanlder.
        /// </summary>
        /// <param name='Score'>
        /// Score.
        /// </param>
        /// <param name='Rank'>
        /// Rank.
        /// </param>
        public delegate void ScoreRankedHanlder(uint Score, uint Rank);
        #endregion

        #region Properties
        static string AppID = string.Empty;
        /// <summary>
        /// Read once, when the class is first used; Initialise fails if it is null or empty.
        /// </summary>
        static string DeviceID = SystemInfo.deviceUniqueIdentifier;

        static List<Record> localScores = new List<Record>();
        /// <summary>
        /// Changed by Initialise and again by the value stored with the saved scores.
        /// </summary>
        static uint MaximumNumberOfLocalRecord = 10;

        /// <summary>
        /// Rank stays at MaximumNumberOfLocalRecord + 1 if the record did not make it into the
        /// local list.
        /// </summary>
        static Record lastSubmittedRecord = null;

        static public event ScoreSubmitedHandler OnSubmitted;
        static public event ScoreRequestedHandler OnRequested;
        static public event ScoreRankedHanlder OnRanked;

        /// <summary>
        /// Gate for every remote call except RequestRankASync, which reaches the gate inside
        /// RequestRank.
        /// </summary>
        static bool Initialised = false;

        static string URI = "http://leaderboard.example/services/scores.php";
        #endregion

        #region Private methods
        static string SerializedLocalScores {
            get {
                // Layout: the limit, then each record as nickname, score, time and rank on four
                // lines, with blocks split by a blank line; e.g. limit 10 and one record gives
                // "10\n\nbob\n120\n<time>\n1\n\n".
                string serialized = MaximumNumberOfLocalRecord + "\n\n";
                
                lock (localScores) {
                    for (int i = 0; i < localScores.Count; i++) {
                        serialized += localScores[i].Nickname + "\n" + localScores[i].Score + "\n" + localScores[i].Time + "\n" + localScores[i].Rank + "\n\n";
                    }
                }

                return serialized;
            }
            set {
                // Splitting "10\n\nbob\n120\n<time>\n1\n\n" gives ["10", "bob\n120\n<time>\n1"]:
                // the limit first, then one four-line block per record.
                string[] parsedString = value.Split(new string[] {"\n\n"}, StringSplitOptions.RemoveEmptyEntries);

                lock(localScores){
                    try {
                        MaximumNumberOfLocalRecord = uint.Parse(parsedString[0]);
                    }
                    catch (FormatException) {
                        // An unreadable limit leaves the current list untouched.
                        return;
                    }

                    localScores.Clear();
                    // IDs are not stored, so every loaded record is given this device's ID.
                    RecordID id = new RecordID(DeviceID, RecordIDTypes.DeviceID);
                    for(int i=1; i<parsedString.Length; i++){
                        string[] records = parsedString[i].Split(new string[] {"\n"}, StringSplitOptions.None);
                        if (records.Length != 4) {
                            // Records parsed before a malformed block stay in the list; the rest
                            // are dropped.
                            return;
                        }
                        else{
                            try {
                                Record r = new Record();
                                r.ID = id;
                                r.Nickname = records[0];
                                r.Score = uint.Parse(records[1]);
                                r.Time = DateTime.Parse(records[2]);
                                r.Rank = uint.Parse(records[3]);

                                localScores.Add(r);
                            }
                            catch(FormatException){
                                return;
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region Public methods

        #region Initialise
        public static void Initialise (string AppID, uint MaxLocalRecord = 10) {
            if (AppID != null) {
                Scores.AppID = AppID;
            }

            // Passing null keeps an earlier AppID, while an empty string clears it and leaves the
            // class uninitialised.
            Initialised = Scores.AppID != null && Scores.AppID != string.Empty && DeviceID != null && DeviceID != string.Empty;

            if (Initialised) {
                MaximumNumberOfLocalRecord = MaxLocalRecord;

                // Stops WebClient from sending an "Expect: 100-continue" header and waiting for
                // the server's interim reply before posting the body.
                ServicePointManager.Expect100Continue = false;

                string localScores = PlayerPrefs.GetString("JALMEZA.Gamming.Scores.LocalScores");
                // The saved string also carries its own limit, which replaces the MaxLocalRecord
                // value set just above.
                if (!string.IsNullOrEmpty(localScores))
                    SerializedLocalScores = localScores;
            }
        }
        #endregion

        #region Submit Methods
        public static Record[] LocalScores {
            get {
                Record[] arr;
                lock (localScores) {
                    // A new array, so callers can iterate without holding the lock; the Record
                    // objects in it are shared with the list.
                    arr = localScores.ToArray();
                }
                return arr;
            }
        }

        public static Record LastSubmittedRecord{
            get{
                return lastSubmittedRecord;
            }
        }

        /// <summary>
        /// Inserts the score into the list, kept in descending order, trims it to the limit,
        /// re-ranks every entry and saves the list.
        /// </summary>
        public static void SubmitLocalScore(string Nickname, uint Score){
            lastSubmittedRecord = new Record();
            lastSubmittedRecord.ID = new RecordID(DeviceID, RecordIDTypes.DeviceID);
            lastSubmittedRecord.Nickname = Nickname;
            lastSubmittedRecord.Score = Score;
            lastSubmittedRecord.Time = DateTime.Now;
            lastSubmittedRecord.Rank = MaximumNumberOfLocalRecord + 1;

            lock(localScores){
                    // Inserts before the first strictly lower score, so a tie goes after the
                    // existing equal scores.
                    for (int i=0; i<localScores.Count; i++) {
                        if (localScores[i].Score < Score) {
                            localScores.Insert(i, lastSubmittedRecord);
                            break;
                        }
                    }

                    if (!localScores.Contains(lastSubmittedRecord))
                        localScores.Add(lastSubmittedRecord);
                    
                    // Adding one record can raise the count by one, so one removal at the end
                    // drops the lowest score; if that was the new record, it keeps its out-of-list
                    // rank.
                    if (localScores.Count > MaximumNumberOfLocalRecord) {
                        localScores.RemoveAt(localScores.Count-1);
                    }

                    // Dense ranking over the sorted list: the rank rises by one only when the
                    // score drops, so scores 50, 50, 30 get ranks 1, 1, 2.
                    uint rank = 1;
                    Score = localScores[0].Score;
                    for (int i=0; i<localScores.Count; i++) {
                        if (localScores[i].Score < Score) {
                            rank ++;
                            Score = localScores[i].Score;

                        }
                        
                        localScores[i].Rank = rank;
                    }
                }

            // Saved on every call so the list survives restarts; Initialise reads it back from the
            // same key.
            PlayerPrefs.SetString("JALMEZA.Gamming.Scores.LocalScores", SerializedLocalScores);
        }

        /// <summary>
        /// Send the scores
        /// </summary>
        /// <param name="Nickname">
        /// Nickname.
        /// </param>
        /// <param name="Score">
        /// Score.
        /// </param>
        /// <returns>
        /// The result of the submission for this device
        /// </returns>
        public static SubmitResult Submit(string Nickname, uint Score){
            try {
                // With no extra IDs the reply normally holds just the device's result; an
                // uninitialised class, a failed request or an empty reply gives an empty array,
                // and indexing it throws, which the catch turns into a failed device result.
                return Submit(Nickname, Score, new RecordID[0])[0];
            }
            catch(IndexOutOfRangeException){
                return new SubmitResult(){
                    ID = new RecordID(DeviceID, RecordIDTypes.DeviceID),
                    Successed = false
                };
            }
        }

        public static SubmitResult[] Submit(string Nickname, uint Score, RecordID[] IDs){
            if (!Initialised)
                return new SubmitResult[0];

            Dictionary<string, object> data = new Dictionary<string, object>();
            data["nickname"] = Nickname;
            data["score"] = Score;
            data["cmd"] = "send";
            // The device ID always comes first, followed by each extra ID, as comma-separated
            // "type|value" pairs, e.g. "1|dev,2|fb".
            string IDsStr = (byte)RecordIDTypes.DeviceID+"|"+DeviceID;
            for (int i=0; i<IDs.Length; i++) {
                IDsStr += ","+(byte)IDs[i].Type+"|"+IDs[i].Value;
            }
            data["IDs"] = IDsStr;

            string rawResult = RequestHttp(data);
            if (rawResult == null) {
                return new SubmitResult[0];
            }

            // Each reply line is "type|flag|value", e.g. "1|1|dev"; lines with another field
            // count, such as a value that contains "|", are skipped.
            string[] lines = rawResult.Split(new string[] {"\n"}, StringSplitOptions.RemoveEmptyEntries);
            List<SubmitResult> results = new List<SubmitResult>();

            for (int i=0; i<lines.Length; i++) {
                string[] fields = lines[i].Split(new string[] {"|"}, StringSplitOptions.None);
                if (fields.Length == 3) {
                    try {
                        SubmitResult sr = new SubmitResult();
                        // Lines with a non-numeric type are dropped by the FormatException catch
                        // below.
                        sr.ID = new RecordID(fields[2], (RecordIDTypes)byte.Parse(fields[0]));
                        sr.Successed = fields[1] == "1";
                        results.Add(sr);
                    }
                    catch(FormatException){
                    }
                }
            }
            
            return results.ToArray();
        }

        public static void SubmitAsync(string Nickname, uint Score){
            SubmitAsync(Nickname, Score, new RecordID[0]);
        }

        /// <summary>
        /// One new thread per call; the array's order must match the unpacking in
        /// SubmitASyncThread.
        /// </summary>
        public static void SubmitAsync(string Nickname, uint Score, RecordID[] IDs){
            Thread t = new Thread(SubmitASyncThread);
            t.Start(new object[] {Nickname, Score, IDs});
        }
        #endregion

        #region Request methods
        public static Record[] RequestByID(RecordID[] IDs, uint NoOfRecords=10, OrderTypes Sort=OrderTypes.Highest){
            if (!Initialised)
                return new Record[0];

            if (IDs == null)
                return new Record[0];

            Dictionary<string, object> data = new Dictionary<string, object>();
            data["NOR"] = NoOfRecords;
            data["sort"] = (byte)Sort;
            // Each pair is prefixed with a comma and the first is then stripped, e.g. ",2|a,4|b"
            // becomes "2|a,4|b"; no IDs sends an empty field.
            string idsStr = "";
            for (int i=0; i<IDs.Length; i++) {
                idsStr += "," + (byte)IDs[i].Type + "|" + IDs[i].Value;
            }
            if (idsStr.Length > 1) {
                idsStr = idsStr.Substring(1);
            }
            data["IDs"] = idsStr;

            return Request(data);
        }

        public static Record[] RequestByType(RecordIDTypes TypeFlag, uint NoOfRecords=10, OrderTypes Sort=OrderTypes.Highest){
            if (!Initialised)
                return new Record[0];

            Dictionary<string, object> data = new Dictionary<string, object>();
            data["NOR"] = NoOfRecords;
            data["sort"] = (byte)Sort;
            // The combined flags select which kinds of ID to return; All sends 15.
            data["types"] = (byte)TypeFlag;

            return Request(data);
        }

        /// <summary>
        /// Returns 0 when uninitialised, when the request fails or when the reply is not a number,
        /// so 0 means no rank.
        /// </summary>
        public static uint RequestRank(uint Score, OrderTypes Sort=OrderTypes.Highest){
            if (!Initialised)
                return 0;

            Dictionary<string, object> data = new Dictionary<string, object>();
            data["score"] = Score;
            data["cmd"] = "rank";
            data["sort"] = (byte)Sort;
            
            string rank = RequestHttp(data);
            if (rank == null) {
                return 0;
            }
            
            try {
                // uint.Parse's default style allows surrounding whitespace, so a trailing newline
                // in the reply still parses.
                return uint.Parse(rank);
            }
            catch(FormatException){
                return 0;
            }
        }

        public static void RequestByIDAsync(RecordID[] IDs, uint NoOfRecords=10, OrderTypes Sort=OrderTypes.Highest){
            // Returns without raising OnRequested, so a handler waiting on the event gets no call.
            if (!Initialised)
                return;

            if (IDs == null)
                return;

            Dictionary<string, object> data = new Dictionary<string, object>();
            data["NOR"] = NoOfRecords;
            data["sort"] = (byte)Sort;
            string idsStr = "";
            for (int i=0; i<IDs.Length; i++) {
                idsStr += "," + (byte)IDs[i].Type + "|" + IDs[i].Value;
            }
            if (idsStr.Length > 1) {
                idsStr = idsStr.Substring(1);
            }
            data["IDs"] = idsStr;
            
            Thread t = new Thread(RequestASyncThread);
            t.Start(data);
        }

        public static void RequestByTypeASync(RecordIDTypes TypeFlag, uint NoOfRecords=10, OrderTypes Sort=OrderTypes.Highest){
            if (!Initialised)
                return;

            Dictionary<string, object> data = new Dictionary<string, object>();
            data["NOR"] = NoOfRecords;
            data["sort"] = (byte)Sort;
            data["types"] = (byte)TypeFlag;

            Thread t = new Thread(RequestASyncThread);
            t.Start(data);
        }

        /// <summary>
        /// Has no Initialised check of its own; when uninitialised, RequestRank returns 0 and
        /// OnRanked still fires with rank 0.
        /// </summary>
        public static void RequestRankASync(uint Score, OrderTypes Sort=OrderTypes.Highest){
            Thread t = new Thread(RequestRankASyncThread);
            t.Start(new object[] {Score, Sort});
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Runs on the worker thread, so the OnSubmitted handlers run there too, not on the
        /// caller's thread.
        /// </summary>
        static void SubmitASyncThread(object data){
            object[] parameters = (object[])data;

            SubmitResult[] results = Submit(
                (string)parameters[0],
                (uint)parameters[1],
                (RecordID[])parameters[2]
            );

            if (OnSubmitted != null) {
                OnSubmitted(results);
            }
        }

        /// <summary>
        /// Handlers get an empty array when the request fails, just as with an empty leaderboard.
        /// </summary>
        static void RequestASyncThread(object data){
            Record[] results = Request((Dictionary<string, object>)data);

            if (OnRequested != null) {
                OnRequested(results);
            }
        }

        static void RequestRankASyncThread(object data){
            object[] parameters = (object[])data;
            uint score = (uint)parameters[0];
            OrderTypes order = (OrderTypes)parameters[1];

            uint rank = RequestRank(score, order);

            if (OnRanked != null) {
                OnRanked(score, rank);
            }
        }

        /// <summary>
        /// Builds "appID=...&amp;key=value&amp;..." with every key and value URL-escaped; values
        /// are turned into text with ToString.
        /// </summary>
        static string GenerateEncodedData(Dictionary<string, object> data){
            string parameter = "appID=" + WWW.EscapeURL(AppID);

            foreach (KeyValuePair<string, object> pair in data) {
                parameter += "&" + WWW.EscapeURL(pair.Key) + "=" + WWW.EscapeURL(pair.Value.ToString());
            }

            return parameter;
        }

        static string RequestHttp(Dictionary<string, object> data){
            // ASCII is enough because URL escaping leaves only ASCII characters in the body.
            byte[] encodedForm = Encoding.ASCII.GetBytes(GenerateEncodedData(data));
            // .NET's WebClient, unlike the engine's WWW, can be used from the async methods' worker
            // threads. It blocks the calling thread until the request finishes; a failed request
            // gives null.
            using (WebClient request = new WebClient()) {
                request.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                try {
                    return Encoding.UTF8.GetString(request.UploadData(URI, encodedForm));
                }
                catch(WebException){
                    return null;
                }
            }
        }

        static Record[] Request(Dictionary<string, object> data){
            // Overwrites any cmd field, so all record queries share this one command and differ
            // only in their other fields.
            data["cmd"] = "request";

            List<Record> records = new List<Record>();
            string result = RequestHttp(data);
            if (result != null) {
                // Each line holds six "&"-separated fields: nickname, score, ID value, ID type,
                // time and rank; the text fields are URL-escaped so they cannot contain "&". Lines
                // with another field count, such as a trailing empty line, are skipped.
                foreach (string s in result.Split(new string[] {"\n"}, StringSplitOptions.None)) {
                    string[] fields = s.Split(new string[] {"&"}, StringSplitOptions.None);
                    if (fields.Length == 6) {
                        try {
                            Record r = new Record();
                            r.Nickname = WWW.UnEscapeURL(fields[0]);
                            r.Score = uint.Parse(fields[1]);
                            r.ID = new RecordID(WWW.UnEscapeURL(fields[2]), (RecordIDTypes)byte.Parse(fields[3]));
                            r.Time = DateTime.Parse(WWW.UnEscapeURL(fields[4]));
                            r.Rank = uint.Parse(fields[5]);

                            records.Add(r);
                        }
                        catch(FormatException){
                        }
                    }
                }
            }

            return records.ToArray();
        }
        #endregion
    }
}
#endregion
