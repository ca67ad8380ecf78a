using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Studio.Start;
using UnityEngine;
using Xunit;

namespace Studio.Tests
{
    /// <summary>
    /// Building together: the join tab's check of a host found on the local network, the session's
    /// messages over its TCP connection (on this machine's loopback), and leaving through the menu
    /// entry's dialogs built by the start.
    /// </summary>
    [Collection("Engine")]
    public class BuildTogetherTests : IDisposable
    {
        private readonly EngineScene _scene = new EngineScene(build: EngineScene.BuildUIRoot, prefabs: true);
        private readonly CollaborationManager _manager;

        public BuildTogetherTests()
        {
            // The build-mode scene's manager, here with no services: it is not started.
            var holder = new GameObject("CollaborationManager");
            holder.SetActive(false);
            _manager = CollaborationManager.current = holder.AddComponent<CollaborationManager>();
        }

        public void Dispose()
        {
            CollaborationManager.current = null;
            UICamera.filterEventNotifyByTag.Clear();
            _scene.Dispose();
        }

        /// <summary>A host that answered the discovery is joined with its password only; an unknown host id is no session.</summary>
        [Fact]
        public void VerifyHost_TakesTheAdvertisedHostsPasswordAndRefusesAWrongOneOrAnUnknownHost()
        {
            // "[Advertisement]StudioBuildTogether:" is followed by user id, encrypted password, address, port.
            _manager.LocalHostNameToInfoDic["1"] = new HostInfo("1," + CollaborationManager.Encrypt("pw", "pw") + ",127.0.0.1,6201");

            Assert.Equal(1, _manager.VerifyHost("1", "pw"));
            Assert.Equal(-2, _manager.VerifyHost("1", "wrong"));
            Assert.Equal(-1, _manager.VerifyHost("2", "pw"));
        }

        /// <summary>An edit from the joiner reaches the host and the host's chat line the joiner, over the session's connection.</summary>
        [Fact]
        public void Messages_CrossTheSessionsConnectionBothWays()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var accepted = listener.AcceptTcpClientAsync();
            var joiner = new CollaborationClient();
            Collaboration_MessageA atHost = null, atJoiner = null;
            using var received = new CountdownEvent(2);
            joiner.OnReceiveMsg += msg => { atJoiner = msg.messageA; received.Signal(); };
            joiner.ConnectTo("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
            var host = new CollaborationClientHandler(accepted.Result);
            host.OnReceiveMsg = msg => { atHost = msg.messageA; received.Signal(); };
            try
            {
                joiner.SendToServer(new Collaboration_ChangeBricksColor { initiatorId = "gallery-keeper", uids = new[] { 3, 4 }, colorCode = 2 });
                host.Send(new Collaboration_Chat { initiatorId = "builder", builderName = "builder", chatString = "Hello from the host" });

                // The connection's tasks go on in the player's frames.
                for (var frame = 0; frame < 500 && !received.Wait(20); frame++)
                {
                    EngineLoop.RunFrame(0.02f);
                }
                Assert.True(received.IsSet, "A message did not arrive.");
                var edit = Assert.IsType<Collaboration_ChangeBricksColor>(atHost);
                Assert.Equal(("gallery-keeper", 2), (edit.initiatorId, edit.colorCode));
                Assert.Equal(new[] { 3, 4 }, edit.uids);
                var chat = Assert.IsType<Collaboration_Chat>(atJoiner);
                Assert.Equal(("builder", "Hello from the host"), (chat.builderName, chat.chatString));
            }
            finally
            {
                joiner.Terminate();
                host.Terminate();
                listener.Stop();
            }
        }

        /// <summary>
        /// When the session's connection is gone, a message the host sends fails without
        /// ending its send loop, which goes on retrying and reports the failure to send.
        /// </summary>
        [Fact]
        public void Messages_OnAClosedConnectionAreReportedAsFailedToSend()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var accepted = listener.AcceptTcpClientAsync();
            using var joiner = new TcpClient();
            joiner.Connect(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
            var socket = accepted.Result;
            var host = new CollaborationClientHandler(socket);
            using var failed = new ManualResetEventSlim();
            host.OnFailToSendMsg = handler => failed.Set();
            try
            {
                socket.Close();
                host.Send(new Collaboration_Chat { initiatorId = "builder", builderName = "builder", chatString = "Anyone there?" });

                for (var frame = 0; frame < 500 && !failed.Wait(20); frame++)
                {
                    EngineLoop.RunFrame(0.02f);
                }
                Assert.True(failed.IsSet, "The failure to send was not reported.");
            }
            finally
            {
                host.Terminate();
                listener.Stop();
            }
        }

        /// <summary>In a session, Build Together shows the session's dialog; Disconnect and its confirmation close the session.</summary>
        [Fact]
        public void BuildTogether_InASession_DisconnectAndItsConfirmationCloseTheSession()
        {
            // What hosting leaves (CollaborationManager.SetupServer).
            _manager.mIsServer = true;
            _manager.isClosed = false;
            var closed = false;
            _manager.onClosed += () => closed = true;

            new GameObject("MenuHandler").AddComponent<MenuHandler>().HandleBuildTogether();
            EngineLoop.RunFrame(0.02f);
            var dialog = GameObject.Find("BuildTogetherDisconnectDialog(Clone)");
            Assert.Equal("You are currently hosting:", dialog.transform.Find("Text").GetComponent<UILabel>().text);
            UICamera.Click(dialog.transform.Find("Disconnect").gameObject);
            EngineLoop.RunFrame(0.02f);
            UICamera.Click(GameObject.Find("BuildTogetherDisconnectConfirmDialog(Clone)").transform.Find("Disconnect").gameObject);
            EngineLoop.RunFrame(0.02f);

            Assert.True(closed);
            Assert.True(_manager.isClosed);
            Assert.False(GameObject.Find("BuildTogetherDisconnectConfirmDialog(Clone)"));
            Assert.Empty(UICamera.filterEventNotifyByTag);
        }
    }
}
