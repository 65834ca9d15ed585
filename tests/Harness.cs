using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The tests share the ports and the engine.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// A test's own UDP peer on 127.0.0.1, for answers that the stand-in server doesn't give.
public sealed class FakeServer : IDisposable
{
    private readonly UdpClient udp;
    public IPEndPoint client;
    public readonly ConcurrentQueue<string> received = new ConcurrentQueue<string>();

    public FakeServer(int port, Func<string, string> answer)
    {
        udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
        new Thread(() =>
        {
            try
            {
                while (true)
                {
                    IPEndPoint from = null;
                    string packet = Encoding.ASCII.GetString(udp.Receive(ref from));
                    client = from;
                    received.Enqueue(packet);
                    string reply = answer(packet);
                    if (reply != null)
                        Send(reply);
                }
            }
            catch (Exception) { }
        }) { IsBackground = true }.Start();
    }

    public int Count(string packet) { return received.Count(p => p == packet); }

    public void Send(string packet)
    {
        byte[] data = Encoding.ASCII.GetBytes(packet);
        udp.Send(data, data.Length, client);
    }

    public void Dispose() { udp.Dispose(); }
}

public abstract class GameTest : IDisposable
{
    // A test blocks a pool thread while it runs frames, and so does the runner; the receive
    // callbacks need free ones, which the pool doesn't add while the machine is busy.
    static GameTest()
    {
        ThreadPool.SetMinThreads(8, 8);
    }

    // Answers the lobby and the level handshake, as the server would at version 1, level 1.
    protected static string Handshake(string packet)
    {
        return packet == "10;0" ? "10;1;0;0;7;8;1;9;0" : packet == "0;0" ? "0;1;1" : packet == "1;0" ? "1;5;1;1" : packet.StartsWith("2;") ? "2" : null;
    }

    protected static void Start()
    {
        Scenes.Register();
        Engine.Start("Preloader");
    }

    // Frames at about real time, so that answers come in as in a run.
    protected static bool Run(float seconds, Func<bool> until = null)
    {
        for (float t = 0; t < seconds; t += 0.02f)
        {
            Engine.Step(0.02f);
            Thread.Sleep(20);
            if (until != null && until())
                return true;
        }
        return until == null;
    }

    // Game time only, for waits on a silent server.
    protected static void Fast(float seconds)
    {
        for (float t = 0; t < seconds; t += 0.1f)
            Engine.Step(0.1f);
    }

    // The menu after its full intro, buttons active.
    protected static void StartMenu()
    {
        Start();
        Run(3.3f);
    }

    // In Level01 after a Democracy pick, authenticated by the fake.
    protected static void StartLevel(FakeServer server)
    {
        StartMenu();
        Press("Menu", "OnDemocracyButtonPressed");
        Assert.True(Run(6f, () => server.received.Any(p => p.StartsWith("2;"))));
        Run(0.2f);
    }

    protected static void Press(string name, string method) { GameObject.Find(name).SendMessage(method); }
    protected static T Find<T>(string name) where T : Component { return GameObject.Find(name).GetComponent<T>(); }
    protected static string Text(string name) { return Find<Text>(name).text; }
    protected static string Position(string name) { return GameObject.Find(name).transform.localPosition.ToString(); }
    protected static string PanelText(string name) { return GameObject.Find("MenuCanvas").transform.Find("MenuPanel/" + name).GetComponent<Text>().text; }
    protected static PopAlert[] Alerts() { return UnityEngine.Object.FindObjectsOfType<PopAlert>(); }
    protected static string AlertText(PopAlert alert) { return alert.transform.Find("MainGroup/MainText").GetComponent<Text>().text; }
    protected static string[] AlertTexts() { return Alerts().Select(AlertText).ToArray(); }
    protected static Text[] Chats() { return UnityEngine.Object.FindObjectsOfType<Text>().Where(t => t.name == "ChatMessage(Clone)").ToArray(); }

    public void Dispose()
    {
        NetworkManager.instance?.OnDisconnect();
    }
}
