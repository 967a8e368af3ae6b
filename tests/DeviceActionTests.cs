/*
 * Tests the requests that act on the device: invoking actions and restarting, uploading and
 * removing software, reading and deleting files, adding logs, renaming, and the requests the
 * device refuses. Each test gets a device and a connected client from DeviceStand.Connected and
 * disconnects at the end. In the data these tests use, element 3 is Arm, 4 is Shoulder, 5 is Elbow
 * and 6 is Shift. Several checks read the device's own fields, such as sessions, files and
 * handlers, instead of going through the client.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Framework.Serialization;
using selraRen.Model;
using selraRen.WeldaZa;
using Xunit;

namespace Tests
{
    public class DeviceActionTests
    {
        /// <summary>
        /// Builds a form that holds only a path in data[0], which is where the device's file and
        /// folder handlers read the path from.
        /// </summary>
        static SerializableForm PathOf(string path) => new SerializableForm(DataMarker.FolderItem, new object[] { path });

        /// <summary>
        /// Takes data[0] of each form as a string; for error, log and folder-item forms this is the
        /// message, the log text or the file path.
        /// </summary>
        static string[] Messages(System.Collections.Generic.List<SerializableForm> forms) => forms.Select(form => (string)form.data[0]).ToArray();

        [Fact]
        public async Task InvokesActionsAndRestarts()
        {
            var (device, client) = await DeviceStand.Connected();
            var elbow = client.Element("Elbow");
            var home = elbow.Actions().First(action => action.Name == "Home");
            // Invoke writes the value into the log text using its default string form, so 5.0
            // shows up in the next assertion as "5".
            home.SetValueForInvoke(5.0);
            Assert.True(await client.InvokeRemoteAction(home, elbow));
            Assert.Contains("Home invoked on Elbow with 5", Messages(await client.Remote.Logs()));
            // An action of another element is refused before any request; the device refuses an unknown one.
            Assert.False(await client.InvokeRemoteAction(home, client.Element("Device")));
            // The client check is bypassed here by sending a Method form directly. The device
            // finds no action slot named Fly on Elbow's prototype or its extensions, so it answers
            // with a single error form.
            Assert.Equal(new[] { "Elbow has no action Fly" },
                Messages(await client.Remote.Invoke(new SerializableForm(DataMarker.Method, new object[] { elbow.Id, "Fly", null }))));

            // The test expects an empty Version, which is 0.0.
            Assert.Equal(new Version(), client.System().Version());
            // Restarting the DeviceService element clears every session on the device. Without
            // credentials the client does not log in again, so no sessions are left.
            Assert.True(await client.System().Restart());
            Assert.Empty(device.sessions);
            client.Disconnect();
        }

        [Fact]
        public async Task RestartWithCredentialsReconnects()
        {
            var (device, client) = await DeviceStand.Connected();
            // A restart action that fails is not waited for.
            var invoke = device.handlers["Invoke"];
            // The Invoke handler is replaced for this one call so that the restart action answers
            // with an error form; the original handler is restored right after.
            device.handlers["Invoke"] = _ => new[] { DeviceStandIn.Device.Error("Restart refused") };
            Assert.False(await client.System().Restart(DeviceStand.User, DeviceStand.Password));
            device.handlers["Invoke"] = invoke;

            // After the restart the device answers 503 for about two seconds. The client has to
            // wait through that, log in with the credentials and read the application again, which
            // the next three checks confirm.
            Assert.True(await client.System().Restart(DeviceStand.User, DeviceStand.Password));
            Assert.True(client.Remote.IsConnected);
            Assert.Single(device.sessions);
            Assert.Contains(client.Cache.Application, element => element.Name == "Elbow");
            client.Disconnect();
        }

        [Fact]
        public async Task UploadsSoftwareInChunks()
        {
            var (device, client) = await DeviceStand.Connected();
            var folder = Directory.CreateTempSubdirectory().FullName;
            // The library is stored on the device under the name built into it, Gripper.pe, not
            // under the local file name gripper.pe.
            var library = new PeLayout().Build(new Version(1, 0, 0, 0), "Gripper");
            // The update is 150000 bytes counting up and wrapping at 256, for example index 256
            // gives 0. PutFile grows the file to offset plus chunk length, so the equality check
            // only passes if every chunk lands at its own offset.
            var update = Enumerable.Range(0, 150000).Select(index => (byte)index).ToArray();
            var broken = library.ToArray();
            // Flipping the lowest bit of the last byte makes the library invalid.
            broken[^1] ^= 1;
            File.WriteAllBytes(Path.Combine(folder, "gripper.pe"), library);
            File.WriteAllBytes(Path.Combine(folder, "firmware.bin"), update);
            File.WriteAllBytes(Path.Combine(folder, "broken.pe"), broken);

            Assert.True(await client.System().UploadSoftware(Path.Combine(folder, "gripper.pe"), Path.Combine(folder, "firmware.bin")));
            Assert.Equal(library, device.files["/system/libraries/Gripper.pe"]);
            Assert.Equal(update, device.files["/system/update/update.bin"]);

            var count = device.files.Count;
            Assert.False(await client.System().UploadSoftware(Path.Combine(folder, "broken.pe")));
            // The unchanged file count shows that an invalid library is rejected before anything
            // is written.
            Assert.Equal(count, device.files.Count);
            // Calling UploadSoftware with no files at all fails.
            Assert.False(await client.System().UploadSoftware());
            Directory.Delete(folder, true);
            client.Disconnect();
        }

        [Fact]
        public async Task RemovesOnlyNonSystemLibrariesOfTheSchema()
        {
            var (device, client) = await DeviceStand.Connected();
            var libraries = client.Cache.Schema.Libraries.ToDictionary(library => library.Name);
            Assert.True(await client.System().RemoveSoftware(libraries["Robotics.Arm"]));
            Assert.False(device.files.ContainsKey("/system/libraries/Robotics.Arm.pe"));
            // The .pe file is already gone, so a second removal of the same library fails.
            Assert.False(await client.System().RemoveSoftware(libraries["Robotics.Arm"]));

            // Library.Core is refused, and its file is still there at the end of the test.
            Assert.False(await client.System().RemoveSoftware(libraries["Library.Core"]));
            var (_, other) = await DeviceStand.Connected();
            // A library taken from a second client's schema is not part of this client's schema,
            // so it is refused.
            Assert.False(await client.System().RemoveSoftware(other.Cache.Schema.Libraries.Last()));
            Assert.True(device.files.ContainsKey("/system/libraries/Library.Core.pe"));
            other.Disconnect();
            client.Disconnect();
        }

        [Fact]
        public async Task ReadsListsAndDeletesFiles()
        {
            // With read: false the client connects without reading the application, which is
            // enough for file and log requests.
            var (_, client) = await DeviceStand.Connected(read: false);
            var file = Assert.Single(await client.Remote.FileGet(PathOf("/system/libraries/Library.IO.pe")));
            // A FileData form holds the path and then the file's bytes; this library file's
            // content is expected to be the UTF-8 bytes of its name.
            Assert.Equal("Library.IO"u8.ToArray(), file.data[1]);
            Assert.Contains("/system/libraries/Robotics.Arm.pe", Messages(await client.Remote.Folder(PathOf("/system/libraries/"))));

            // File/Delete only answers with an error for a path it cannot remove, so an empty
            // answer means the delete succeeded.
            Assert.Empty(await client.Remote.FileDelete(PathOf("/system/libraries/Library.IO.pe")));
            // Folder listing matches files by path prefix, so listing "/system/" also covers the
            // files under /system/libraries/.
            Assert.DoesNotContain("/system/libraries/Library.IO.pe", Messages(await client.Remote.Folder(PathOf("/system/"))));
            await client.Remote.FolderDelete(PathOf("/system/libraries/"));
            Assert.Empty(await client.Remote.Folder(PathOf("/system/libraries/")));
            client.Disconnect();
        }

        [Fact]
        public async Task KeepsAddedLogs()
        {
            var (_, client) = await DeviceStand.Connected(read: false);
            Assert.Empty(await client.Remote.AddPtfLog(new SerializableForm(DataMarker.LogData, new object[] { "arm calibrated" })));
            Assert.Equal(new[] { "arm calibrated" }, Messages(await client.Remote.Logs()));
            client.Disconnect();
        }

        [Fact]
        public async Task RenamesAndRefusesWhatTheDeviceDoesNotCarryOut()
        {
            var (_, client) = await DeviceStand.Connected();
            // Element 5 is renamed; the check after reading the application shows that its
            // prototype stays Joint.
            Assert.Empty(await client.Remote.Rename(new SerializableForm(DataMarker.RenameData, new object[] { (ushort)5, "Forearm" })));
            Assert.True(await client.ReadApplication());
            Assert.Equal("Joint", client.Element("Forearm").Prototype.ClassName);

            // FB/Link is among the refused requests, and its answer is a single ErrorData form
            // whose first field names the request.
            var refused = Assert.Single(await client.Remote.Link(new SerializableForm(DataMarker.ExisitingLinkData, new object[] { (ushort)4, (byte)0, (ushort)5, (byte)0 })));
            Assert.Equal((DataMarker.ErrorData, "FB/Link is not carried out by the device stand-in"), (refused.marker, refused.data[0]));
            refused = Assert.Single(await client.Remote.Transform(new SerializableForm(DataMarker.ObjectIdsData, new object[] { (ushort)5 })));
            Assert.Equal("Extension/Transform is not carried out by the device stand-in", refused.data[0]);
            client.Disconnect();
        }
    }
}
