using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System;
using System.Linq;
using System.Security.Cryptography;

public class NetworkManager : MonoBehaviour
{
    // NETWORK VARIABLES
    private volatile Socket hClientSocket;
    /// <summary>
    /// Each datagram is read into this one buffer, sized for the largest UDP datagram, so a long
    /// level or rankings packet arrives whole.
    /// </summary>
    private volatile byte[] hReceiveBuffer = new byte[65536];
    private List<string> sReceivedStrings;
    private string sPlayerID;
    private string sDuelID;
    private bool bConnected;

    // LOGIC
    private int iAuthenticationLevel;
    private int iPing;
    private float fLastPingTime;
    private float fLastReceiveTime;
    private float fTimeoutTime;
    private bool bCheckingConnection;
    private bool bWaitingForDuel;
    private string sFriendDuelPlayerName;

    // SETTINGS
    public string sServerAddress = "203.0.113.10";

    // INSTANCE VARIABLES
	private static NetworkManager _instance;
    public static NetworkManager instance
    {
        get
        {
            return _instance;
        }
    }

    // Use this for initialization
   	void Start()
    {
        // Setup
        fTimeoutTime = 16.0f;

        // Setup Default variables and check for singleton
        SetActiveCheckingConnection(0);
        bWaitingForDuel = false;
        sReceivedStrings = new List<string>();
		_instance = GameObject.FindObjectOfType<NetworkManager>();
        // The manager survives the scene loads that Update triggers on level and duel replies.
        DontDestroyOnLoad(_instance.gameObject);
        sDuelID = string.Empty;
    }

    // Checks for last communciation of packets
    public void SetActiveCheckingConnection(int type)
    {
        // Type 1 uses a 7 s timeout and type 2 a 16 s one. Any other value leaves the flag and
        // timeout unchanged, but the count is still reset.
        if (type == 0)
        {
            bCheckingConnection = false;
        }
        if (type == 1)
        {
            fTimeoutTime = 7.0f;
            bCheckingConnection = true;
        }
        if (type == 2)
        {
            fTimeoutTime = 16.0f;
            bCheckingConnection = true;
        }
        fLastReceiveTime = 0.0f;
    }

    // Open the socket using a port for the appropriate data
    public void OpenSocket(int duel)
    {
        // Assign client socket
        bConnected = true;
        hClientSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);

        // UDP Connect only fixes the default remote endpoint. Nothing confirms the server is
        // reachable, which is why replies are timed out. A duel value other than 0 or 1 connects
        // nowhere.
        if(duel == 0)
            hClientSocket.Connect(new IPEndPoint(IPAddress.Parse(sServerAddress), 34333));
        else if(duel == 1)
            hClientSocket.Connect(new IPEndPoint(IPAddress.Parse(sServerAddress), 34334));

