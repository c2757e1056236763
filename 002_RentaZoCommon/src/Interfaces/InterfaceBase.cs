using System;
using System.Collections.Generic;

namespace RentaZo.Common.Interfaces
{
	/// <summary>
	/// Receives the URL of the newly selected server.
	/// </summary>
	public delegate void SelectedServerChangedDelegate(string serverUrl);

	public delegate void ApplicationShutdownDelegate();

	/// <summary>
	/// This is the interface representing the MainForm to other assemblies.
	/// The individual applications of our product must implement this interface.
	/// </summary>
	public interface IApplication
	{
		/// <summary>
		/// returns the currently opened project. If there is no project now open, then it returns <c>null</c>.
		/// </summary>
		IProject CurrentProject { get; }
		/// <summary>
		/// Server URL string; it is the value passed to SelectedServerChanged when the selection
		/// changes.
		/// </summary>
		string SelectedServer { get; }

		event SelectedServerChangedDelegate SelectedServerChanged;
		event ApplicationShutdownDelegate ApplicationShutdown;
	}

	/// <summary>
	/// Result of IClientResourceManager.SaveData.
	/// </summary>
	public enum SaveResult
	{
		/// <summary>
		/// no data changes were made on the server side
		/// </summary>
		SavedClean,
		/// <summary>
		/// in this case the server has performed data update on the data to save, and the updated data is returned
		/// </summary>
		SaveOtherUsersAlsoChanged,
	}

	/// <summary>
	/// Manages the queues of resources in a per application way.
	/// </summary>
	public interface IClientResourceManager
	{
		void OpenResource(string urlOfServer, string resourceTypeName, Guid resourceGuid);
		void CloseResource(string urlOfServer, Guid resourceGuid);
		/// <summary>
		/// The timestamp carried with the data is what lets the server tell whether others changed
		/// it; a SaveOtherUsersAlsoChanged result means the data held afterwards is not just what
		/// was sent.
		/// </summary>
		SaveResult SaveData(string urlOfServer, string resourceTypeName, Guid resourceGuid, IDataWithTimestamp dataWithTimestamp);
		IDataWithTimestamp GetData(string urlOfServer, string resourceTypeName, Guid resourceGuid);
		/// <summary>
		/// Fetches without blocking the caller; isForced asks for the fetch even when it would
		/// otherwise be skipped.
		/// </summary>
		void GetLatestAsync(string urlOfServer, string resourceTypeName, Guid resourceGuid, bool isForced);
		/// <summary>
		/// Compares against the timestamp the caller last received, typically the one from
		/// IDataWithTimestamp.Timestamp.
		/// </summary>
		bool IsNewVersionOfDataAvailable(string urlOfServer, Guid resourceGuid, DateTime originalTimeStamp);
		/// <summary>
		/// Only marks the resource; the fetch itself happens in a later get-latest-all pass.
		/// </summary>
		void MarkResourceForGetLatestAll(string urlOfServer, string resourceTypeName, Guid resourceGuid);
	}

	/// <summary>
	/// Pages go through Init before Apply; Initialized tells the controller whether Init has
	/// already run.
	/// </summary>
	public interface IConfigPage
	{
		void Init();
		void Apply();
		bool Initialized { get; }
		bool IsValid { get; }
		void OnClose();
	}
	/// <summary>
	/// Interface for configuration pages, that are implemented in loadable modules. This assumes, that any 
	/// configuration page is loaded dynamically. If we someday may have configuration pages,
	/// that are actually implemented in the main assembly, then we have to split this interface to more, otherwise no intellisense on the
	/// configuration code side if this assembly generates any interface.
	/// </summary>
	public delegate void ControlChangedDelegate(object sender);

	/// <summary>
	/// The controller checks IsChanged together with validity to decide whether closing the
	/// configuration dialog needs confirmation.
	/// </summary>
	public interface IConfigPage2 : IConfigPage
	{
		/// <summary>
		/// Should throw exception, if someone tries to add callback and the config page is not a UI
		/// </summary>
		event ControlChangedDelegate ControlChanged;
		/// <summary>
		/// The controller asks the config page, whether it is changed and all in all valid (i.e. all fields are filled in correctly).
		/// The controller uses this method, to decide whether the user really wants to close the configuration dialog.
		/// </summary>
		bool IsChanged { get; }
		/// <summary>
		/// Called before the user leaves the page; returning false keeps the page open.
		/// </summary>
		bool ValidateLeavePage();
		/// <summary>
		/// Clears both flags, so the next opening of the dialog runs Init again.
		/// </summary>
		void ResetChangedAndInitialized();
		/// <summary>
		/// should be implemented as {return true;}
		/// in case of the proofread settings, which becomes if it becomes true, then 
		/// the producer always inits this object when the configuration dialog is opened
		/// so never 
		/// </summary>
		bool AlwaysInitMode
		{
			get;
			set;
		}
	}

