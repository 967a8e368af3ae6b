/*
 * Exercises RemoteDevice against a device that DeviceStand starts on a loopback port. The tests
 * cover the handshake outcomes, reading the schema and keeping it on disk, and reading the
 * application tree with its links, tags and slot flags. They also cover the server's handling of a
 * device that is busy or refuses the session. Most tests get a connected client from
 * DeviceStand.Connected, which can read the schema and application first. The tests then change
 * the device's handler table, busy window or session list to steer its answers.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Framework.Serialization;
using selraRen.Model;
using Xunit;

namespace Tests
{
    public class DeviceReadTests
    {
        [Fact]
        public async Task ConnectsAuthorizesAndDisconnects()
        {
            // Each test starts its own device on a fresh port, so handlers, sessions and counters
            // are not shared between tests.
            var (device, port) = DeviceStand.Start();
            var client = new RemoteDevice("127.0.0.1", port);
            var changes = 0;
            // Counts every connection change from here on; the total is checked after Disconnect.
            client.Remote.OnConnectionChange += _ => changes++;
            // Before the device names its endpoints, the legacy list decides.
            Assert.True(client.IsSupported("Authorize"));

            // A wrong password fails the handshake as NotAuthorized and must leave the link
            // closed, which the next line checks.
            Assert.Equal(RemoteDevice.HandshakeResult.NotAuthorized, await client.Connect(DeviceStand.User, "wrong"));
            Assert.False(client.Remote.IsConnected);
            Assert.Equal(RemoteDevice.HandshakeResult.Authorized, client.ConnectSync(DeviceStand.User, DeviceStand.Password));
            Assert.True(client.Remote.IsConnected);
            // Once authorized, the endpoint list comes from the device, so Schema is supported and
            // Transform is not.
            Assert.Contains("FB/Tree", client.SupportedEndpoints());
            Assert.True(client.IsSupported("Schema"));
            Assert.False(client.IsSupported("Transform"));
            Assert.Equal("2.4.1", client.veltenoVersion);

            client.Disconnect();
            Assert.False(client.Remote.IsConnected);
            // Three changes are counted over the failed attempt, the authorized connect and the
            // disconnect together.
            Assert.Equal(3, changes);
            device.Stop();

            // FreePort stops its probe listener before returning, so nothing listens on that port
            // and the handshake ends as CouldNotConnect.
            Assert.Equal(RemoteDevice.HandshakeResult.CouldNotConnect, await new RemoteDevice("127.0.0.1", DeviceStand.FreePort()).Connect("a", "b"));
        }

        [Fact]
        public async Task ReadsTheSchemaAndKeepsItOnDisk()
        {
            // With read: false the schema is still unread, so ReadSchema is tested here.
            var (device, client) = await DeviceStand.Connected(read: false);
            Assert.True(await client.ReadSchema());

            // ToDictionary throws if two libraries share a name, so this line also checks that the
            // names are distinct.
            var libraries = client.Cache.Schema.Libraries.ToDictionary(library => library.Name);
            Assert.True(libraries["Library.Core"].IsDeliveredWithSystem);
            Assert.False(libraries["Robotics.Arm"].IsDeliveredWithSystem);
            Assert.Equal(new Version(1, 2, 0, 0), libraries["Robotics.Arm"].Version);

            Assert.True(client.Cache.FindPrototype(out var joint, "Joint"));
            Assert.Equal(("Robotics.Arm", ElementPrototype.Kind.Component), (joint.AssemblyName, joint.Category));
            Assert.Equal(new[] { "Angle", "Target", "Enabled" }, joint.Slots.Select(slot => slot.Name));
            Assert.Equal(typeof(double), joint.Slots[0].ValueType);
            Assert.Equal(180.0, joint.Slots[0].Attributes.Single(attribute => attribute.Name == "MaxValue").ValueObject);
            Assert.Equal("Home", Assert.Single(joint.Actions).Name);
            // Naming the assembly narrows the search; Joint asked for under Library.Core is not
            // found two lines on.
            Assert.True(client.Cache.FindPrototype(out var limiter, "Limiter", "Robotics.Arm"));
            Assert.Equal(ElementPrototype.Kind.Extension, limiter.Category);
            Assert.False(client.Cache.FindPrototype(out _, "Joint", "Library.Core"));

            // The schema is kept under its checksum; a later read takes it from there.
            var cached = Path.Combine(SchemaCacheStorage.SchemaCachePath, client.schemaChecksum + ".schema");
            // The file holds exactly the bytes of the device's schema list serialized as one
            // SerializableCollection.
            Assert.Equal(new SerializableCollection((await client.Remote.Schema()).ToArray()).Serialize(), File.ReadAllBytes(cached));
            // With the Schema handler gone the device cannot answer. A successful second read and
            // a found Limiter therefore show that the schema came from the cached file, and a
            // direct Schema call returns null.
            device.handlers.Remove("Schema");
            Assert.True(await client.ReadSchema());
            Assert.True(client.Cache.FindPrototype(out _, "Limiter"));
            Assert.Null(await client.Remote.Schema());
        }

        [Fact]
        public async Task ReadsTheApplication()
        {
            var (_, client) = await DeviceStand.Connected();
            var app = client.Element("App");
            Assert.Null(app.Parent);
            Assert.Equal(new[] { "Device", "Arm", "Shift" }, app.Children.Select(child => child.Name));

            var shoulder = client.Element("Shoulder");
            var elbow = client.Element("Elbow");
            Assert.Equal(("Arm", "Joint"), (elbow.Parent.Name, elbow.Prototype.ClassName));
            Assert.Equal("Limiter", Assert.Single(elbow.Extenstions).ClassName);
            Assert.Equal(new object[] { 45.0, 30.0, false, 60.0 }, elbow.Slots.Select(slot => slot.Value));
            // The elbow's Target slot takes its value from the shoulder's Angle slot; the incoming
            // link resolves to that same slot object.
            Assert.Same(shoulder.Slots[0], elbow.Slots[1].IngoingLink);
            // A link from an element later in the tree is kept too.
            Assert.Same(elbow.Slots[3], shoulder.Slots[1].IngoingLink);
            // Slot metadata drives these checks: the elbow's Angle is hidden yet writable, while
            // the shoulder's third slot is read-only.
            Assert.True(elbow.Slots[0].IsHidden() && !elbow.Slots[0].IsReadonly());
            Assert.True(shoulder.Slots[2].IsReadonly());
            Assert.Equal(new[] { "Home", "Reset" }, elbow.Actions().Select(action => action.Name));

            Assert.True(shoulder.Optional.First(out Tag[] tags));
            Assert.Equal(("site", "zone", (object)"A"), (tags[0].Namespace, tags[0].Name, tags[0].TheValue));
            Assert.Equal(1004UL, shoulder.PersistentId);

            // FindElement searches the application by prototype; given a name it returns that
            // element, and without one the shoulder is returned.
            Assert.True(client.Cache.FindPrototype(out var joint, "Joint"));
            Assert.True(client.Cache.FindElement(out var found, joint, "Elbow"));
            Assert.Same(elbow, found);
            Assert.True(client.Cache.FindElement(out found, joint));
            Assert.Same(shoulder, found);

            // A prototype missing from the schema leaves its slots without a definition.
            client.Cache.Schema.Elements = client.Cache.Schema.Elements.Where(prototype => prototype.ClassName != "Limiter").ToList();
            Assert.True(await client.ReadApplication());
            Assert.Equal(((string)null, (object)60.0), (client.Element("Elbow").Slots[3].Name, client.Element("Elbow").Slots[3].Value));
            client.Disconnect();
        }

        [Fact]
        public async Task ServerRetriesBusyAnswersAndDropsRefusedSessions()
        {
            // A client that never connected gets null from Tree instead of an exception.
            Assert.Null(await new RemoteDevice("127.0.0.1", DeviceStand.FreePort()).Remote.Tree());

            var (device, client) = await DeviceStand.Connected(read: false);
            // The device answers busy for 1.5 seconds. The call must still succeed, and taking at
            // least 2000 ms shows the client retried past the window instead of failing.
            device.restartingUntil = DateTime.Now.AddSeconds(1.5);
            var clock = Stopwatch.StartNew();
            Assert.NotNull(await client.Remote.Tree());
            Assert.True(clock.ElapsedMilliseconds >= 2000);

            var changes = 0;
            client.Remote.OnConnectionChange += _ => changes++;
            // Forgetting all sessions makes the device refuse the client's session: Tree returns
            // null, the link is marked closed and exactly one change is raised.
            device.sessions.Clear();
            Assert.Null(await client.Remote.Tree());
            Assert.False(client.Remote.IsConnected);
            Assert.Equal(1, changes);
        }
    }
}
