/*
 * Runs RoomManager's public and private room joins through StandInServer's relay, recording every
 * room callback as a string in order. The constructor resets the world, starts the server, waits
 * for the save data to load and sets the nickname "Rex", which other clients on the relay then
 * see. RawRelayClient opens a second TCP connection and speaks line-based JSON, so a test can
 * check from outside how a room looks. Dispose resets the engine and clears the UserSaveModel
 * singleton.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using GunGodz.SaveLoad;
using GunGodz.Users;
using Photon.Pun;
using Xunit;

namespace GunGodz.Tests
{
    /// <summary>RoomManager with the relay of the stand-in server, as a guest.</summary>
    public class RoomTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so the recorded calls start empty every
        /// time.
        /// </summary>
        private readonly Listener m_listener = new Listener();

        public RoomTests()
        {
            TestWorld.Fresh();
            StandInServer.Start();
            var load = SaveService.Instance.Load();
            // Loading must finish before the nickname is set on User.Instance.
            Assert.True(StandInServer.RunUntil(() => load.IsCompleted));
            User.Instance.Nickname = "Rex";
        }

        public void Dispose()
        {
            UnityEngine.Engine.Reset();
            UserSaveModel.Instance = null;
        }

        private class Listener : IRoomEventsListener
        {
            /// <summary>
            /// Failures are recorded with their code, so a test can compare the exact callback
            /// sequence.
            /// </summary>
            public readonly List<string> Calls = new List<string>();
            public void OnCreatedRoom() => Calls.Add("created");
            public void OnCreateRoomFailed(short code, string message) => Calls.Add("create failed " + code);
            public void OnJoinedRoom() => Calls.Add("joined");
            public void OnJoinRoomFailed(short code, string message) => Calls.Add("join failed " + code);
            public void OnJoinRandomFailed(short code, string message) => Calls.Add("random failed " + code);
            public void OnLeftRoom() => Calls.Add("left");
        }

        private void LeaveAndSeeItGone()
        {
            // Leaving must fire OnLeftRoom and clear the current room, while the connection to the
            // relay stays open.
            RoomManager.Instance.LeaveRoom();
            Assert.True(StandInServer.RunUntil(() => m_listener.Calls.Contains("left")));
            Assert.False(RoomManager.Instance.InRoom);
            Assert.Null(PhotonNetwork.CurrentRoom);
            Assert.True(PhotonNetwork.IsConnected);
        }

        [Fact]
        public void PublicJoinFindsNoMatchThenOpensARoomForTwo()
        {
            RoomManager.Instance.TryConnect();
            // Only this client on the relay: no room left over from another test.
            Assert.True(StandInServer.RunUntil(() => PhotonNetwork.IsConnected && PhotonNetwork.CountOfPlayers == 1));

            // With no open room, the random join fails with code 32760, and RoomManager then
            // creates a room and joins it; the order is checked below.
            RoomManager.Instance.JoinPublicRoom(m_listener);
            Assert.True(StandInServer.RunUntil(() => RoomManager.Instance.InRoom));
            // Waiting for three recorded calls as well as InRoom lets the order check below see
            // the whole sequence.
            Assert.True(StandInServer.RunUntil(() => m_listener.Calls.Count >= 3));

            Assert.Equal(new[] { "random failed 32760", "created", "joined" }, m_listener.Calls);
            var room = PhotonNetwork.CurrentRoom;
            Assert.True(room.IsVisible);
            // A public room is visible, holds two players, and the client that created it is
            // master.
            Assert.Equal(2, room.MaxPlayers);
            Assert.True(PhotonNetwork.IsMasterClient);
            LeaveAndSeeItGone();
        }

        [Fact]
        public void PrivateRoomIsNamedByItsPasswordAndHiddenFromRandomJoins()
        {
            // The GUID keeps the room name unique, because a private room is named by its
            // password.
            string password = "pw-" + Guid.NewGuid().ToString("N");
            // ROOM_MODE_PLAYER shows up on the wire as the player property roomMode with the value
            // ["s","player"].
            RoomManager.Instance.JoinPrivateRoom(password, RoomMessages.ROOM_MODE_PLAYER, m_listener);
            Assert.True(StandInServer.RunUntil(() => RoomManager.Instance.InRoom));

            Assert.Equal(new[] { "created", "joined" }, m_listener.Calls);
            Assert.Equal(password, PhotonNetwork.CurrentRoom.Name);
            Assert.False(PhotonNetwork.CurrentRoom.IsVisible);
            Assert.Equal(RoomManager.PRIVATE_ROOM_MAX_PLAYERS, PhotonNetwork.CurrentRoom.MaxPlayers);

            using (var other = new RawRelayClient())
            {
                // A random join from the second client fails with 32760 because the only room is
                // hidden, but joining by its name succeeds.
                Assert.Equal(32760, (int)other.Ask("{\"op\":\"joinRandom\"}")["code"]);
                var joined = other.Ask($"{{\"op\":\"join\",\"room\":\"{password}\"}}");
                Assert.Equal("joined", (string)joined["ev"]);
                Assert.Equal("Rex", (string)joined["players"][0]["nick"]);
                Assert.Equal("[\"s\",\"player\"]", joined["players"][0]["props"]["roomMode"].ToJsonString());
                // The first client must also see the second player before the room is left.
                Assert.True(StandInServer.RunUntil(() => PhotonNetwork.PlayerList.Length == 2));
            }
            LeaveAndSeeItGone();
        }

        /// <summary>A second client on the relay, speaking its wire protocol directly.</summary>
        private sealed class RawRelayClient : IDisposable
        {
            /// <summary>
            /// The TcpClient connects to the relay's PhotonPort on loopback when it is constructed.
            /// </summary>
            private readonly TcpClient m_tcp = new TcpClient("127.0.0.1", StandInServer.PhotonPort);
            private readonly StreamReader m_reader;
            private readonly StreamWriter m_writer;

            public RawRelayClient()
            {
                // The 10 s receive timeout makes a silent relay raise an IOException from ReadLine
                // instead of hanging the test.
                m_tcp.ReceiveTimeout = 10000;
                m_reader = new StreamReader(m_tcp.GetStream());
                // The "\n" line ending and AutoFlush send each operation right away as one line.
                m_writer = new StreamWriter(m_tcp.GetStream()) { NewLine = "\n", AutoFlush = true };
                // The hello with nick "Other" registers the client before any other operation, and
                // its answer is discarded.
                Ask("{\"op\":\"hello\",\"nick\":\"Other\"}");
            }

            /// <summary>Sends one operation and returns the relay's answer to it (stats lines skipped).</summary>
            public JsonNode Ask(string operation)
            {
                m_writer.WriteLine(operation);
                while (true)
                {
                    // The relay sends "stats" lines in between, so the loop reads until any other
                    // event arrives and treats that as the answer.
                    var message = JsonNode.Parse(m_reader.ReadLine());
                    if ((string)message["ev"] != "stats") return message;
                }
            }

            /// <summary>
            /// Disposing the TcpClient closes the stream that the reader and writer share.
            /// </summary>
            public void Dispose() => m_tcp.Dispose();
        }
    }
}
