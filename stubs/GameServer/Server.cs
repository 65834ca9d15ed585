// A plain stand-in for the game's UDP server, for running the client scripts locally.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace GameServer
{
    public class Server : IDisposable
    {
        private const int WarPort = 34333, DuelPort = 34334;
        private const string DefaultEnvironment = "1,2,3,4/0,0,0,0/0120120120/0,0";

        private class Player
        {
            public int Id, Port, Team, Rank, DuelId, Level, Wins, Losses;
            public string Name = "";
            public EndPoint From;
            public bool Authenticated;
            public string GameKey { get { return DuelId > 0 ? "d" + DuelId : "w" + Level; } }
        }

        private class Vote
        {
            public int Tank, Order, Rank;
            public string Name;
        }

        private class Game
        {
            public int Turn = 1, SecondsLeft = 10, Winner;
            public int[] Points = new int[3];
            public string Environment;
            public Dictionary<(int Tank, int Player), Vote> Votes = new Dictionary<(int, int), Vote>();
        }

        private class DuelRequest
        {
            public string Device, Name, Friend;
            public EndPoint From;
        }

        private readonly object hLock = new object();
        private readonly int iVersion, iLevel;
        private readonly Socket[] hSockets = new Socket[2];
        private readonly Thread[] hThreads = new Thread[2];
        private readonly Timer hTimer;
        private bool bDisposed;
        private int iLastPlayerId, iDuels, iGames, iDemocracyVictories, iFreedomVictories;
        private readonly List<Player> hPlayers = new List<Player>();
        private readonly Dictionary<string, Game> hGames = new Dictionary<string, Game>();
        private readonly List<DuelRequest> hWaiting = new List<DuelRequest>();
        private readonly Dictionary<string, (string Answer, DateTime Time)> hPaired = new Dictionary<string, (string, DateTime)>();

        public Server(int version, int level)
        {
            iVersion = version;
            iLevel = level;
            try
            {
                for (int i = 0; i < 2; i++)
                {
                    hSockets[i] = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                    hSockets[i].Bind(new IPEndPoint(IPAddress.Loopback, WarPort + i));
                }
            }
            catch
            {
                hSockets[0]?.Close();
                hSockets[1]?.Close();
                throw;
            }
            for (int i = 0; i < 2; i++)
            {
                Socket socket = hSockets[i];
                hThreads[i] = new Thread(() => ReceiveLoop(socket)) { IsBackground = true };
                hThreads[i].Start();
            }
            hTimer = new Timer(OnTimer, null, 2000, 2000);
        }

        public void Dispose()
        {
            lock (hLock)
            {
                if (bDisposed)
                {
                    return;
                }
                bDisposed = true;
            }
            using (ManualResetEvent done = new ManualResetEvent(false))
            {
                if (hTimer.Dispose(done))
                {
                    done.WaitOne();
                }
            }
            hSockets[0].Close();
            hSockets[1].Close();
            hThreads[0].Join();
            hThreads[1].Join();
        }

        private void ReceiveLoop(Socket socket)
        {
            int port = ((IPEndPoint)socket.LocalEndPoint).Port;
            byte[] buffer = new byte[2048];
            while (true)
            {
                EndPoint from = new IPEndPoint(IPAddress.Any, 0);
                int length = -1;
                try
                {
                    length = socket.ReceiveFrom(buffer, ref from);
                }
                catch (Exception)
                {
                    // A closed socket ends the loop below; other receive errors are skipped.
                }
                lock (hLock)
                {
                    if (bDisposed)
                    {
                        return;
                    }
                    if (length < 0)
                    {
                        continue;
                    }
                    string text = Encoding.ASCII.GetString(buffer, 0, length);
                    Console.WriteLine(port + " <- " + from + " " + text);
                    try
                    {
                        Handle(socket, port, from, text.Split(';'));
                    }
                    catch (Exception)
                    {
                        // Malformed packets are ignored.
                    }
                }
            }
        }

        private void Handle(Socket socket, int port, EndPoint from, string[] f)
        {
            int packet = int.Parse(f[0]);
            Player sender = hPlayers.LastOrDefault(p => from.Equals(p.From));
            Player player = f.Length > 1 ? FindPlayer(f[1]) : null;
            int level = port == WarPort ? iLevel : 0;
            if (packet == 10)
            {
                bool duel = port == DuelPort;
                int v1 = duel ? (sender != null ? sender.Wins : 0) : iDemocracyVictories;
                int v2 = duel ? (sender != null ? sender.Losses : 0) : iFreedomVictories;
                int democracy = hPlayers.Count(p => p.Authenticated && p.DuelId == 0 && p.Team == 1);
                int freedom = hPlayers.Count(p => p.Authenticated && p.DuelId == 0 && p.Team == 2);
                Send(socket, from, "10;" + iVersion + ";" + democracy + ";" + freedom + ";" + v1 + ";" + v2 + ";" + iLevel + ";" + iGames + ";" + iDuels);
            }
            else if (packet == 11)
            {
                List<Player> war = hPlayers.Where(p => p.Authenticated && p.DuelId == 0).OrderByDescending(p => p.Rank).ToList();
                List<Player> duel = hPlayers.Where(p => p.Authenticated && p.DuelId > 0).OrderByDescending(p => p.Rank).ToList();
                Send(socket, from, "11;" + (war.Count > 0 ? war[0].Rank : 0) + ";" + (duel.Count > 0 ? duel[0].Rank : 0) + ";" + Ranking(war) + "," + Ranking(duel));
            }
            else if (packet == 0)
            {
                Send(socket, from, "0;" + level + ";" + iVersion);
            }
            else if (packet == 20 && port == DuelPort)
            {
                RequestDuel(socket, from, f[1], Clean(f[2]), Clean(f[3]));
            }
            else if (packet == 1)
            {
                hPlayers.Add(new Player { Id = ++iLastPlayerId, Port = port, From = from, Level = iLevel });
                Send(socket, from, "1;" + iLastPlayerId + ";" + level + ";" + iVersion);
            }
            else if (packet == 2 && player != null && f[2] == Convert.ToHexStringLower(SHA1.HashData(Encoding.ASCII.GetBytes("SALT_PREFIX" + f[1] + "SALT_SUFFIX"))))
            {
                player.Team = int.Parse(f[3]);
                player.Name = Clean(f[4]);
                player.Rank = int.Parse(f[5]);
                player.DuelId = f[1].Contains(',') ? int.Parse(f[1].Split(',')[0]) : 0;
                player.From = from;
                player.Port = port;
                player.Authenticated = true;
                Send(socket, from, "2");
            }
            else if (packet == 3 && player != null)
            {
                int tank = int.Parse(f[2]), order = int.Parse(f[4]), rank = int.Parse(f[5]);
                if (tank < 1 || tank > 2 || order < 0 || order > 6)
                {
                    return;
                }
                Game game = GetGame(player.GameKey);
                game.Votes[(tank, player.Id)] = new Vote { Tank = tank, Order = order, Rank = rank, Name = player.Name };
                List<Vote> votes = game.Votes.Values.Where(v => v.Tank == tank).ToList();
                Vote best = votes.OrderByDescending(v => v.Rank).First();
                string counts = string.Join(",", Enumerable.Range(0, 7).Select(o => votes.Count(v => v.Order == o)));
                Send(socket, from, "4;" + game.Turn + ";" + counts + ";" + best.Rank + "," + best.Name + "," + best.Order);
            }
            else if (packet == 4 && player != null && f[3].Length > 0 && f[3].Length <= 80)
            {
                GetGame(player.GameKey).Environment = f[3];
            }
            else if (packet == 5)
            {
                string key = player != null ? player.GameKey : f[1].Contains(',') ? "d" + int.Parse(f[1].Split(',')[0]) : sender != null ? sender.GameKey : "w" + iLevel;
                string head = "5;" + int.Parse(f[3]) + ":", tail = ":" + int.Parse(f[2]);
                string text = Clip(string.Join(";", f.Skip(4)), 127 - head.Length - tail.Length);
                foreach (Player p in hPlayers.Where(p => p.Authenticated && p.GameKey == key))
                {
                    Send(hSockets[p.Port - WarPort], p.From, head + text + tail);
                }
            }
            else if (packet == 9 && player != null)
            {
                player.Name = Clean(f[2]);
            }
            else if (packet == 19 && sender != null)
            {
                sender.Level = int.Parse(f[1]);
            }
        }

        private void RequestDuel(Socket socket, EndPoint from, string device, string name, string friend)
        {
            // A paired device gets its answer again while it keeps resending; after 20 s it may ask for a new duel.
            if (hPaired.TryGetValue(device, out var paired) && (DateTime.UtcNow - paired.Time).TotalSeconds < 20)
            {
                Send(socket, from, paired.Answer);
                return;
            }
            hPaired.Remove(device);
            DuelRequest me = hWaiting.FirstOrDefault(r => r.Device == device);
            if (me == null)
            {
                me = new DuelRequest { Device = device };
                hWaiting.Add(me);
            }
            me.Name = name;
            me.Friend = friend;
            me.From = from;
            DuelRequest other = hWaiting.FirstOrDefault(r => r != me && Matches(me, r));
            if (other == null)
            {
                return;
            }
            iDuels++;
            DuelRequest first = hWaiting.First(r => r == me || r == other);
            foreach (DuelRequest r in new[] { me, other })
            {
                string answer = "20;" + iLevel + ";" + iDuels + ";" + (r == first ? 1 : 2);
                hWaiting.Remove(r);
                hPaired[r.Device] = (answer, DateTime.UtcNow);
                Send(socket, r.From, answer);
            }
        }

        private static bool Matches(DuelRequest a, DuelRequest b)
        {
            return (a.Friend.Length == 0 && b.Friend.Length == 0)
                || (a.Friend.Length > 0 && string.Equals(a.Friend, b.Name, StringComparison.OrdinalIgnoreCase))
                || (b.Friend.Length > 0 && string.Equals(b.Friend, a.Name, StringComparison.OrdinalIgnoreCase));
        }

        private void OnTimer(object state)
        {
            lock (hLock)
            {
                try
                {
                    foreach (string key in hPlayers.Where(p => p.Authenticated && !bDisposed).Select(p => p.GameKey).Distinct().ToList())
                    {
                        Tick(key, GetGame(key));
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("timer error: " + e.Message);
                }
            }
        }

        private void Tick(string key, Game game)
        {
            List<Player> players = hPlayers.Where(p => p.Authenticated && p.GameKey == key).ToList();
            int moderator = players.OrderByDescending(p => p.Rank).First().Id;
            string packet = "3;" + game.Turn + ";" + game.SecondsLeft + ";" + game.Points[1] + ";" + game.Points[2] + ";" + game.Winner + ";"
                          + (game.Environment ?? DefaultEnvironment) + ";" + moderator + ";" + MostVoted(game, 1) + ";" + MostVoted(game, 2);
            foreach (Player p in players)
            {
                Send(hSockets[p.Port - WarPort], p.From, packet);
            }
            game.SecondsLeft -= 2;
            if (game.SecondsLeft > 0)
            {
                return;
            }
            // End of a turn. The last game's winner stays shown through the first turn of the next game.
            game.Winner = game.Turn == 1 ? 0 : game.Winner;
            game.Points[1] += game.Votes.Keys.Count(k => k.Tank == 1);
            game.Points[2] += game.Votes.Keys.Count(k => k.Tank == 2);
            game.Votes.Clear();
            game.SecondsLeft = 10;
            if (++game.Turn <= 10)
            {
                return;
            }
            game.Winner = game.Points[1] > game.Points[2] ? 1 : game.Points[2] > game.Points[1] ? 2 : 0;
            iGames++;
            if (key[0] == 'w')
            {
                iDemocracyVictories += game.Winner == 1 ? 1 : 0;
                iFreedomVictories += game.Winner == 2 ? 1 : 0;
            }
            foreach (Player p in players.Where(p => key[0] == 'd' && game.Winner != 0))
            {
                p.Wins += p.Team == game.Winner ? 1 : 0;
                p.Losses += p.Team == game.Winner ? 0 : 1;
            }
            game.Turn = 1;
            game.Points = new int[3];
        }

        private static int MostVoted(Game game, int tank)
        {
            // Ties go to the lower order; 0 when nobody voted for that tank.
            return game.Votes.Values.Where(v => v.Tank == tank).GroupBy(v => v.Order)
                .OrderByDescending(g => g.Count()).ThenBy(g => g.Key).Select(g => g.Key).FirstOrDefault();
        }

        private Game GetGame(string key)
        {
            hGames.TryAdd(key, new Game());
            return hGames[key];
        }

        private Player FindPlayer(string id)
        {
            int playerId;
            return int.TryParse(id.Split(',').Last(), out playerId) ? hPlayers.FirstOrDefault(p => p.Id == playerId) : null;
        }

        private static string Ranking(List<Player> players)
        {
            // Names are clipped to 6 characters so the whole packet stays under 128 bytes.
            return string.Join(",", Enumerable.Range(0, 4).Select(i => i < players.Count ? Clip(players[i].Name.Length > 0 ? players[i].Name : "-", 6) + "," + players[i].Rank : "-,0"));
        }

        private static string Clean(string text)
        {
            return Clip(text.Replace(",", "").Replace(":", ""), 16);
        }

        private static string Clip(string text, int length)
        {
            return text.Length > length ? text.Substring(0, Math.Max(0, length)) : text;
        }

        private static void Send(Socket socket, EndPoint to, string text)
        {
            try
            {
                socket.SendTo(Encoding.ASCII.GetBytes(Clip(text, 127)), to);
            }
            catch (Exception)
            {
                // A closed socket or an unreachable peer is ignored.
            }
        }
    }
}
