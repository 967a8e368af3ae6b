using System;

namespace Framework.Serialization {
	/// <summary> Allows for simple organization of protocol markers. </summary>
	public enum DataMarker : byte {
		#region ProtocolBlocks

		#region Requests
		/// <summary> Used as a return for server/client requests. </summary>
		Response = 1,

		/// <summary> Indicates a device is requesting to connect to the Host or Router. </summary>
		ConnectRequest = 2,
		/// <summary> Indicates a device is requesting to authorize itself with the Host or Router. </summary>
		AuthorizationRequest = 3,
		/// <summary> Indicates a device is requesting the schema for a the Host or Router. </summary>
		DeviceSchemaRequest = 4,
		/// <summary> Indicates a device is requesting a tree from the Host or Router </summary>
		TreeRequest = 5,
		/// <summary> Indicates a device is requesting to subscribe to a tag server-side tag. </summary>
		SubscribeRequest = 7,
		/// <summary> Indicates a device is requesting to unsubscribe from a server-side tag. </summary>
		UnsubscribeRequest = 8,
		/// <summary> Indicates a device is requesting to poll a server-side tag </summary>
		PollRequest = 9,
		/// <summary> Indicates a device is requesting to rename an object </summary>
		RenameRequest = 10,
		/// <summary> Indicates a device is requesting to delete an object </summary>
		DeleteRequest = 11,
		/// <summary> Indicates a device is requesting to add an object </summary>
		AddRequest = 12,
		/// <summary> Indicates a device is requesting to write an object </summary>
		WriteRequest = 13,
		/// <summary> Indicates a device is requesting to reorder an object </summary>
		ReorderRequest = 14,
		/// <summary> Indicates a device is requesting to link an object </summary>
		LinkRequest = 15,
		/// <summary> Indicates a device is requesting to add an extension to an object </summary>
		AddExtensionRequest = 16,
		/// <summary> Indicates a device is requesting to delete an extension to an object </summary>
		DeleteExtensionRequest = 17,
		/// <summary> Indicates a device is requesting to reorder an extension to an object </summary>
		ReorderExtensionRequest = 18,
		/// <summary> Indicates a device is requesting to log data to a server-side log </summary>
		LogRequest = 19,
		/// <summary> Indicates a device is requesting to save a file to a server-side folder id </summary>
		PutFileRequest = 20,
		/// <summary> Indicates a device is requesting to the content of a file in a server-side folder </summary>
		GetFileRequest = 21,
		/// <summary> Indicates a device is requesting to delete a file in a server-side folder </summary>
		DeleteFileRequest = 22,
		/// <summary> Indicates a device is requesting to get a folder in a server-side folder </summary>
		GetFolderRequest = 23,
		/// <summary> Indicates a device is requesting to list the library folders available on the host system </summary>
		DeviceLibrariesRequest = 24,
		/// <summary> Indicates a device is requesting to delete a folder </summary>
		DeleteFolderRequest = 25,
		/// <summary> Indicates a device is requesting to update attributes on an object </summary>
		UpdateAttributesRequest = 26,
		/// <summary> Indicates a device is requesting to move an object </summary>
		MoveRequest = 27,
		/// <summary> Indicates a device is requesting the entries of a server-side log </summary>
		GetLogRequest = 28,
		/// <summary> Indicates a device is requesting to invoke an action of an object </summary>
		InvokeRequest = 29,
		/// <summary> Indicates a device is requesting to unlink an object </summary>
		Unlink = 30,
		#endregion

		#region Schemas
		/// <summary> Provides information about how to interact with the host/router </summary>
		ServiceSchema = 44,

		/// <summary> Indicates the beginning of a Slot Schema </summary>
		SlotSchema = 45,

		/// <summary> Indicates the beginning of a Component Schema </summary>
		ComponentSchema = 46,

		/// <summary> Indicates the beginning of an Extension Schema </summary>
		ExtensionSchema = 47,

		/// <summary> Indicates the beginning of a Library Schema </summary>
		LibrarySchema = 48,
		#endregion

		#region Data
		/// <summary> Occurs when an error has been encountered </summary>
		ErrorData = 65,

