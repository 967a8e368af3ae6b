/*
 * Serves a device over HTTP on 127.0.0.1. The constructor loads DeviceData from a file, prepares
 * each element's slot values, meta list and tag forms, and builds the schema forms once, with a
 * checksum taken from the first four bytes of their SHA-256. Start runs a background thread that
 * passes each request to Serve on the thread pool. Serve reads the elements of the body's first
 * form and, under one lock, answers 503 while restartingUntil is ahead, lets Connect and Authorize
 * through without a session, and otherwise needs a known Session-Id and a registered endpoint. A
 * handler that throws still gives status 200, with an ErrorData form, and every answer is wrapped
 * in one Response form.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Framework.Serialization;

namespace DeviceStandIn
{
    /// <summary>
    /// The device: its state, its sessions and one handler per endpoint. A request's body is one form
    /// marked with the endpoint's request marker whose elements are the parameters; a reply is a
    /// collection whose first form, marked Response, holds the answer's forms.
    /// </summary>
    internal partial class Device
    {
        private const string AddressBase = "/velteNo/";

        private readonly DeviceData state;
        private readonly HttpListener listener = new();
        private readonly object access = new();
        internal readonly Dictionary<string, Func<SerializableForm[], IEnumerable<SerializableForm>>> handlers;
        private readonly Dictionary<Guid, (string user, string salt)> attempts = new();
        private readonly SerializableForm[] schema;
        private readonly uint schemaChecksum;

        internal readonly HashSet<Guid> sessions = new();
        /// <summary>While the device restarts it answers every request with 503 and a Retry-After.</summary>
        internal DateTime restartingUntil = DateTime.MinValue;

        public Device(string dataFile)
        {
            state = DeviceData.Read(dataFile);
            foreach (var element in state.elements)
                Load(element);
            foreach (var library in state.libraries)
                files[$"/system/libraries/{library.name}.pe"] = Encoding.UTF8.GetBytes(library.name);

            schema = SchemaForms().ToArray();
            schemaChecksum = BitConverter.ToUInt32(SHA256.HashData(new SerializableCollection(schema).Serialize()), 0);

            handlers = new()
            {
                ["Schema"] = _ => schema,
                ["Libraries"] = _ => state.libraries.Select(library => new SerializableForm(DataMarker.LibraryData, new object[] { library.name, library.version })),
                ["FB/Tree"] = _ => new[] { new SerializableForm(DataMarker.TreeData, null, new SerializableCollection(state.elements.Select(ElementForm).ToArray())) },
            };
            AddHandlers();
        }

        public void Start(int port)
        {
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            new Thread(Listen) { IsBackground = true, Name = "device" }.Start();
        }

        public void Stop() => listener.Close();

        private void Listen()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; }
                Task.Run(() => Serve(context));
            }
        }

        private void Serve(HttpListenerContext context)
        {
            using var response = context.Response;
            var body = new MemoryStream();
            context.Request.InputStream.CopyTo(body);
            var endpoint = context.Request.Url.AbsolutePath.Substring(AddressBase.Length);
            var parameters = body.Length == 0 ? new SerializableForm[0]
                : body.ToArray().Deserialize().First().elements?.ToArray() ?? new SerializableForm[0];
            Guid.TryParse(context.Request.Headers["Session-Id"], out var session);

            HttpStatusCode status;
            IEnumerable<SerializableForm> answer = null;
            lock (access)
            {
                var restartRemaining = restartingUntil - DateTime.Now;
                if (restartRemaining > TimeSpan.Zero)
                {
                    status = HttpStatusCode.ServiceUnavailable;
                    response.AddHeader("Retry-After", Math.Ceiling(restartRemaining.TotalSeconds).ToString());
                }
                else if (endpoint == "Connect")
                    (status, answer) = (HttpStatusCode.OK, Connect(parameters));
                else if (endpoint == "Authorize")
                    status = (answer = Authorize(parameters)) == null ? HttpStatusCode.Unauthorized : HttpStatusCode.OK;
                else if (!sessions.Contains(session))
                    status = HttpStatusCode.Unauthorized;
                else if (!handlers.TryGetValue(endpoint, out var handler))
                    status = HttpStatusCode.NotFound;
                else
                {
                    currentSession = session;
                    (status, answer) = (HttpStatusCode.OK, Handle(handler, parameters).ToArray());
                }
            }

            response.StatusCode = (int)status;
            if (answer != null)
            {
                var bytes = new SerializableForm(DataMarker.Response, null, new SerializableCollection(answer.ToArray())).Serialize();
                response.OutputStream.Write(bytes);
            }
        }

        /// <summary>A request the handler cannot read is answered with an error form.</summary>
        private static IEnumerable<SerializableForm> Handle(Func<SerializableForm[], IEnumerable<SerializableForm>> handler, SerializableForm[] parameters)
        {
            try { return handler(parameters).ToArray(); }
            catch (Exception failure) { return new[] { Error($"Request failed: {failure.Message}") }; }
        }

        internal static SerializableForm Error(string message) => new SerializableForm(DataMarker.ErrorData, new object[] { message });

        #region Connection

        /// <summary>Each attempt gets a fresh nonce and salt: the nonce and salt, then the version.</summary>
        private IEnumerable<SerializableForm> Connect(SerializableForm[] parameters)
        {
            var nonce = Guid.NewGuid();
            var salt = Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(8));
            attempts[nonce] = (parameters.First().data[0] as string, salt);
            return new[]
            {
                new SerializableForm(DataMarker.AuthorizationData, new object[] { nonce.ToString(), salt }),
                new SerializableForm(DataMarker.VelteNoInfoData, new object[] { state.version }),
            };
        }

        /// <summary>
        /// The proof is SHA-256 over the nonce text and the lowercase hex of SHA-256(salt + password);
        /// a right one opens a session: its id and the schema checksum, with the endpoints served.
        /// </summary>
        private IEnumerable<SerializableForm> Authorize(SerializableForm[] parameters)
        {
            var data = parameters.First().data;
            if (!Guid.TryParse(data[0] as string, out var nonce) || !attempts.Remove(nonce, out var attempt) || attempt.user != state.user)
                return null;

            string Hash(string text) => Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(text)));
            if (data[1] as string != Hash(nonce + Hash(attempt.salt + state.password)))
                return null;

            var session = Guid.NewGuid();
            sessions.Add(session);
            var endpoints = handlers.Keys.Select(name => new SerializableForm(DataMarker.ServiceSchema, new object[] { name })).ToArray();
            return new[] { new SerializableForm(DataMarker.AuthorizationData, new object[] { session.ToString(), schemaChecksum }, new SerializableCollection(endpoints)) };
        }

        #endregion

        #region Schema and application

        private IEnumerable<SerializableForm> SchemaForms()
        {
            object[] Attributes(IEnumerable<AttributeData> attributes)
                => attributes.Select(attribute => (object)new object[] { DeviceData.TypeOf(attribute.type), attribute.name, attribute.Value() }).ToArray();

            foreach (var library in state.libraries)
                yield return new SerializableForm(DataMarker.LibrarySchema, new object[] { $"{library.name}, Version={library.version}", library.visible });

            foreach (var prototype in state.prototypes)
            {
                var slots = new SerializableCollection(prototype.slots.Select(slot =>
                    new SerializableForm(DataMarker.SlotSchema, new object[] { slot.name, DeviceData.TypeOf(slot.type), Attributes(slot.attributes) })).ToArray());
                // Components and services keep the id at 4 and the interfaces at 5, extensions at 6 and 7.
                yield return prototype.kind == "Extension"
                    ? new SerializableForm(DataMarker.ExtensionSchema, new object[] { prototype.kind, prototype.name, null, Attributes(prototype.attributes), null, null, prototype.id, prototype.interfaces }, slots)
                    : new SerializableForm(prototype.kind == "Service" ? DataMarker.ServiceSchema : DataMarker.ComponentSchema,
                        new object[] { prototype.kind, prototype.name, null, Attributes(prototype.attributes), prototype.id, prototype.interfaces }, slots);
            }
        }

        private void Load(ElementData element)
        {
            var slots = state.Slots(element);
            element.slotValues = slots.Select((slot, index) => index < element.values.Count ? DeviceData.Convert(element.values[index], slot.type) : null).ToArray();
            element.meta.AddRange(Enumerable.Repeat(0u, Math.Max(0, slots.Count - element.meta.Count)));
            foreach (var tag in element.tags)
                element.tagForms.Add(TagForm(tag.@namespace, tag.name, tag.flags, new SerializableForm(DataMarker.TagValue,
                    new[] { tag.type, tag.type == "Integer" ? tag.value.GetInt32() : tag.type == "Marker" ? null : DeviceData.Convert(tag.value, tag.type) })));
        }

        private static SerializableForm TagForm(string @namespace, string name, uint flags, SerializableForm value)
            => new SerializableForm(DataMarker.Tag, new object[] { @namespace, name, flags }, new SerializableCollection(value));

        /// <summary>One element in the layout NotationOfElement.TryParse reads.</summary>
        private SerializableForm ElementForm(ElementData element)
        {
            var children = state.elements.Where(other => other.parent == element.id).Select(other => other.id).ToArray();
            var forms = new List<SerializableForm>();
            forms.AddRange(element.extensions.Select((extension, index) => new SerializableForm(DataMarker.PersistentExtension, new object[] { extension, (byte)index })));
            forms.AddRange(element.links.Select(link => new SerializableForm(DataMarker.PersistentLink, new object[] { link.source, link.sourceSlot, element.id, link.targetSlot })));
            forms.Add(new SerializableForm(DataMarker.SlotsValuesData, element.slotValues.ToArray()));
            forms.Add(new SerializableForm(DataMarker.SlotsMetaData, element.meta.Cast<object>().ToArray()));

            var optionals = new List<SerializableForm>();
            if (element.tagForms.Count > 0)
                optionals.Add(new SerializableForm(DataMarker.SetOfTags, new object[] { element.persistentId }, new SerializableCollection(element.tagForms.ToArray())));
            optionals.AddRange(new[] { element.labels, element.schedule }.Where(optional => optional != null));
            forms.Add(new SerializableForm(DataMarker.CustomUserData, null, new SerializableCollection(optionals.ToArray())));

            return new SerializableForm(DataMarker.PersistentObject,
                new object[] { element.prototype, element.name, element.persistentId, element.id, element.parent, children },
                new SerializableCollection(forms.ToArray()));
        }

        #endregion

        /// <summary>The handlers of the requests that change the device.</summary>
        partial void AddHandlers();
    }
}
