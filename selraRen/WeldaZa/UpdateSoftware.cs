/*
 * Uploads files to a remote device's file system and deletes libraries from it. Each upload takes
 * its target path from the file itself. A .bin name goes to the fixed system update path, and any
 * other file must parse as a PE library and goes into the libraries folder, named after its
 * assembly. Removal builds the same library path from the library name and sends a file delete
 * request, whose response NeeError validates.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Framework.Serialization;
using selraRen.Model;
using PEUtilities;

namespace selraRen.WeldaZa
{
    public static class UpdateSoftware
    {
        private const string pathToLibs = "/system/libraries/";
        private const string pathToSysUpdate = "/system/update/update.bin";

        public static async Task<bool> UploadSoftware(this WeldaZa self, params string[] filesToUpload)
        {
            if (filesToUpload == null || filesToUpload.Length == 0)
            {
                Log.Error("Empty parameter for Upload Software");
                return false;
            }

            bool result = true;
            foreach (string filePath in filesToUpload)
            {
                // With &= the loop keeps going after a failure, so every file is tried, and any
                // single failure makes the result false.
                result &= await Upload( self.device, filePath);
            }

            return result;
        }

        private static async Task<bool> Upload(RemoteDevice device, string filePath)
        {
            if (!ExtractLibraryName(filePath, out string destination))
            {
                return false;
            }

            // ReadAllBytes throws on a missing or unreadable file, and the exception propagates
            // out of UploadSoftware.
            byte[] data = File.ReadAllBytes(filePath);
            return await PutFileRequest.PutFile(device, destination, data);
        }

        private static bool ExtractLibraryName(string filePath, out string destination)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                Log.Error("Empty filepath for software update.");
                destination = null;
                return false;
            }

            // The match is case-sensitive, so a name ending in ".BIN" does not count as an update
            // and is parsed as a library instead.
            if (filePath.EndsWith(".bin"))
            {
                destination = pathToSysUpdate;
                return true;
            }

            PEParser parse = new PEParser(filePath);
            if (!parse.IsValid)
            {
                Log.Error(filePath + " is not valid library file");
                destination = null;
                return false;
            }

            // Example: a file whose assembly name is Motion is sent to
            // /system/libraries/Motion.pe, whatever the file itself is called.
            destination = pathToLibs + parse.GetAssemblyName() + ".pe";
            return true;
        }

        public static async Task<bool> RemoveSoftware(this WeldaZa self, params Library[] librariesToRemove)
        {
            if (librariesToRemove == null || librariesToRemove.Length == 0)
            {
                return false;
            }

            bool isAllSuccess = true;
            bool isAnySuccess = false;

            foreach (Library removable in librariesToRemove)
            {
                bool isRemoveSuccess = await Remove( self.device, removable);
                isAllSuccess &= isRemoveSuccess;
                isAnySuccess |= isRemoveSuccess;
            }

            // Every library is still attempted, but one failed removal among several makes the
            // result false.
            return isAllSuccess & isAnySuccess;
        }

        private static async Task<bool> Remove(RemoteDevice controller, Library toBeRemoved)
        {
            // A library is refused without sending any request if it is null, ships with the
            // system, or is not in the cached schema's library list.
            if ( toBeRemoved == null ||                    toBeRemoved.IsDeliveredWithSystem ||
                 !controller.Cache.Schema.Libraries.Contains(toBeRemoved))
            {
                return false;
            }

            string path       = pathToLibs + toBeRemoved.Name + ".pe";
            var    parameters = new SerializableForm(DataMarker.FolderItem, new object[] { path }, null);

            var request = controller.Remote.FileDelete(parameters);
            await request;
            // The request is awaited first, so ValidateResponse inspects a finished task.
            return NeeError.ValidateResponse(request);
        }
    }
}
