/*
 * Holds a points leaderboard in memory and loads or saves it as one binary file in a storage
 * container. Initialize replaces the list, then reads a count followed by that many entries. Each
 * entry goes through AddUser, so duplicate gamertags collapse and the size cap holds while
 * loading. Write stores the count and the entries in list order. Each entry is stored as gamertag,
 * tick count, wins, losses and points; isLocal is not saved.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework.Storage;

namespace AvatarFighter
{
    public struct MyLeaderboardEntry
    {
        public string gamertag;
        public DateTime when;
        public bool isLocal;
        public int wins, losses, points;

        public static MyLeaderboardEntry Empty = new MyLeaderboardEntry { gamertag = "", when = DateTime.MinValue };

        public static MyLeaderboardEntry Read(BinaryReader r)
        {
            MyLeaderboardEntry e = new MyLeaderboardEntry();
            e.gamertag = r.ReadString();
            // Only ticks are stored, so the value comes back with an unspecified DateTimeKind.
            e.when = new DateTime(r.ReadInt64());
            e.wins = r.ReadInt32();
            e.losses = r.ReadInt32();
            e.points = r.ReadInt32();
            return e;
        }

        public void Write(BinaryWriter w)
        {
            // A null gamertag is written as an empty string.
            w.Write(gamertag ?? "");
            w.Write(when.Ticks);
            w.Write(wins);
            w.Write(losses);
            w.Write(points);
        }
    }

    public static class Leaderboards
    {
        const string FILE = "leaderboard.dat";
        const int MAX = 200;
        public static List<MyLeaderboardEntry> List = new List<MyLeaderboardEntry>();

        public static void Initialize(StorageContainer container)
        {
            List = new List<MyLeaderboardEntry>();
            try
            {
                // A missing container or file leaves the list empty; a read error is logged and
                // keeps the entries already added.
                if (container != null && container.FileExists(FILE))
                    using (BinaryReader br = new BinaryReader(container.OpenFile(FILE, FileMode.Open)))
                    {
                        int n = br.ReadInt32();
                        for (int i = 0; i < n; i++)
                            AddUser(MyLeaderboardEntry.Read(br));
                    }
            }
            catch (Exception e)
            {
                Game1.Log("error reading leaderboard " + e.Message);
            }
        }

        public static void AddUser(MyLeaderboardEntry entry)
        {
            // An entry with the same gamertag is replaced in place rather than added.
            int i = List.FindIndex(e => e.gamertag == entry.gamertag);
            if (i >= 0)
                List[i] = entry;
            else
                List.Add(entry);
            // Going one over MAX sorts the list by points, highest first, and drops the last
            // entry. So adding a 201st entry removes whichever has the fewest points, which may be
            // the new one.
            if (List.Count > MAX)
            {
                ResetCachedList();
                List.RemoveAt(List.Count - 1);
            }
        }

        public static void Write(StorageContainer container)
        {
            try
            {
                using (BinaryWriter bw = new BinaryWriter(container.CreateFile(FILE)))
                {
                    bw.Write(List.Count);
                    foreach (MyLeaderboardEntry e in List)
                        e.Write(bw);
                }
            }
            catch (Exception e)
            {
                Game1.Log("error writing leaderboard " + e.Message);
            }
        }

        public static void ResetCachedList()
        {
            List.Sort((a, b) => b.points.CompareTo(a.points));
        }
    }
}
