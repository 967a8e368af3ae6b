/*
 * Uploads a byte array to a path on a remote device in 64 KiB pieces, one request at a time. Each
 * request carries the destination, the piece and its byte offset. A failing piece stops the
 * upload, and PutFile logs the error and returns false.
 */
using Framework.Serialization;
using selraRen.Communication;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace selraRen.Model
{
    public static class PutFileRequest
    {
        public static async Task<bool> PutFile(this RemoteDevice self, string destinationPath, byte[] content)
        {
            try
            {
                return await Put(self, destinationPath, content);

            }
            catch (Exception fragmentationFailed)
            {
                Log.Error($"Could not upload file to {destinationPath}", fragmentationFailed);

                return false;
            }

        }

        static async Task<bool> Put(RemoteDevice device, string destination, byte[] content)
        {
            int alreadySend = 0;
            while (alreadySend < content.Length)
            {
                // For 150000 bytes this sends 65536 bytes at offset 0, 65536 at 65536 and 18928 at
                // 131072. Empty content sends nothing and still reports true.
                byte[] nextChunk = content.Skip(alreadySend).Take(65536).ToArray();
                await PutChunk(device.Remote, destination, nextChunk, alreadySend);

                alreadySend += nextChunk.Length;
            }

            return true;
        }

        static async Task PutChunk(Server server, string destination, byte[] nextChunk, int offset)
        {
            SerializableForm filePutRequest = new SerializableForm(DataMarker.PutFileRequest, new object[] { destination, nextChunk, offset });
            var request =  server.FilePut(filePutRequest);
            // A faulted request rethrows here; otherwise the response is checked for a null result
            // and for error forms.
            await request;
            if ( ! NeeError.ValidateResponse(request))
            {
                throw new ArgumentException("Bad response for FilePut request");
            }
        }
    }
}