        // Assign receive function
        hClientSocket.BeginReceive(hReceiveBuffer, 0, hReceiveBuffer.Length, SocketFlags.None, ReceiveUDPCallback, null);
    }

    // Resends error packets in case (for example) the serve does not receive a packet
    IEnumerator ResendPacket(int authentication_level, string data)
    {
        yield return new WaitForSeconds(2.0f);
        // The loop runs only while the level it was started with is still current. A reply that
        // advances iAuthenticationLevel, a timeout, a version mismatch or OnDisconnect (which
        // resets it to 0) ends it. The caller sends once right away, hence the first wait.
        while (authentication_level == iAuthenticationLevel)
        {
            SendData(data);
            yield return new WaitForSeconds(2.0f);
        }
    }

    // Request level away from your current level
    public void OnRequestLevel()
    {
        iAuthenticationLevel = 1;
        print("Requesting level");
        SetActiveCheckingConnection(1);
        bConnected = true;
        fLastPingTime = Time.time;
        StartCoroutine(ResendPacket(iAuthenticationLevel, "0;"+PlayerPrefs.GetInt("platform")));
        SendData("0;" + PlayerPrefs.GetInt("platform"));
    }

    // Save the friend name for a private duel
    public void OnSetFriendDuelPlayerName(string player_name)
    {
        sFriendDuelPlayerName = player_name;
    }

    // Request public duel or request private duel
    IEnumerator OnRequestDuel()
    {
        string identifier = SystemInfo.deviceUniqueIdentifier;
        bWaitingForDuel = true;
        // Request duel only when available using level 0
        while (bWaitingForDuel)
        {
            print("Requesting duel");
            SendData("20;" + identifier + ";" + PlayerPrefs.GetString("player_name") + ";" + sFriendDuelPlayerName);
            yield return new WaitForSeconds(2);
        }
    }

    // Cancel duel and open socket in order to wait for other players
    public void OnCancelDuelRequesting()
    {
        bWaitingForDuel = false;
        // Stopping by name works because OnRequestDuel was started by name.
        StopCoroutine("OnRequestDuel");
        OnDisconnect();
        OpenSocket(0);
    }

    // Change your directory level (external level change)
    public void OnResetLevel(int new_level)
    {
        bConnected = true;
        SendData("19;" + new_level);
    }

    // Same as request level but this time you can play
    public void OnConnectToLevel()
    {
        iAuthenticationLevel = 2;
        SetActiveCheckingConnection(2);
        bConnected = true;
        StartCoroutine(ResendPacket(iAuthenticationLevel, "1;" + PlayerPrefs.GetInt("platform")));
        SendData("1;" + PlayerPrefs.GetInt("platform"));
    }

    // Disconnect and close socket
    public void OnDisconnect()
    {
        sDuelID = string.Empty;
        iAuthenticationLevel = 0;
        bConnected = false;
        if (hClientSocket != null)
        {
            hClientSocket.Close();
            hClientSocket = null;
        }
        SetActiveCheckingConnection(0);
    }

    // Receive packet function
    private void ReceiveUDPCallback(IAsyncResult AR)
    {
        try
        {
            lock(this)
            {
                // The receive callback runs on a thread-pool thread, so the lock keeps
                // sReceivedStrings and the socket in step with Update and SendData on the main
                // thread.
                int inlength = hClientSocket.EndReceive(AR);
                if (inlength <= 0)
                {
                    return;
                }
                // The data is copied out first because the BeginReceive below reuses
                // hReceiveBuffer for the next datagram.
                byte[] databuf = new byte[inlength];
                Buffer.BlockCopy(hReceiveBuffer, 0, databuf, 0, inlength);

                // Datagrams that arrive while bConnected is false are read but dropped.
                if (bConnected)
                {
                    // Save data
                    sReceivedStrings.Add(Encoding.Default.GetString(databuf));
                }

                // Reassign, after the save: a datagram already waiting completes the new receive at
                // once, in a nested call on this thread, which would otherwise save it first.
                hClientSocket.BeginReceive(hReceiveBuffer, 0, hReceiveBuffer.Length, SocketFlags.None, ReceiveUDPCallback, null);
            }
        }
        catch (SocketException e) when (e.SocketErrorCode != SocketError.OperationAborted)
        {
            // A failed receive, such as "port unreachable" while the server is down, is armed
            // again so that later packets still arrive. A closed socket is not.
            try
            {
                hClientSocket.BeginReceive(hReceiveBuffer, 0, hReceiveBuffer.Length, SocketFlags.None, ReceiveUDPCallback, null);
            }
            catch
            {
            }
        }
        catch
        {
            // Other errors here, such as a closed socket, are ignored
        }
    }

    // Send packet
    private void SendData(string text)
    {
        lock(this)
        {
            if(bConnected)
            {
                // Encoding.ASCII turns characters outside ASCII into '?', so names and chat are
                // sent with those replaced.
                byte[] buf = Encoding.ASCII.GetBytes(text);
                // Disposed at once; a send still pending releases it when it completes.
                using (SocketAsyncEventArgs send_args = new SocketAsyncEventArgs())
                {
                    send_args.SetBuffer(buf,0,buf.Length);
                    hClientSocket.SendAsync(send_args);
                }
            }
        }
    }

    // Just gets the sha from a pre-determined string
    private string GetSha(string text)
    {
        SHA1 sha1 = SHA1.Create();
        Byte[] bytes = Encoding.ASCII.GetBytes(text);
        Byte[] encoded_bytes = sha1.ComputeHash(bytes);
        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < encoded_bytes.Length; i++)
        {
            // "x2" gives two lowercase hex digits per byte, so the 20-byte SHA1 becomes a
            // 40-character string.
            sb.Append(encoded_bytes[i].ToString("x2"));
        }
        return sb.ToString();
    }

    // NETWORK LOGIC
    void Update()
    {
        lock(this)
        {
            for (int i = 0; i < sReceivedStrings.Count; i++)
            {
                try
                {
                    // Split by ; to read what kind of packet was sent
                    string[] stringResult = sReceivedStrings[i].Split(';');
                    int packetID = int.Parse(stringResult[0]);
                    
                    // Received level
                    if (packetID == 0 && iAuthenticationLevel == 1)
                    {
                        int version = 1;
                        // A two-field reply such as "0;3" means level 3 with version 1.
                        if (stringResult.Length == 3)
                        {
                            version = int.Parse(stringResult[2]);
                        }
                        if (CheckVersion(version))
                        {
                            // Moving to level 2 ends the level-1 resend loop.
                            iAuthenticationLevel = 2;
                            // Round trip in milliseconds since the level request was sent. For
                            // example, sent at 10.00 s and answered at 10.25 s gives 250.
                            iPing = (int)((Time.time - fLastPingTime) * 1000);
                            print("Received Level  Ping: " + iPing);
                            SetActiveCheckingConnection(0);
                            // Disconnect and connect to a new level
                            string new_level = stringResult[1];
                            // A level above 0 loads "Level0" plus the number, so 2 loads
                            // "Level02". Level 0 starts the duel request loop instead.
                            if (int.Parse(new_level) > 0)
                            {
                                Application.LoadLevel("Level0" + new_level);
                            }
                            else
                            {
                                // If he is to be in the level 0, then travel to a public duel
                                StartCoroutine("OnRequestDuel");
                            }
                        }
                    }
                    // Send PlayerID to allow connection to fetch updates to level
                    else if (packetID == 1 && iAuthenticationLevel == 2)
                    {
                        int version = int.Parse(stringResult[3]);
                        if (CheckVersion(version))
                        {
                            // Moving to level 3 ends the level-2 resend loop before the level-3
                            // one starts below.
                            iAuthenticationLevel = 3;
                            print("Authentication...");
                            string requiredLevel = stringResult[2];
                            string requiredScene = "Level0" + requiredLevel;
                            // The player id is only used once the required scene is loaded. Level
                            // 0 is accepted in any scene because duels load their own scene.
                            if (Application.loadedLevelName == requiredScene || int.Parse(requiredLevel) == 0)
                            {
                                sPlayerID = stringResult[1];
                                // sDuelID is empty or ends with a comma (see packet 20), so the id
                                // field is either "player" or "duel,player". The hash is taken
                                // over the same concatenation between two fixed strings.
                                string authenticationPacket = "2;" + sDuelID + sPlayerID + ";"
                                                            + GetSha("SALT_PREFIX" + sDuelID + sPlayerID + "SALT_SUFFIX") + ";" + GameplayManager.instance.GetTeam()
                                                            + ";" + PlayerPrefs.GetString("player_name") + ";" + GameplayManager.instance.GetPlayerRank() + ";" + iPing;
                                StartCoroutine(ResendPacket(iAuthenticationLevel, authenticationPacket));
                                SendData(authenticationPacket);
                            }
                            else
                            {
                                Application.LoadLevel(requiredScene);
                            }
                        }
                    }
                    // Game-on :D
                    else if (packetID == 2 && iAuthenticationLevel == 3)
                    {
                        // Moving to level 4 ends the authentication resend loop. Order,
                        // environment and name packets are only sent from this level.
                        iAuthenticationLevel = 4;
                        print("Authenticated! Yeah! ");
                    }
                    // Set Level
                    else if (iAuthenticationLevel == 4 && packetID == 3)
                    {
                        // Each level packet restarts the timeout count, so level packets keep the
                        // connection check alive.
                        fLastReceiveTime = 0.0f;

                        // Field 6 is the environment. Fields 1-5 are the turn, 7 the moderator and
                        // 8-9 the tank orders.
                        OnSetLevel(stringResult[6]);
                        GameplayManager.instance.OnSetTurn(int.Parse(stringResult[1]), int.Parse(stringResult[2]), int.Parse(stringResult[3]), int.Parse(stringResult[4]), int.Parse(stringResult[5]));
                        GameplayManager.instance.OnSetModerator(int.Parse(stringResult[7]));
                        GameplayManager.instance.OnTankOrders(int.Parse(stringResult[8]), int.Parse(stringResult[9]));
                    }
                    // Update Votes
                    else if (iAuthenticationLevel == 4 && packetID == 4)
                    {
                        // Field 2 must hold at least seven comma-separated votes; fewer throws
                        // IndexOutOfRange and the packet is skipped. An empty field 3 means there
                        // is no best vote.
                        string[] playerVotes = stringResult[2].Split(',');
                        GameplayManager.instance.OnRefreshVotes(int.Parse(stringResult[1]), int.Parse(playerVotes[0]), int.Parse(playerVotes[1]), int.Parse(playerVotes[2]), int.Parse(playerVotes[3]), int.Parse(playerVotes[4]), int.Parse(playerVotes[5]), int.Parse(playerVotes[6]));

                        if (stringResult[3].Length > 0)
                        {
                            string[] bestPlayerVote = stringResult[3].Split(',');
                            GameplayManager.instance.OnBestVote(int.Parse(bestPlayerVote[0]), bestPlayerVote[1], int.Parse(bestPlayerVote[2]));
                        }
                    }
                    // Update Chat
                    else if (iAuthenticationLevel == 4 && packetID == 5)
                    {
                        if (GameplayManager.instance != null)
                        {
                            GameplayManager.instance.OnReceiveChat(stringResult[1]);
                        }
                    }
                    // Load Hive Mind
                    else if (packetID == 10)
                    {
                        int version = int.Parse(stringResult[1]);
                        if (CheckVersion(version))
                        {
                            GameObject menu = GameObject.Find("Menu");
                            if (menu != null)
                            {
                                menu.GetComponent<Menu>().SetPlayersCount(int.Parse(stringResult[2]), int.Parse(stringResult[3]));
                                GameObject.Find("MenuCanvas").GetComponent<MenuInterface>().SetStats(int.Parse(stringResult[4]), int.Parse(stringResult[5]), int.Parse(stringResult[6]), int.Parse(stringResult[7]), int.Parse(stringResult[8]));
                                SetActiveCheckingConnection(0);
                            }
                            else if (GameplayManager.instance != null)
                            {
                                GameplayManager.instance.SetStats(int.Parse(stringResult[4]), int.Parse(stringResult[5]), int.Parse(stringResult[6]), int.Parse(stringResult[7]));
                                GameplayManager.instance.OnSetLevelNumber(int.Parse(stringResult[6]));
                            }
                        }
                    }
                    // Get rankings
                    else if (packetID == 11)
                    {
                        int major_highest = int.Parse(stringResult[1]);
                        int minor_highest = int.Parse(stringResult[2]);

                        string[] data = stringResult[3].Split(',');

                        // Field 3 needs 16 entries. The first eight form four major pairs and the
                        // next eight form four minor pairs.
                        string[,] major_rankings = new string[,]{{data[0],data[1]},
                                                    {data[2],data[3]},
                                                    {data[4],data[5]},{data[6],data[7]}};

                        string[,] minor_rankings = new string[,]{{data[8],data[9]},
                                                    {data[10],data[11]},
                                                    {data[12],data[13]},
                                                    {data[14],data[15]}};

                        GameObject menu = GameObject.Find("MenuCanvas");
                        if (menu != null)
                        {
                            menu.GetComponent<MenuInterface>().SetRankings(major_highest, minor_highest, major_rankings, minor_rankings);
                        }
                        else if (GameplayManager.instance != null)
                        {
                            GameplayManager.instance.SetRankings(major_highest, minor_highest, major_rankings, minor_rankings);
                        }
                    }
                    // Always last to check, requesting duel
                    else if (packetID == 20 && bWaitingForDuel)
                    {
                        // Clearing the flag ends the OnRequestDuel loop the next time it wakes.
                        bWaitingForDuel = false;
                        string new_level = stringResult[1];
                        // The trailing comma separates the duel id from the player id in later
                        // packets.
                        sDuelID = stringResult[2] + ",";
                        int team = int.Parse(stringResult[3]);
                        PlayerPrefs.SetInt("team", team);
                        Application.LoadLevel("Level0" + new_level);
                    }
                }
                // Packets that do not match the expected layout are skipped
                catch (FormatException)
                {
                }
                catch (OverflowException)
                {
                }
                catch (IndexOutOfRangeException)
                {
                }
            }

            // Clear every logic packet
            sReceivedStrings.Clear();

            // To keep the alert active (duel packet sets this for total time + extension so only the important features ask for a re-activation of the alert
            if (bCheckingConnection)
            {
                // The check comes before the increment. After a timeout the alert is shown once,
                // checking stops, and level 0 ends any resend loop.
                if (fLastReceiveTime > fTimeoutTime)
                {
                    GameObject menu = GameObject.Find("Menu");
                    if (menu != null)
                    {
                        AlertManager.instance.PopAlert("Could not connect to the game server!", 1, "Menu", "OnGameDisconnected");
                    }
                    else if (GameplayManager.instance != null)
                    {
                        AlertManager.instance.PopAlert("Connection to the game server lost!", 1, "GameplayManager", "OnGameDisconnected");
                    }
                    SetActiveCheckingConnection(0);
                    iAuthenticationLevel = 0;
                }
                // The count rises only while checking. It is reset by SetActiveCheckingConnection,
                // by level packets and on resume.
                fLastReceiveTime += Time.deltaTime;
            }
        }
    }

    // Check the game version - Update all the times!

    private bool CheckVersion(int version)
    {
        GameObject menu = GameObject.Find("Menu");

        int v = PlayerPrefs.GetInt("version");
        // Only an exact match passes. A newer local version means the server is updating; an older
        // one means the client is outdated. Either mismatch stops checking and resets the level.
        if (version == v)
        {
            return true;
        }
        else if (v > version)
        {
            if (menu != null)
            {
                AlertManager.instance.PopAlert("The game server is currently updating.\nIt may take several hours! Sorry!", 1, "Menu", "OnGameDisconnected");
            }
            else if (GameplayManager.instance != null)
            {
                AlertManager.instance.PopAlert("The game server is currently updating.\nIt may take several hours! Sorry!", 1, "GameplayManager", "OnGameDisconnected");
            }
            SetActiveCheckingConnection(0);
            iAuthenticationLevel = 0;
        }
        else
        {
            if (menu != null)
            {
                AlertManager.instance.PopAlert("Your game version is not up to date!", 1, "Menu", "GameNotUpToDate");
            }
            else if (GameplayManager.instance != null)
            {
                AlertManager.instance.PopAlert("Your game version is not up to date!", 1, "GameplayManager", "OnGameDisconnected");
            }
            SetActiveCheckingConnection(0);
            iAuthenticationLevel = 0;
        }
        return false;
    }

    // Environment is built like this, separated by '/':
    // the world build values, the enemy pieces, the whole map where each char is the index of the terrain,
    // and the two on-the-way values
    private void OnSetLevel(string sEnvironment)
    {
        if (sEnvironment.Length > 0)
        {
            string[] splitEnv = sEnvironment.Split('/');
            string[] worldBuild = splitEnv[0].Split(',');
            string[] enemyPieces = splitEnv[1].Split(',');
            // Each map character becomes its digit, so "0120" gives [0,1,2,0].
            // Char.GetNumericValue returns -1 for a non-digit. At least four '/' parts are needed.
            int[] mapArray = Array.ConvertAll<char, int>(splitEnv[2].ToCharArray(), c => (int)Char.GetNumericValue(c));
            string[] onTheWayInfo = splitEnv[3].Split(',');

            GameplayManager.instance.OnSetLevel(int.Parse(worldBuild[0]), int.Parse(worldBuild[1]), int.Parse(worldBuild[2]), int.Parse(worldBuild[3]), int.Parse(enemyPieces[0]), int.Parse(enemyPieces[1]), int.Parse(enemyPieces[2]), int.Parse(enemyPieces[3]), mapArray, int.Parse(onTheWayInfo[0]), int.Parse(onTheWayInfo[1]));
        }
    }

    public void OnSendOrder(int iTank, int iTurn, int iOrder, int iPlayerRank, int iPlayerScore)
    {
        if (iAuthenticationLevel == 4)
        {
            SendData("3;" + sDuelID + sPlayerID + ";" + iTank + ";" + iTurn + ";" + iOrder + ";" +
                         iPlayerRank + ";" + iPlayerScore);
        }
    }

    public void OnSendEnvironment(int iTurn, string sEnvironment)
    {
        if (iAuthenticationLevel == 4)
        {
            SendData("4;" + sDuelID + sPlayerID + ";" + iTurn + ";" + sEnvironment);
        }
    }

    public void OnChangeName(string sPlayerName)
    {
        PlayerPrefs.SetString("player_name", sPlayerName);
        if (iAuthenticationLevel == 4)
        {
            SendData("9;" + sDuelID + sPlayerID + ";" + sPlayerName);
        }
    }

    // Hive Mind
    public void OnGetGameInfo()
    {
        // The reply to packet 10 turns checking off again when the menu is present.
        SetActiveCheckingConnection(2);
        SendData("10;" + PlayerPrefs.GetInt("platform"));
    }

    // Rankings
    public void OnGetRankings()
    {
        SendData("11");
    }

    // Chat logging
    public void OnChat(int player_team, int player_level, string player_name, string message)
    {
        // The name and message share one field joined by ':', so a ';' in either adds fields to
        // the packet. This is sent at any authentication level.
        SendData("5;" + sDuelID + sPlayerID + ";" + player_team + ";" + player_level + ";" + player_name + ":" + message);
    }

    // Reset the receive timer when the application comes back into focus
    void OnApplicationPause(bool pauseStatus)
    {
        if(!pauseStatus)
        {
            // Resuming restarts the count, so time spent paused is not treated as silence from the
            // server.
            fLastReceiveTime = 0.0f;
        }
    }
}