		/// <summary> Indicates that tree data is going to be sent </summary>
		TreeData = 66,

		/// <summary> Indicates an Object Ids Block </summary>
		ObjectIdsData = 67,

		/// <summary> Indicates that a link already exists </summary>
		ExisitingLinkData = 68,

		/// <summary> Indicates that a link is no longer valid </summary>
		ExtinctLinkData = 69,

		/// <summary> Contains poll data </summary>
		PollData = 70,

		/// <summary> Contains slot data slot values. </summary>
		SlotsValuesData = 71,

		/// <summary> Contains information about an authorization attempt </summary>
		AuthorizationData = 72,

		/// <summary> Contains a DeviceID </summary>
		GuidData = 73,

		/// <summary> Contains object data </summary>
		ObjectData = 74,

		/// <summary> Contains rename data </summary>
		RenameData = 75,

		/// <summary> Contains reorder data </summary>
		ReorderData = 76,

		/// <summary> Contains write data </summary>
		WriteData = 77,

		/// <summary> Contains Add object data. </summary>
		AddData = 78,

		/// <summary> Contains extension information </summary>
		ExtensionData = 79,

		/// <summary> Contains add extension request data </summary>
		AddExtensionData = 80,

		/// <summary> Contains delete extension request data </summary>
		DeleteExtensionData = 81,

		/// <summary> Contains reorder extension request data </summary>
		ReorderExtensionData = 82,

		/// <summary> Contains log data </summary>
		LogData = 83,

		/// <summary> Contains folder data </summary>
		FolderData = 84,

		/// <summary> Contains file  data </summary> 
		FileData = 85,

		/// <summary> Contains a list of libraries available on the device </summary>
		LibraryData = 86,

		/// <summary> Describes a folder or file in the Files database </summary>
		FolderItem = 87,

		/// <summary> Contains only an integer userId </summary>
		UserIdData = 88,

		/// <summary>
		/// Sits between the user ID block and the network information block in the data range.
		/// </summary>
		AuthenticationData = 89,

		/// <summary> Contains the client's internet information or notification of a change in online/offline status. </summary>
		VelteNoInfoData = 90,

		/// <summary> Contains information regarding the loaded assemblies on the device </summary>
		AssemblyInfoData = 91,

		/// <summary> This block is sent back as a response of AddRequest where the libraries where the objects are defined are loaded on the calling device </summary>
		SlotsMetaData = 92,

		/// <summary> Describes the updated object attributes </summary>
		UpdateAttributesData = 93,

		/// <summary> Contains an action call: object id, action name and value </summary>
		Method = 94,
		#endregion

		#region CommonStructures

		/// <summary> Mark beginning of a serialized persistent object. </summary>
		PersistentObject = 197,

		/// <summary> Mark beginning of a serialized persistent link. </summary>
		PersistentLink = 198,

		/// <summary> Mark beginning of a serialized persistent extension. </summary>
		PersistentExtension = 199,
		
		/// <summary> Mark beginning of a serialized persistent Tag. </summary>
		Tag = 201,

		/// <summary> Mark beginning of a serialized persistent TagValue. </summary>
		TagValue = 202,
		
		/// <summary> Mark beginning of a serialized persistent SetOfTags. </summary>
		SetOfTags = 203,

		/// <summary> Mark beginning of a serialized persistent DynamicChoice object. </summary>
		DynamicChoice = 204,

		/// <summary> Mark beginning of a serialized persistent Schedule. </summary>
		Schedule = 205,
		
		/// <summary> Mark beginning of a serialized persistent TrendData. </summary>
		TrendData = 207,

		/// <summary> Mark beginning of a serialized persistent TrendSamples. </summary>
		TrendSamples = 208,

		/// <summary> Mark beginning of a serialized TrendClear request. </summary>
		TrendClearData = 209,

		/// <summary> Mark beginning of a serialized Untag request. </summary>
		Untag = 210,
		#endregion

		/// <summary>
		/// The top two byte values are kept apart from the protocol block ranges.
		/// </summary>
		CustomUserData = 254,
		/// <summary>
		/// 255 is the largest value a byte-based enum can hold.
		/// </summary>
		DefaultValue = 255,

		#endregion
	}
}
