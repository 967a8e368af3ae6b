/*
 * Sends requests to the device and processes their replies. It reads the element tree into linked
 * Element objects, edits labels, parents, schedules and tags, loads the schema and libraries, and
 * pulls or clears trends. Tree reading resolves prototypes against the libraries that schema
 * loading stores in Cache.Schema. Schema loading prefers a stored copy keyed by the handshake
 * checksum and falls back to a request, whose reply is then stored. The edit requests share one
 * shape: build a query form, send it, await it, then validate the reply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Framework.Serialization;
using selraRen.Communication;

namespace selraRen.Model
{
    public partial class RemoteDevice : IRemoteDevice
    {
        #region App request

        /// <summary>
        /// Tree forms become WriteableElement records, and records that fail to parse are dropped.
        /// The rest are linked into Element objects that replace the whole cached application, even
        /// when the new list is empty. The result is true only when at least one element was
        /// cached.
        /// </summary>
        public async Task<bool> ReadApplication()
        {
            List<SerializableForm> treeData = await Remote.Tree();

            List<SerializableForm> elementsForms = ExtractElementsForms(treeData);
            List<WriteableElement> unprocessedElements = ParseContent(elementsForms);
            List<Element> fullyResolvedElements = LinkContent(unprocessedElements, Cache.Schema.Libraries);

            Cache._application = fullyResolvedElements;

            return ValidateElementsCache(treeData);
        }

        private List<SerializableForm> ExtractElementsForms(List<SerializableForm> treeData)
        {
            // Only the first form is considered; when it is not a TreeData marker, or there is
            // no form, the result is empty and ReadApplication reports failure.
            return treeData?.FirstOrDefault()?.marker != DataMarker.TreeData ? new List<SerializableForm>() : Helper.ToList(treeData.FirstOrDefault().elements);
        }

        /// <summary>
        /// True only when the cache holds at least one element.
        /// </summary>
        private bool ValidateElementsCache(List<SerializableForm> initialData)
        {
            return Cache.Application is not null && Cache.Application.Any();
        }

        /// <summary>
        /// Keeps the input order. An element whose extraction fails is left out, so links or child
        /// lookups pointing to it later find nothing.
        /// </summary>
        private List<WriteableElement> ParseContent(List<SerializableForm> data)
        {
            List<WriteableElement> unprocessedElements = new List<WriteableElement>();
            // first create elements with info about data
            foreach (SerializableForm elementData in data)
            {
                if (NotationOfElement.ExtractElementInfo(elementData, out WriteableElement elementInfo))
                {
                    unprocessedElements.Add(elementInfo);
                }
            }

            return unprocessedElements;
        }

        /// <summary>
        /// The first pass resolves prototype, parent, children, extensions and slots for each
        /// element against the full list. Because of this, parents and children may appear in the
        /// tree in any order.
        /// </summary>
        internal static List<Element> LinkContent(List<WriteableElement> pieces, IEnumerable<Library> librariesCache)
        {
            List<Element> allElements = ConvertToElements(pieces);

            foreach (Element element in allElements)
            {
                Link(element, allElements, librariesCache);
            }

            // Incoming links need the slots of both ends, so they are processed once every element
            // has its slots, whatever the order of the tree.
            foreach (Element element in allElements)
            {
                ProcessLinks(element, allElements);
            }

            return allElements;
        }

        private static List<Element> ConvertToElements(List<WriteableElement> pieces)
        {
            List<Element> elements = new List<Element>();
            foreach (WriteableElement dataHolder in pieces)
            {
                elements.Add(new Element(dataHolder));
            }

            return elements;
        }

        /// <summary>
        /// Prototype and extensions are set before the slots, because slot preparation reads both
        /// to find each slot's definition. The method returns true in every case.
        /// </summary>
        private static bool Link(Element toBeLinked, List<Element> allElements, IEnumerable<Library> libraries)
        {
            toBeLinked.Prototype = FindPrototype(toBeLinked.data, libraries);
            toBeLinked.Parent = FindParent(toBeLinked.data, allElements);
            toBeLinked.Children = FindChildren(toBeLinked.data, allElements);
            toBeLinked.Extenstions = FindExtensionsPrototypes(toBeLinked.data, libraries);
            toBeLinked.Slots = LinkSlots(toBeLinked);
            return true;
        }

        private static ElementPrototype FindPrototype(WriteableElement elementInfo, IEnumerable<Library> dataSource)
        {
            // The element's own prototype is searched only among the Component and Service kinds,
            // while its extensions are searched only among the Extension kind.
            return FindPrototype(elementInfo.prototypeId, dataSource, ElementPrototype.Kind.Component, ElementPrototype.Kind.Service);
        }

        private static ElementPrototype[] FindExtensionsPrototypes(WriteableElement elementInfo, IEnumerable<Library> dataSource)
        {
            List<ElementPrototype> prototypes = new List<ElementPrototype>();
            // An extension id found in no library adds a null entry at its position. Slot lookup
            // treats that entry as the end of known definitions.
            foreach (ushort extensionId in elementInfo.extensionsTypesIds)
            {
                prototypes.Add(FindPrototype(extensionId, dataSource, ElementPrototype.Kind.Extension));
            }

            return prototypes.ToArray();
        }

        private static List<NeeSlot> LinkSlots(Element toBeLinked)
        {
            // The array is sized by the number of slot entries, and each entry is placed at its
            // own index. Slot extraction numbers the entries 0 to n-1, so every position is filled
            // once.
            NeeSlot[] slots = new NeeSlot[toBeLinked.data.slots.Length];
            foreach (WriteableSlotData slotsData in toBeLinked.data.slots)
            {
                slots[slotsData.index] = PrepareSlot(toBeLinked, slotsData);
            }

            return slots.ToList();
        }

        /// <summary>
        /// A link is stored on its target element. The slot here with targetSlotIndex gets as its
        /// IngoingLink the slot with sourceSlotIndex on the first element whose id is
        /// sourceElementId. A missing element or slot makes First throw; the error is logged for
        /// that link only and the loop goes on.
        /// </summary>
        private static void ProcessLinks(Element toBeLinked, List<Element> otherElements)
        {
            foreach (WriteableLinkData linkData in toBeLinked.data.links)
            {
                try
                {
                    NeeSlot myEndLink = toBeLinked.Slots.First(slot => slot.Index == linkData.targetSlotIndex);
                    NeeSlot otherEndLink = otherElements.First(element => element.Id == linkData.sourceElementId).Slots.First(slot => slot.Index == linkData.sourceSlotIndex);
                    myEndLink.IngoingLink = otherEndLink;
                }
                catch (Exception e)
                {
                    Log.Error($"There was some problem with processing link data for: {toBeLinked}", e);
                }
            }
        }

        private static NeeSlot PrepareSlot(Element dataSource, WriteableSlotData slotInfo)
        {
            // The slot is built from its definition slot, then the device's value, meta and index
            // are written onto it.
            NeeSlot forPrototype = new NeeSlot(FindSlotInPrototypes(dataSource, slotInfo.index));
            forPrototype.Value = slotInfo.value;
            forPrototype.metaData = slotInfo.meta;
            forPrototype.Index = slotInfo.index;
            return forPrototype;
        }

        /// <summary>
        /// Slot indexes run through the prototype first, then through each extension in order.
        /// Example: a prototype with 3 slots, extension A with 2 and extension B with 4. Index 1
        /// gives prototype slot 1. Index 4 gives A slot 1, since 4 &lt; 3 + 2. Index 6 gives B slot
        /// 1, since the offset is 5 and 6 &lt; 5 + 4. Index 9 throws ArgumentException, which
        /// nothing in LinkContent catches.
        /// </summary>
        private static NeeSlot FindSlotInPrototypes(Element dataSource, int slotIndex)
        {
            // A prototype or extension missing from the libraries is stored as null; a slot that
            // falls to it, or after it, has no definition.
            NeeSlot undefined = new NeeSlot(new NeeValue { attributes = new List<NeeAttribute>() });
            if (dataSource.Prototype == null)
            {
                return undefined;
            }

            if (slotIndex < dataSource.Prototype.Slots.Count)
            {
                return dataSource.Prototype.Slots[slotIndex];
            }

            int slotAlreadyChecked = dataSource.Prototype.Slots.Count;
            foreach (ElementPrototype extension in dataSource.Extenstions)
            {
                if (extension == null)
                {
                    return undefined;
                }

                if (slotIndex < extension.Slots.Count + slotAlreadyChecked)
                {
                    return extension.Slots[slotIndex - slotAlreadyChecked];
                }

                slotAlreadyChecked += extension.Slots.Count;
            }

            throw new ArgumentException($"Slot index is too big: {slotIndex}");
        }

        /// <summary>
        /// Libraries are searched in enumeration order and the first match wins. Returns null when
        /// no library has a prototype with this id and one of the given kinds.
        /// </summary>
        private static ElementPrototype FindPrototype(ushort withId, IEnumerable<Library> libraries, params ElementPrototype.Kind[] searchedCategories)
        {
            foreach (Library source in libraries)
            {
                ElementPrototype elementPrototype = source.FindPrototypeWithId(withId, searchedCategories);
                if (elementPrototype != null)
                {
                    return elementPrototype;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the first element whose id equals parentId, or null when no element has that id.
        /// </summary>
        private static Element FindParent(WriteableElement lost, List<Element> all)
        {
            foreach (Element activeElement in all)
            {
                if (activeElement.data.id == lost.parentId)
                {
                    return activeElement;
                }
            }

            return null;
        }

        /// <summary>
        /// Collects every element whose parentId is this element's id, in list order.
        /// </summary>
        private static List<Element> FindChildren(WriteableElement toBeProcessed, List<Element> all)
        {
            List<Element> children = new List<Element>();
            foreach (Element activeElement in all)
            {
                if (activeElement.data.parentId == toBeProcessed.id)
                {
                    children.Add(activeElement);
                }
            }

            return children;
        }
        #endregion

        #region Labels
        /// <summary>
        /// Awaiting the request rethrows a fault or a cancellation, so false comes back only for a
        /// null reply. The reply's content is not read.
        /// </summary>
        public async Task<bool> AppendLabels(ulong elementPersistentId, Choice newLabels)
        {
            SerializableForm query = NotationOfDynamicChoice.WithChoice(SerializableForm.Make, newLabels, elementPersistentId);
            Task<List<SerializableForm>> request = Remote.Labels(query);

            await request;

            return GenericResponseValidation(request);
        }

        #endregion
        #region Move
        /// <summary>
        /// All given ids are moved under newParent in one query. The same validation as the other
        /// edit requests decides the result.
        /// </summary>
        public async Task<bool> Move(ushort newParent, params ushort[] componentToMove)
        {
            SerializableForm query = MoveNotation.Move(SerializableForm.Make, newParent, componentToMove);
            Task<List<SerializableForm>> request = Remote.Move(query);

            await request;

            return GenericResponseValidation(request);
        }
        #endregion

        #region schema
        /// <summary>
        /// With checksum 0 the stored copy is skipped; otherwise a missing stored copy falls back
        /// to a request. Libraries are requested in every case, after the schema, and their version
        /// data goes into Cache.Schema. The result is true only when both steps succeed.
        /// </summary>
        public async Task<bool> ReadSchema()
        {
            bool isSchemaOk = false;
            if (schemaChecksum != 0)
            {
                isSchemaOk = ReadCachedSchema();
            }

            isSchemaOk = isSchemaOk ? isSchemaOk : await RequestSchema();
            bool areLibrariesOk = await RequestLibraries();

            bool isEntireCacheCorrect = isSchemaOk && areLibrariesOk;

            LogStatus(isEntireCacheCorrect);

            return isEntireCacheCorrect;
        }

        private void LogStatus(bool isSuccess)
        {
            if (!isSuccess)
            {
                Log.Write("Could not read schema from device.");
                return;
            }

            IEnumerable<Library> libraries = Cache.Schema.Libraries;
            // The system version comes from the first library delivered with the system whose
            // lower-cased name contains os. When there is none, not found is logged instead.
            string systemVersion = libraries.FirstOrDefault(lib => lib.IsDeliveredWithSystem && lib.Name.ToLower().Contains("os"))?.Version.ToString() ?? "not found";
            Log.Write($"Schema read - system ver={systemVersion}, nr of libraries: {libraries?.Count()}");
        }

        private bool ReadCachedSchema()
        {
            // Stored schemas are keyed by checksum. A null blob means none is stored, and any blob
            // that is found is processed and reported as success.
            byte[] blob = SchemaCacheStorage.Instance.Get(schemaChecksum);
            if (blob == null)
            {
                return false;
            }

            SerializableCollection data = Deserialization.Deserialize(blob);
            ProcessSchema(Helper.ToList(data));
            return true;
        }

        /// <summary>
        /// Libraries are extracted first because prototype extraction receives the library list.
        /// Every form without the LibrarySchema marker is tried as a prototype, and those that fail
        /// are dropped.
        /// </summary>
        private void ProcessSchema(List<SerializableForm> data)
        {
            Cache.Schema.Libraries = ExtractLibraries(data.Where(form => form.marker == DataMarker.LibrarySchema)).ToList();
            Cache.Schema.Elements = ExtractPrototypes(data.Where(by => by.marker != DataMarker.LibrarySchema), Cache.Schema.Libraries.ToList());
        }

        private async Task<bool> RequestSchema()
        {
            // ValidateResponse blocks until the request ends, so this method finishes
            // synchronously even though it is async.
            if (!ValidateResponse(Remote.Schema(), out List<SerializableForm> data))
            {
                Log.Error("Error when performing request for schema, something wrong with response.");
                return false;
            }

            ProcessSchema(data);

            // The raw reply, not the processed result, is stored under the current checksum. A
            // later ReadSchema with the same checksum then reads it without a request.
            byte[] serialized = new SerializableCollection(data.ToArray()).Serialize();
            SchemaCacheStorage.Instance.Cache(serialized, schemaChecksum);
            return true;
        }

        private List<Library> ExtractLibraries(IEnumerable<SerializableForm> data)
        {
            List<Library> libraries = new List<Library>();

            foreach (SerializableForm libraryData in data)
            {
                if (libraryData.ExtractLibraryFromSchema(Cache.Schema, out Library library))
                {
                    Log.Spam($"Extracted library: {library}");
                    libraries.Add(library);
                }
            }

            return libraries;
        }

        private List<ElementPrototype> ExtractPrototypes(IEnumerable<SerializableForm> data, List<Library> libraries)
        {
            List<ElementPrototype> unlinked = new List<ElementPrototype>();

            foreach (SerializableForm prototype in data)
            {
                if (NotationOfElementPrototype.ExtractElementSchema(prototype, libraries, out ElementPrototype extracted))
                {
                    unlinked.Add(extracted);
                }
            }

            return unlinked;
        }

        /// <summary>
        /// Returns true for any valid reply, including an empty one. The result of each version
        /// extraction is not checked.
        /// </summary>
        private async Task<bool> RequestLibraries()
        {
            if (!ValidateResponse(Remote.Libraries(), out List<SerializableForm> data))
            {
                Log.Error("Error when performing Request for libraries, something wrong with response.");
                return false;
            }

            foreach (SerializableForm library in data)
            {
                library.ExtractLibraryVersion(Cache.Schema);
            }

            return true;
        }


        /// <summary>
        /// Unlike GenericResponseValidation, it waits on the task itself, so it accepts tasks that
        /// are still running. The reply goes out through responseData, which stays null on every
        /// false result.
        /// </summary>
        private static bool ValidateResponse(Task<List<SerializableForm>> requestTask, out List<SerializableForm> responseData, [System.Runtime.CompilerServices.CallerMemberName] string callerName = "")
        {
            //must be complete due to multiple callers
            try
            {
                requestTask.Wait();
            }
            catch (AggregateException)
            {
                // A faulted or cancelled task throws here; the checks below report it.
            }
            responseData = null;

            if (requestTask.IsCanceled)
            {
                Log.Write($"{callerName} was cancelled.");
                return false;
            }

            if (requestTask.IsFaulted)
            {
                Log.Write($"{callerName} faulted.");
                return false;
            }

            if (!requestTask.IsCompleted)
            {
                Log.Write($"{callerName} is not completed.");
                return false;
            }

            if (requestTask.Result is null)
            {
                Log.Write($"{callerName} result is null.");
                return false;
            }

            responseData = requestTask.Result;
            return true;
        }

        #endregion

        #region schedule
        public async Task<bool> AppendSchedule(ulong elementPersistentId, Schedule newSchedule)
        {
            SerializableForm query = NotationOfSchedule.WithSchedule(SerializableForm.Make, elementPersistentId, newSchedule);
            Task<List<SerializableForm>> request = Remote.Schedule(query);

            await request;

            return GenericResponseValidation(request);
        }
        #endregion

        #region tags
        public async Task<bool> AddTags(ulong elementPersistentId, params Tag[] toBeAdded)
        {
            SerializableForm query = NotationOfTags.WithTags(SerializableForm.Make, elementPersistentId, toBeAdded);
            Task<List<SerializableForm>> request = Remote.Tag(query);

            await request;

            return GenericResponseValidation(request);
        }
        public async Task<bool> RemoveTags(ulong elementPersistentId, params Tag[] toBeRemoved)
        {
            SerializableForm query = NotationOfTags.WithTags(SerializableForm.Make, elementPersistentId, toBeRemoved);
            Task<List<SerializableForm>> request = Remote.Untag(query);

            await request;

            return GenericResponseValidation(request);
        }
        #endregion

        #region trends
        public async Task<bool> PullTrendData(string id, long startSeq)
        {
            // The request carries the trend id and the starting sequence number. The cached entry
            // for id is replaced by the reply, or by an empty trend.
            SerializableForm form = new SerializableForm(DataMarker.TrendData, new object[] { id, startSeq }, null);
            List<SerializableForm> response = await Remote.GetTrend(form);
            Trend receivedTrend = response != null ? NotationOfTrend.ExtractTrend(response) : null;
            // A missing or unparsable response caches an empty trend instead of null, and the
            // method returns false.
            Trend trendData = receivedTrend ?? Trend.EmptyTrend();
            Cache.Trends.AddOrUpdate(id, trendData);
            return receivedTrend != null;
        }

        /// <summary>
        /// The cached trend is removed whatever the device answers, and the result is true whenever
        /// ClearTrend does not throw.
        /// </summary>
        public async Task<bool> EraseAndFlushTrendData(string id, long upToTimestamp)
        {
            SerializableForm form = new SerializableForm(DataMarker.TrendClearData, new object[] { id, upToTimestamp }, null);
            await Remote.ClearTrend(form);
            Cache.Trends.Delete(id);
            return true;
        }

        /// <summary>
        /// Blocks on PullTrendData. The result is true only when a trend was parsed from the reply
        /// and the cache then yields a non-null entry for id.
        /// </summary>
        public bool GetTrend(string id, long startSeq, out Trend trendData)
        {
            Cache.Trends.Delete(id); // will consider this as readout, after that old data is obsolete
            bool pull = PullTrendData(id, startSeq).Result;
            trendData = Cache.Trends[id];
            return pull && trendData != null;
        }

        /// <summary>
        /// Blocks on the erase. trendData is always set to null, and the result is the value
        /// returned by EraseAndFlushTrendData.
        /// </summary>
        public bool ClearTrend(string id, long startedStampRemoving, out Trend trendData)
        {
            bool result = EraseAndFlushTrendData(id, startedStampRemoving).Result;
            trendData = null;
            return result;
        }
        #endregion
    }
}
