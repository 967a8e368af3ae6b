/*
 * Represents one remote device reached through a Server, with its cache, its supported endpoints
 * and a registry of add-on objects. Connect runs a two-step handshake: first identification by
 * user name, then authorization with a password hashed together with the salt and nonce read from
 * ConnectionDetails after the first step. Only after authorization succeeds are the version,
 * endpoint list and schema checksum copied onto the device. Until then the endpoints are the
 * legacy list and the checksum is 0.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Framework.Serialization;
using selraRen.Communication;

namespace selraRen.Model
{
    public partial class RemoteDevice : IRemoteDevice
    {
        [Obsolete] public static string defaultVeltenoVersion = "1.0";

        public enum HandshakeResult
        {
            Authorized = 0,
            NotAuthorized = 1,
            CouldNotConnect = 2
        }

        #region properties
        /// <summary>
        /// Set by a successful Connect. ReadSchema looks up a stored schema under this value only
        /// when it is not 0.
        /// </summary>
        public uint schemaChecksum { get; private set; }

        public string veltenoVersion { get; private set; } = defaultVeltenoVersion;

        public DeviceCache Cache { get; } = new();

        private string[] endpoints = Endpoint.LegacyEndpoints;

        private readonly List<object> _enhancements = new List<object>();

        public readonly Server Remote;
        public RemoteDevice(string ip, int port)
        {
            Remote = new Server(ip, port);
        }
        #endregion

        #region enhancements
        /// <summary>
        /// Allows at most one enhancement per exact runtime type. An instance of a subclass of a
        /// registered type counts as a new type and is accepted.
        /// </summary>
        public bool Enhance(object newClass)
        {
            if (_enhancements.Any(enhancement => enhancement.GetType() == newClass.GetType()))
            {
                return false;
            }

            _enhancements.Add(newClass);
            return true;
        }

        /// <summary>
        /// Returns the first registered object, in insertion order, that is assignable to T, or
        /// null when none is.
        /// </summary>
        public T Enhancement<T>() where T : class
        {
            return _enhancements.FirstOrDefault(enhancement => enhancement is T) as T;
        }

        #endregion

        #region API
        public bool IsSupported(string endpoint)
        {
            return endpoints.Contains(endpoint);
        }

        public ReadOnlyCollection<string> SupportedEndpoints()
        {
            return Array.AsReadOnly(endpoints);
        }


        /// <summary>
        /// Checks run in this order: cancelled, faulted, not completed, then null result. Callers
        /// here await the task first, and awaiting a faulted or cancelled task throws. So for those
        /// callers the null check is the one that decides.
        /// </summary>
        private static bool GenericResponseValidation(Task<List<SerializableForm>> requestTask, [System.Runtime.CompilerServices.CallerMemberName] string callerName = "")
        {
            if (requestTask.IsCanceled)
            {
                Console.WriteLine($"Request {callerName} was cancelled.");
                return false;
            }

            if (requestTask.IsFaulted)
            {
                Console.WriteLine($"Request {callerName} faulted.");
                return false;
            }

            if (!requestTask.IsCompleted)
            {
                Console.WriteLine($"Request {callerName} is not completed.");
                return false;
            }

            if (requestTask.Result is null)
            {
                Console.WriteLine($"Request {callerName} result is null.");
                return false;
            }

            return true;
        }

        #endregion

        #region processor
        public async Task<List<SerializableForm>> Poll()
        {
            return await Remote.Poll();
        }

        public async Task<bool> Subscribe(SerializableForm serializableForm)
        {
            return GenericResponseValidation(Task.FromResult(await Remote.Subscribe(serializableForm)));
        }
        #endregion

        #region connection

        /// <summary>
        /// Passed to both handshake steps and read afterwards by Connect. Any field that is not set
        /// keeps the default shown here.
        /// </summary>
        internal class ConnectionDetails
        {
            internal string salt = string.Empty;

            internal Guid nonce = Guid.Empty;

            internal uint schemaChecksum = 0;

            internal List<SerializableForm> errors = new List<SerializableForm>();

            internal List<String> supportedEndpoints = new List<String>();

            internal string veltenoVersion = defaultVeltenoVersion;
        }

        public void Disconnect()
        {
            Remote.Disconnect();
        }

        public async Task<HandshakeResult> Connect(string withUsername, string withPassword)
        {
            // An open connection is reported as authorized without a new handshake, so version,
            // endpoints and checksum keep their earlier values.
            if (Remote.IsConnected)
            {
                return HandshakeResult.Authorized;
            }

            ConnectionDetails handshakeData = new ConnectionDetails();
            SerializableForm identification = NotationOfHandshake.Identification(SerializableForm.Make, withUsername);

            if (!await Remote.EstablishConnection(handshakeData, identification))
            {
                Log.Error($"Could not reach to: {Remote.ip}:{Remote.port}.");
                return HandshakeResult.CouldNotConnect;
            }

            SerializableForm authorization = PrepareAuthorizationData(handshakeData, withPassword);

            if (!await Remote.AuthorizeConnection(handshakeData, authorization))
            {
                Log.Error($"Connection not authorized:: {Remote.ip}:{Remote.port}");
                return HandshakeResult.NotAuthorized;
            }

            // A failed step returns before this point, leaving the previous values in place.
            veltenoVersion = handshakeData.veltenoVersion;
            endpoints = handshakeData.supportedEndpoints.ToArray();
            schemaChecksum = handshakeData.schemaChecksum;

            return HandshakeResult.Authorized;
        }

        public HandshakeResult ConnectSync(string withUsername, string withPassword)
        {
            // Runs Connect on the thread pool and blocks on Result, so an exception from Connect
            // arrives wrapped in AggregateException.
            Task<HandshakeResult> task = Task.Run(() => Connect(withUsername, withPassword));
            return task.Result;
        }

        /// <summary>
        /// The password hash is SHA-256 over the UTF-8 bytes of salt plus password, written as 64
        /// lowercase hex characters. The proof is SHA-256 over the nonce in default Guid text form
        /// (36 lowercase characters with hyphens) followed by that hex string, again written as
        /// hex. The nonce is sent in the authorization form together with the proof.
        /// </summary>
        internal static SerializableForm PrepareAuthorizationData(ConnectionDetails details, string password)
        {
            SHA256 hashAlgorithm = SHA256.Create();
            byte[] hashedPassword = hashAlgorithm.ComputeHash(Encoding.UTF8.GetBytes(details.salt + password));
            byte[] hashedNonceAndPassword = hashAlgorithm.ComputeHash(Encoding.UTF8.GetBytes(details.nonce.ToString() + HashToString(hashedPassword)));

            return NotationOfHandshake.Authorization(SerializableForm.Make, details.nonce, HashToString(hashedNonceAndPassword));
        }

        /// <summary>
        /// Writes two lowercase hex digits per byte, so byte 10 gives 0a and 255 gives ff. A
        /// 32-byte hash gives 64 characters.
        /// </summary>
        private static string HashToString(byte[] hash)
        {
            string hex = "";
            for (int i = 0; i < hash.Length; i++)
            {
                hex += $"{hash[i]:x2}";
            }

            return hex;
        }
        #endregion
    }
}
