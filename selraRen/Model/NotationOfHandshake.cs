/*
 * Builds and reads the forms of the connection handshake. The outgoing helpers wrap a username, or
 * a nonce with a password hash, into marked forms. The readers take the nonce, salt and version
 * from the device's connection reply, and the session id, endpoint list and schema checksum from
 * the authorization reply. On a malformed reply the readers log, fill their outputs with empty
 * defaults and return false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Framework.Serialization;
using selraRen.Communication;

namespace selraRen.Model
{
    static class NotationOfHandshake
    {
        internal static SerializableForm Authorization(this SerializableForm.StaticExtensionAnchor _, Guid nonce, string passwordHash)
        {
            // The nonce travels as its string form, next to the password hash.
            return new SerializableForm(DataMarker.AuthorizationRequest, new object[] { nonce.ToString(), passwordHash });
        }

        internal static SerializableForm Identification(this SerializableForm.StaticExtensionAnchor _, string username)
        {
            return new SerializableForm(DataMarker.AuthenticationData, new object[] { username });
        }

        internal static bool ExtractConnectionParams(this SerializableForm[] data, out Guid nonce, out string salt, out string veltenoVersion)
        {
            try
            {
                var fromCollection = data[0].elements.ToList();

                // The first nested element carries the nonce and salt and the last carries the
                // version; with a single element, both reads use that same element.
                string idString = fromCollection.First().data[0].ToString();
                nonce = Guid.Parse(idString);
                salt = fromCollection.First().data[1].ToString();
                veltenoVersion = fromCollection.Last().data[0].ToString();
                return true;
            }
            catch (Exception ex)
            {
                nonce = Guid.Empty;
                salt = string.Empty;
                veltenoVersion = string.Empty;

                Log.Error("Failed to connect with device", ex);
                return false;
            }
        }

        internal static bool ExtractAuthorizationResponse(this SerializableForm[] data, out string sessionId,
                                                                                        out List<string> supportedEndpoints,
                                                                                        out uint schemaChecksum)
        {
            try
            {
                var response = data[0].elements.First();
                sessionId = response.data[0].ToString();

                supportedEndpoints = response.elements.Endpoints().ToList();

                // The checksum is optional and defaults to 0; when present it must be a boxed
                // uint.
                schemaChecksum = response.data.Length > 1 ? (uint) response.data[1] : 0;

                return true;
            }
            catch (Exception ex)
            {
                sessionId = string.Empty;
                supportedEndpoints = null;
                schemaChecksum = 0;
                Log.Error("Wrong authorization data in response", ex);
                return false;
            }

        }
        static string[] Endpoints(this SerializableCollection fromData)
        {
            // With no endpoint entries the legacy endpoint list is used instead.
            if (fromData == null || fromData.Count == 0)
            {
                return Endpoint.LegacyEndpoints;
            }

            string[] endpoints = new string[fromData.Count];

            for (int i = 0; i < fromData.Count; i++)
            {
                // Each nested element contributes its first value as an endpoint name.
                endpoints[i] = fromData.ToArray()[i].data[0].ToString();
            }

            return endpoints;
        }

        internal static string[] ExtractSupportedEndpoints(this List<SerializableForm> data)
        {
            object[] veltenoData = data.VeltenoData();
            
            // A GuidData form with fewer than two values, or no such form, falls back to the
            // legacy list. Otherwise data[1] is returned, or null if it is not a string array.
            if (veltenoData.Length <= 1)
            {
                return Endpoint.LegacyEndpoints;
            }

            return veltenoData[1] as string[];
        }


        /// <summary>
        /// A null list, or one with no GuidData form, gives the empty array.
        /// </summary>
        static object[] VeltenoData(this List<SerializableForm> fromSerializedData) => ((fromSerializedData?.Where(serialized => serialized.marker == DataMarker.GuidData))?.FirstOrDefault())?.data ?? new object[0];
    }
}
