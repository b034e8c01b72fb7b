/*
 * Tests run the 054_SOLNOTEC YeeLight Pro driver against a YeeLightGateway that speaks line-based
 * JSON over TCP. On start the driver is given ipAddress as host:port. It browses the gateway, then
 * exposes per-light properties and commands according to each light's capabilities. The gateway
 * records each received line in order: the browse comes first, then one "set" line per command.
 * lastSet waits by line count. gateway.Change and gateway.Push send notices to the driver, and
 * waitFor polls properties until those notices are applied.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Tasks;
using Crestron.RAD.Common.BasicDriver;
using CrestronHome;
using Devices;
using Newtonsoft.Json.Linq;
using Xunit;

public class YeeLightProTests : IDisposable
{
    /// <summary>
    /// A new gateway per test instance, on a port picked from 0, keeps the received lines of
    /// different tests apart.
    /// </summary>
    readonly YeeLightGateway gateway = new YeeLightGateway(0);

    public void Dispose() => gateway.Dispose();

    static EntityHost start(string address)
    {
        ABasicDriver.SettingsDirectory = TestSupport.NewSettingsDirectory();
        var host = new EntityHost(EntityHost.EntryPoint(Assembly.Load("054_SOLNOTEC")));
        host.Start(new Dictionary<string, string> { { "ipAddress", address } });
        return host;
    }

    /// <summary>
    /// Most tests link to this test's own gateway. The other overload can target a port where
    /// nothing answers.
    /// </summary>
    EntityHost start() => start("127.0.0.1:" + gateway.Port);

    /// <summary>
    /// The value is read again after waiting, so on a timeout Assert.Equal reports the actual value
    /// instead of a bare false.
    /// </summary>
    static string waitFor(Func<string> read, string expected)
    {
        TestSupport.WaitFor(() => read() == expected);
        return read();
    }

    string lastSet(int count)
    {
        TestSupport.WaitFor(() => gateway.Received.Count >= count);
        return gateway.Received.Last();
    }

    [Fact]
    public void LinkBrowsesTheGatewayAndExposesItsLightsByCapability()
    {
        var host = start();
        // The browse is the first line sent and carries request id 1.
        Assert.Equal("{\"id\":1,\"method\":\"browse\"}", gateway.Received.First());
        Assert.Equal("3 lights", host.Prop("status"));
        Assert.Equal("Living Lamp", host.Prop("light1:name"));
        Assert.Equal("Luna Plus", host.Prop("light1:model"));
        Assert.Equal("4in Smart HK", host.Prop("light2:model"));
        Assert.NotNull(host.Entity.GetCommand("light1:setColor"));
        // Commands follow capability. Light 1 has color, light 2 has temperature but no color, and
        // light 3 has no level.
        Assert.Null(host.Entity.GetCommand("light2:setColor"));
        Assert.NotNull(host.Entity.GetCommand("light2:setTemperature"));
        Assert.Null(host.Entity.GetCommand("light3:setLevel"));
        // Only three lights exist, so light9 and light100 publish nothing.
        Assert.Null(host.Prop("light9:name"));
        Assert.Null(host.Prop("light100:name"));
    }

    [Fact]
    public void NoticesUpdateTheLightsState()
    {
        var host = start();
        // Light 1 reports level 80 once the gateway's initial state has been applied.
        Assert.Equal("80", waitFor(() => host.Prop("light1:level"), "80"));
        gateway.Change(2, new JObject { ["p"] = true, ["l"] = 65, ["ct"] = 6000 });
        Assert.Equal("65", waitFor(() => host.Prop("light2:level"), "65"));
        Assert.Equal("True", host.Prop("light2:isOn"));
        Assert.Equal("6000", host.Prop("light2:temperature"));
    }

    [Fact]
    public void CommandsSendOneSetLineEach()
    {
        var host = start();
        host.Do("light2:setLevel", new Dictionary<string, string> { { "level", "30" } });
        // This is the second request, so id 2. Level 30 is sent together with p true.
        Assert.Equal("{\"id\":2,\"method\":\"set\",\"nodes\":[{\"id\":2,\"nt\":2,\"duration\":0,\"delay\":0,\"set\":{\"p\":true,\"l\":30}}]}", lastSet(2));
        // Waiting for level 30 to be applied matters because each set carries the light's current
        // state. The next temperature set therefore includes "l":30 alongside "ct":5000.
        waitFor(() => host.Prop("light2:level"), "30");
        host.Do("light2:setTemperature", new Dictionary<string, string> { { "kelvin", "5000" } });
        Assert.Contains("\"set\":{\"p\":true,\"l\":30,\"ct\":5000}", lastSet(3));
        waitFor(() => host.Prop("light1:level"), "80");
        host.Do("light1:setColor", new Dictionary<string, string> { { "hue", "240" }, { "saturation", "100" } });
        // A color set also carries the current level of light 1, 80, together with "c":204 for hue
        // 240 and saturation 100.
        Assert.Contains("\"set\":{\"p\":true,\"l\":80,\"c\":204}", lastSet(4));
        host.Do("light3:on");
        // Light 3 has no level capability, so switching it on sends p alone.
        Assert.Contains("\"set\":{\"p\":true}", lastSet(5));
        // The gateway's stored state for light 2 merges both sets with its own m and o keys.
        Assert.Equal(new JObject { ["p"] = true, ["l"] = 30, ["ct"] = 5000, ["m"] = 2, ["o"] = true }.ToString(), gateway.Params(2).ToString());
        // Every line the driver sent parses as JSON.
        Assert.All(gateway.Received, line => JObject.Parse(line));
    }

    [Fact]
    public void LevelZeroSwitchesTheLightOff()
    {
        var host = start();
        // Level 0 turns into p false with no level, and the light reports off.
        host.Do("light1:setLevel", new Dictionary<string, string> { { "level", "0" } });
        Assert.Contains("\"set\":{\"p\":false}", lastSet(2));
        Assert.Equal("False", waitFor(() => host.Prop("light1:isOn"), "False"));
    }

    [Fact]
    public void CaptureIsAcceptedAndChangesNothing()
    {
        var host = start();
        Assert.Equal("80", waitFor(() => host.Prop("light1:level"), "80"));
        // The capture notice names light 1 with level 5. The change for light 3 that follows gives
        // a later notice to wait on, and light 1 still reading 80 afterwards shows the capture
        // changed nothing.
        gateway.Push(new JObject { ["method"] = "capture", ["nodes"] = new JArray(new JObject { ["id"] = 1, ["params"] = new JObject { ["l"] = 5 } }) });
        gateway.Change(3, new JObject { ["p"] = true });
        Assert.Equal("True", waitFor(() => host.Prop("light3:isOn"), "True"));
        Assert.Equal("80", host.Prop("light1:level"));
    }

    [Fact]
    public void NoGatewayIsShownAndANewAddressLinksAgain()
    {
        int free;
        // Disposing the probe frees a port on which nothing then listens.
        using (var probe = new YeeLightGateway(0)) free = probe.Port;
        var host = start("127.0.0.1:" + free);
        // A failed link shows "No gateway at" plus the address and publishes no lights. Applying a
        // working address then links and lists the lights.
        Assert.Equal("No gateway at 127.0.0.1:" + free, host.Prop("status"));
        Assert.Null(host.Prop("light1:name"));
        host.Set("ipAddress", "127.0.0.1:" + gateway.Port);
        host.Apply();
        Assert.Equal("3 lights", host.Prop("status"));
        Assert.Equal("Porch", host.Prop("light3:name"));
    }

    [Fact]
    public void AGatewayThatNeverAnswersTheBrowseIsShownAsNoGateway()
    {
        // This listener accepts connections but never replies to the browse.
        var silent = new TcpListener(IPAddress.Loopback, 0);
        silent.Start();
        string address = "127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port;
        var starting = Task.Run(() => start(address));
        // Start runs on a task so a hang fails the 30-second wait instead of blocking the test
        // run.
        Assert.True(starting.Wait(TimeSpan.FromSeconds(30)));
        Assert.Equal("No gateway at " + address, starting.Result.Prop("status"));
        // The listener is stopped only after the status has been read.
        silent.Stop();
    }
}
