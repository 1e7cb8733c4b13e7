// Stand-in for UNet's matchmaker (UnityEngine.Networking.Match): kept on this machine as a folder
// with one file per match (name, host address, port, listed flag), so the processes here share it.
// Answers arrive on the next frame, as a web service's answers arrive later.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine.Networking.Types;

namespace UnityEngine.Networking.Types
{
    public enum NetworkID : ulong { Invalid = ulong.MaxValue }
}

namespace UnityEngine.Networking.Match
{
    public class MatchInfo
    {
        internal MatchInfo(NetworkID networkId, string address, int port)
        {
            this.networkId = networkId;
            this.address = address;
            this.port = port;
        }

        public NetworkID networkId { get; }
        public string address { get; }
        public int port { get; }

        public override string ToString() => $"{networkId} {address}:{port}";
    }

    public class MatchInfoSnapshot
    {
        internal MatchInfoSnapshot(NetworkID networkId, string name)
        {
            this.networkId = networkId;
            this.name = name;
        }

        public NetworkID networkId { get; }
        public string name { get; }
    }

    public class NetworkMatch : MonoBehaviour
    {
        public delegate void BasicResponseDelegate(bool success, string extendedInfo);
        public delegate void DataResponseDelegate<T>(bool success, string extendedInfo, T responseData);

        private sealed record Entry(NetworkID Id, string Name, string Address, int Port, bool Listed);

        /// <summary>The matchmaker's folder, shared by the processes on this machine (a setting of the host).</summary>
        public static string registryFolder { get; set; } = Path.Combine(Path.GetTempPath(), "unet-matchmaker");

        /// <summary>The match is reached at the given public address, else at the manager's networkAddress, and its networkPort.</summary>
        public Coroutine CreateMatch(string matchName, uint matchSize, bool matchAdvertise, string matchPassword, string publicClientAddress,
            string privateClientAddress, int eloScoreForMatch, int requestDomain, DataResponseDelegate<MatchInfo> callback)
        {
            // matchSize, matchPassword, privateClientAddress, eloScoreForMatch and requestDomain
            // are ignored here, while the real matchmaker keeps the password that joiners must
            // then give.
            var manager = GetComponent<NetworkManager>();
            if (manager == null) manager = NetworkManager.singleton;
            var address = string.IsNullOrEmpty(publicClientAddress) ? manager.networkAddress : publicClientAddress;
            NetworkID id;
            // The id is drawn here at random and retried while a file for it exists; in the real
            // matchmaker the web service assigns it.
            do id = (NetworkID)(ulong)System.Random.Shared.NextInt64(1, long.MaxValue);
            while (File.Exists(PathOf(id)));
            var entry = new Entry(id, matchName, address, manager.networkPort, matchAdvertise);
            var error = Save(entry);
            return Reply(() => callback(error == null, error ?? "", error == null ? new MatchInfo(id, address, entry.Port) : null));
        }

        public Coroutine JoinMatch(NetworkID netId, string matchPassword, string publicClientAddress, string privateClientAddress,
            int eloScoreForClient, int requestDomain, DataResponseDelegate<MatchInfo> callback)
        {
            // matchPassword is not checked here, unlike the real matchmaker, which refuses a join
            // to a password-protected match without the right password.
            var entry = Load(PathOf(netId));
            return Reply(() => callback(entry != null, entry == null ? "Match not found" : "", entry == null ? null : new MatchInfo(entry.Id, entry.Address, entry.Port)));
        }

        /// <summary>Listed matches whose name contains the filter, ordered by name, one page.</summary>
        public Coroutine ListMatches(int startPageNumber, int resultPageSize, string matchNameFilter, bool filterOutPrivateMatchesFromResults,
            int eloScoreTarget, int requestDomain, DataResponseDelegate<List<MatchInfoSnapshot>> callback)
        {
            var files = Directory.Exists(registryFolder) ? Directory.GetFiles(registryFolder, "*.match") : new string[0];
            // filterOutPrivateMatchesFromResults and eloScoreTarget are ignored here; the real
            // matchmaker can leave password-protected matches out of the list.
            var matches = files.Select(Load).Where(m => m != null && m.Listed && m.Name.Contains(matchNameFilter ?? ""))
                .OrderBy(m => m.Name).Skip(startPageNumber * resultPageSize).Take(resultPageSize)
                .Select(m => new MatchInfoSnapshot(m.Id, m.Name)).ToList();
            return Reply(() => callback(true, "", matches));
        }

        public Coroutine SetMatchAttributes(NetworkID networkId, bool isListed, int requestDomain, BasicResponseDelegate callback)
        {
            var entry = Load(PathOf(networkId));
            var error = entry == null ? "Match not found" : Save(entry with { Listed = isListed });
            return Reply(() => callback(error == null, error ?? ""));
        }

        /// <summary>The match ends with its host's server.</summary>
        internal void Remove(NetworkID networkId)
        {
            try { File.Delete(PathOf(networkId)); }
            catch (IOException) { }
        }

        private static string PathOf(NetworkID id) => Path.Combine(registryFolder, $"{(ulong)id}.match");

        private static Entry Load(string path)
        {
            try
            {
                var lines = File.ReadAllLines(path);
                return new Entry((NetworkID)ulong.Parse(Path.GetFileNameWithoutExtension(path)), lines[0], lines[1], int.Parse(lines[2]), bool.Parse(lines[3]));
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is FormatException || e is IndexOutOfRangeException)
            {
                return null;
            }
        }

        /// <summary>Written beside and then moved into place, so another process never reads half a file. Returns the error, if any.</summary>
        private static string Save(Entry entry)
        {
            try
            {
                Directory.CreateDirectory(registryFolder);
                var path = PathOf(entry.Id);
                File.WriteAllLines(path + ".tmp", new[] { entry.Name, entry.Address, entry.Port.ToString(), entry.Listed.ToString() });
                File.Move(path + ".tmp", path, true);
                return null;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                return e.Message;
            }
        }

        private Coroutine Reply(Action answer) => StartCoroutine(Answer(answer));

        private static IEnumerator Answer(Action answer)
        {
            yield return null;
            answer();
        }
    }
}
