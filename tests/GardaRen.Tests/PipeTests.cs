/*
 * Tests a named-pipe link in which PipeServer and PipeClient open the same name and raise an event
 * for each message from the other side. Handlers feed BlockingCollections so the test can wait for
 * each message with a timeout. One test checks the connect greeting and a message each way; the
 * other checks that a client with no server gives up within its timeout.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using GardaRen;
using Xunit;

public class PipeTests {
    [Fact]
    public void ClientAndServerExchangeMessages() {
        // A fresh Guid in the name keeps this run off any pipe left open by another.
        string name = "gardaren-" + Guid.NewGuid().ToString("N");
        var atServer = new BlockingCollection<PipeMsg>();
        var atClient = new BlockingCollection<PipeMsg>();
        using (var server = new PipeServer(name))
        using (var client = new PipeClient(name)) {
            // Handlers are attached before Start so the ClientConnected greeting, the client's
            // first message, is not lost.
            server.OnClientMsg += atServer.Add;
            client.OnServerMsg += atClient.Add;
            server.Start();
            Assert.True(client.Start(3000));
            Assert.True(atClient.TryTake(out PipeMsg hello, 3000));
            Assert.Equal(PipeMsg.Code.ClientConnected, hello.OpCode);

            // Args are key/value pairs and arrive at the server readable by key.
            client.emit(new PipeMsg(PipeMsg.Code.StartUpdate, "go", new KeyValuePair<string, string>("version", "1.2")));
            Assert.True(atServer.TryTake(out PipeMsg got, 3000));
            Assert.Equal(PipeMsg.Code.StartUpdate, got.OpCode);
            Assert.Equal("go", got.Message);
            Assert.Equal("1.2", got.Args["version"]);

            server.emit(new PipeMsg(PipeMsg.Code.AppServerState, "Running"));
            Assert.True(atClient.TryTake(out PipeMsg state, 3000));
            Assert.Equal(PipeMsg.Code.AppServerState, state.OpCode);
            Assert.Equal("Running", state.Message);
        }
    }

    [Fact]
    public void ClientWithoutServerFailsWithinTimeout() {
        using (var client = new PipeClient("gardaren-none-" + Guid.NewGuid().ToString("N"))) {
            var started = DateTime.Now;
            Assert.False(client.Start(300));
            // Start(300) must fail after about its timeout: no sooner than 250 ms and no later
            // than 2000 ms.
            Assert.InRange((DateTime.Now - started).TotalMilliseconds, 250, 2000);
        }
    }
}