	public interface IContains
	{
		bool Contains(Guid value);
	}

	public interface IDocumentInfo
	{
		string Name { get; set; }
		string TargetLangCode { get; }
		Guid DocumentGuid { get; }
		string TranslatorName { get; }
		string Reviewer1Name { get; }
		string Reviewer2Name { get; }
	}

	public interface IExceptionHandler : IService
	{
		void ProcessException(Exception e, string resId);
		void ProcessException(Exception e, string resId, bool exitIfCritical);
	}

	/// <summary>
	/// Provides information about how this document can be exported.
	/// </summary>
	public interface IExportableDocumentInfo : IDocumentInfo
	{
		string ExportPath { get; set; }
	}

	/// <summary>
	/// Represents the global configuration.
	/// </summary>
	public interface IGlobalConfiguration: IService
	{
		/// <summary>
		/// Returns a list of config pages for the global config.
		/// </summary>
		List<ConfigPageInfo> ConfigPageInfos { get; }
		/// <summary>
		/// Adds one config page info to the list of config pages for the global config.
		/// </summary>
		/// <param name="configPageInfo"></param>
		void AddConfigPageInfo(ConfigPageInfo configPageInfo);
	}


	public interface IMailBox
	{
		void AddNewMessage(string subject, string text);
	}

	/// <summary>
	/// Represents the project window.
	/// </summary>
	public interface IProject
	{
		bool IsLocalCopyProject { get; }
		string ServerURLForServerProject { get; }
		string CreatedBy { get; }
		bool PreferenceOfUserIsProofreader { get; set; }
	}

	/// <summary>
	/// Represents global resources for the appication.
	/// </summary>
	public interface IResourceManager
	{
		string GetString(string resId);
	}


	/// <summary>
	/// Represents the server administration.
	/// </summary>
	public interface IServerAdministration: IService
	{
		/// <summary>
		/// Returns a list of config pages for the server administration.
		/// </summary>
		List<ConfigPageInfo> ConfigPageInfos { get; }
		/// <summary>
		/// Adds one config page info to the list of config pages for the server administration.
		/// </summary>
		/// <param name="configPageInfo"></param>
		void AddConfigPageInfo(ConfigPageInfo configPageInfo);
	}

	public interface IServerAuthCodeProvider
	{
		/// <summary>
		/// funcNum selects the function the code is requested for, for the given server URL.
		/// </summary>
		int GetServerAuthCode(int funcNum, string serverURL);
	}

	public interface IServerSessionManager
	{
		/// <summary>
		/// With throwIfNoSessionFound false, a missing session is reported as a null result instead
		/// of an exception.
		/// </summary>
		ISession SetSessionContext(ISessionKey sessionKey, bool throwIfNoSessionFound);
	}

	public interface ISession
	{
		bool HasSessionState { get; }
		System.Security.Principal.IPrincipal Principal { get; }
		ISessionKey SessionKey { get; }
		string UserName { get; }
		Guid UserSid { get; }
		/// <summary>
		/// The three expiration kinds are tracked separately, each with its own update and
		/// IsExpired check.
		/// </summary>
		void UpdateTimeOfExpiration();
		void UpdateTimeOfBatchExpiration();
		void UpdateTimeOfJobExpiration();
		void UpdateThreadPrincipal();
		bool IsExpired();
		bool IsBatchExpired();
		bool IsJobExpired();
		bool IsUserSession { get; }
	}
	
	/// <summary>
	/// Adds undo-redo capability when something is edited
	/// </summary>
	public interface ISupportChangeSet: IDataWithTimestamp
	{
		object ChangeSet { get; }
		/// <summary>
		/// Tells whether the change set has already been applied on the server side.
		/// </summary>
		bool DataIsOnServerSide { get; set; }
	}

}
