/*
 * Creates and opens an encrypted archive store kept in one folder. The static creation path writes
 * the key file and the embedded master database, then reopens the store in creation mode to write
 * default properties, the first login and scheduled jobs. Opening takes a file lock on the folder,
 * opens the key store, checks the passphrase and the recorded product type, and starts the
 * database upgrader and the audit log; outside creation mode it also starts maintenance. An open
 * instance owns the lock, the key store, the database and the file groups until Dispose releases
 * them. The reporting methods and GetViewableFolders walk the open file groups under the shared
 * access lock, and the folder tree also draws on master database queries.
 */
using System ;
using System.Collections ;
using System.Collections.Generic ;
using System.Data ;
using System.Data.Common ;
using System.Diagnostics ;
using System.Globalization ;
using System.IO ;
using System.Security.Cryptography ;
using System.Text ;
using System.Threading ;
using FirebirdSql.Data.FirebirdClient ;
using RalviRio.Common ;
using RalviRio.Common.Data ;
using RalviRio.Common.Interfaces ;
using RalviRio.Common.Security ;
using RalviRio.Common.Types ;
using RalviRio.Storage.FirebirdEmbedded ;
using RalviRio.Storage.Telemetry ;

namespace RalviRio.Storage
{
	/// <summary>
	/// Implementiert die Schnittstellen IDisposable und IStorage zum Zugriff auf Storages im RalviRio-Format.
	/// </summary>
	public sealed partial class RalviRio_ : IDisposable, IStorage
	{
		/// <summary>
		/// Liefert den Dateinamen für den Schlüssel der Datenbank.
		/// </summary>
		public static string DatabaseKeyFileName
		{
			get
			{
				// KeyManagement derives the name from the same fixed base name "database.key" that
				// creation and opening combine with the store folder.
				return KeyManagement.getKeyFileName( "database.key" ) ;
			}
		}

		/// <summary>
		/// Datenbank der Verschlüsselungsschlüssel.
		/// </summary>
		private KeyManagement EncryptionKey ;

		private TelemetryCollection Telemetry ;

		private BackgroundWorker Worker ;

		private BackgroundWorkQueue WorkQueue ;

		private BackgroundWorkScheduler WorkScheduler ;

		/// <summary>
		/// Nachrichtenobjekt, das der Update-Client-Schnittstelle zugeordnet ist.
		/// </summary>
		public Message UpdateStatus
		{
			get
			{
				return xkx ;
			}
		}

		/// <summary>
		/// Nachrichtenobjekt, das der Webclient-Update-Schnittstelle zugeordnet ist.
		/// </summary>
		public Message UpdateStatusWebClient
		{
			get
			{
				return xky ;
			}
		}

		/// <summary>
		/// Erstellt einen neuen StorageIndex.
		/// </summary>
		/// <param name="Folder">Pfad des Verzeichnisses, in dem der StorageIndex gespeichert wird.</param>
		/// <param name="Type">Typ des StorageIndexs, der erstellt werden soll.</param>
		/// <param name="SPN">Dienstbenutzer für den LDAP-Zugriff, der bei Server-Indizes gespeichert wird.</param>
		/// <param name="PassPhrase">Das zu verwendende Kennwort.</param>
		/// <exception cref="ApplicationException">In dem angegebenen Verzeichnis liegen bereits andere Dateien vor.</exception>
		public static void CreateStorageIndex( string Folder, ProductType Type, string SPN, string PassPhrase )
		{
			try
			{
				DebugLog.Log( "CreateStorageIndex {0}", Folder ) ;
				DebugLog.Log( "Check for empty Directory" ) ;
				// A folder holding any file or subfolder is refused. A missing folder is created,
				// and an existing empty one is reused.
				if ( Directory.Exists( Folder ) )
				{
					if ( ( Directory.GetFiles( Folder ).Length > 0 ) || ( Directory.GetDirectories( Folder ).Length > 0 ) )
					{
						throw new ApplicationException( LocalizableText.GetString( TextID.StorageIndex_SpecifiedFolderNotEmpty, Folder ) ) ;
					}
				}
				DebugLog.Log( "Create Directory" ) ;
				Directory.CreateDirectory( Folder ) ;
				string DatabaseKeyPath = Path.Combine( Folder, "database.key" ) ;
				DebugLog.Log( "Create KeyManagement" ) ;
				// The key store must exist before the database is created, because createDatabase
				// is given the same key path. The passphrase is stored as UTF-8 bytes of the
				// product-key kind.
				KeyManagement.createStorageIndex( DatabaseKeyPath, PassphraseKind.ProductKey, System.Text.Encoding.UTF8.GetBytes( PassPhrase ) ) ;
				DebugLog.Log( "Create FirebirdDatabase" ) ;
				FirebirdEmbeddedDatabase.createDatabase( DatabaseKeyPath, MasterDBStructure( ), true ) ;
				DebugLog.Log( "Finish Create FirebirdDatabase" ) ;
				/// Standardobjekte erstellen.
				using ( RalviRio_ Storage = _Create( Folder, Type, null, null, null, null, null, null, PassPhrase, false, true, true ) )
				{
					// The store was reopened through _Create with CreationMode true, so only the
					// product type is recorded and neither the audit log nor maintenance starts.
					// Leaving the using block disposes it and releases the folder lock. Home
					// products get no server properties, only a file group.
					if ( Type == ProductType.Home )
					{
						DebugLog.Log( "Write created FileGroup" ) ;
						// The Home file group lives in the store folder itself. Its display name
						// comes from a string table entry.
						FileGroupSettings GroupSettings = FileGroupSettings.Create( Folder, StringTable.Get( 6867 ) ) ;
						FileGroup.Create( Storage, Folder, GroupSettings ) ;
						DebugLog.Log( "Finish Write created FileGroup" ) ;
					}
					else
					{
						// Defaults are written first, so the explicit assignments below override
						// any default with the same key.
						DebugLog.Log( "Write Server Properties" ) ;
						Storage.WriteDefaultProperties( ) ;
						Storage.Properties[ "HelpCloseAction" ] = "1";

						if ( Type == ProductType.Server )
						{
							// For Server only, the LDAP service user is cleared when the machine
							// reports the domain-controller-in-forest role. It is stored from SPN
							// for any other role and also when the role is unknown.
							if (Domain.Current.DomainRole.HasValue)
							{
								if (Domain.Current.DomainRole.Value == Domain.DomainRoleValues.DomainControllerInForest)
								{
									Storage.Properties["LDAP_SERVICE_USER"] = null;
								}
								else
								{
									Storage.Properties["LDAP_SERVICE_USER"] = SPN;
								}
							}
							else
							{
								Storage.Properties["LDAP_SERVICE_USER"] = SPN;
							}
						}

						Storage.Properties[ "AutoRepair-Enabled" ] = "yes" ;
						Storage.Properties[ "SMTP-Domain" ] = "yes" ;
						Storage.Properties[ AuditSettings.GetPropertyName( AuditEventType.MessageDelete ) ] = "yes" ;
						Storage.Properties[ "ProxyLogonDomain" ] = "yes" ;

						Storage.Properties[ "JobSchedulingStoppedTime" ] = "0" ;
						DateTime? LastRepair = GarbageCollection.GetLastRepair( RepairKind.Altogether ) ;
						// Stores the time of the last full repair, or the current UTC time if none
						// is recorded, as an invariant-culture string.
						Storage.Properties[ "RepairLast" ] = DateTimeConversion.ToInvariantString( LastRepair.GetValueOrDefault( DateTime.UtcNow ) ) ;
					}
					// Server and ServiceProviderEdition get an integrated-auth "Administrator"
					// login with all rights and full access to the "Administrator" folder. Home
					// gets one login whose names all come from the same string table entry. Any
					// other type gets no login.
					if (Enumerations.IsOneOf(Type, ProductType.Server, ProductType.ServiceProviderEdition))
					{
						DebugLog.Log( "Create Admin-Login" ) ;
						Storage.AddUser( "Administrator", "Administrator",
							null, "Win@Administrator", true, UserRights.All, UserAuth.Integrated, null );
						Storage.SetFolderAccess( "Administrator", "Administrator", FolderAccess.Full );
					}
					else if ( Type == ProductType.Home )
					{
						DebugLog.Log( "Create Home Login" ) ;
						Storage.AddUser( StringTable.Get( 71675 ), StringTable.Get( 71675 ),
							null, StringTable.Get( 71675 ), true, UserRights.All, UserAuth.Integrated, null );
						Storage.SetFolderAccess( StringTable.Get( 71675 ), StringTable.Get( 71675 ), FolderAccess.Full );
					}
					/// Einstellungen-Jobs erstellen.
					CreateDefaultJobs( Storage, Type );
				}
				DebugLog.Log( "Finish CreateStorageIndex" ) ;
			}
			catch ( Exception error )
			{
				// Every failure is logged and reported, then rethrown wrapped in a localized
				// message that names the folder, with the original exception kept as inner
				// exception.
				DebugLog.LogError( StringTable.Get( 201952 ), error ) ;
				ExceptionHelper.Report( error );
				throw new Exception( LocalizableText.GetString( TextID.StorageIndex_CreateError, Folder, ExceptionHelper.GetMessage( error ) ), error );
			}
		}

		/// <summary>
		/// Erstellt die Standardjobs.
		/// </summary>
		/// <param name="Storage">StorageIndex, in dem die Jobs erstellt werden sollen.</param>
		/// <param name="Type">ProduktTyp, in Abhängigkeit des Produkttyps werden Jobs erstellt.</param>
		private static void CreateDefaultJobs( RalviRio_ Storage, ProductType Type )
		{
			// As a result, Server gets both jobs, ServiceProviderEdition gets only the integrity
			// check, and Home gets none.
			if ( Type == ProductType.Server )
			{
				DefaultFormerUsersCheckTask( Storage );
			}

			if ( Enumerations.IsOneOf( Type, ProductType.Server, ProductType.ServiceProviderEdition ) )
			{
				DefaultMasterDBCheckTask( Storage );
			}
		}

		/// <summary>
		/// Erstellt den monatlichen Standardjob zum Auflisten früherer Benutzer.
		/// </summary>
		/// <param name="Storage">StorageIndex, in dem der Job erstellt werden soll.</param>
		private static void DefaultFormerUsersCheckTask( RalviRio_ Storage )
		{
			// Runs monthly at 03:00 local time. The day is capped at 28 so it exists in every
			// month; a store created on the 31st runs on the 28th, one created on the 15th runs on
			// the 15th.
			Job NewJob = new Job
			{
				Name = "ListFormerUsers",
				Action = "RalviRio.MasterDBUpgrade.Jobs.UserEnumeratorLongRunningJob",
				Owner = "Administrator",
				JobSchedule = new JobSchedule
				{
					Enabled = true,
					Kind = JobScheduleKind.DailyMonthly,
					TimeZoneID = TimeZoneInfo.Local.Id,
					DayOfMonth = Math.Min( DateTime.Today.Day, 28 ),
					Time = new TimeSpan( 3, 0, 0 )
				} 
			} ;
			Storage.AddJob( NewJob );
		}

		/// <summary>
		/// Erstellt den wöchentlichen Standardjob zur Prüfung der Masterdatenbank.
		/// </summary>
		/// <param name="Storage">StorageIndex, in dem der Job erstellt werden soll.</param>
		private static void DefaultMasterDBCheckTask(RalviRio_ Storage)
		{
			// Runs weekly at 03:30 local time, half an hour after the monthly job. No weekday is
			// set here.
			Job NewJob = new Job
			{
				Name = "MasterDBCheck",
				Action = "RalviRio.MasterDBUpgrade.Jobs.MasterDBIntegrityCheckJob",
				Owner = "Administrator",
				JobSchedule = new JobSchedule
				{
					Enabled = true,
					Kind = JobScheduleKind.Weekly,
					TimeZoneID = TimeZoneInfo.Local.Id,
					Time = new TimeSpan(3, 30, 0)
				}
			};
			Storage.AddJob(NewJob);
		}

		/// <summary>
		/// Liefert den Quelltext für die Masterdatenbank aus der DLL als String.
		/// </summary>
		/// <returns>Quelltext für die Masterdatenbank.</returns>
		public static string MasterDBStructure()
		{
			// The schema script is an embedded resource under a fixed name. If it is missing,
			// GetManifestResourceStream returns null and the StreamReader constructor throws
			// ArgumentNullException.
			using( Stream Resource = typeof( RalviRio_ ).Assembly.GetManifestResourceStream( "RalviRio.Storage.MasterDB-v61.sql" ) )
			{
				return new StreamReader( Resource, Encoding.UTF8 ).ReadToEnd( ) ;
			}
		}

		/// <summary>
		/// These four callbacks are handed in by the caller of Create. The creation path passes
		/// null for all of them.
		/// </summary>
		internal Func<LicenseInfo> GetLicenseInfo { get ; private set ; }

		internal System.Action InvalidateLicenseInfo { get ; private set ; }

		internal Action<byte[]> ReloadWebclientFileSystem { get ; private set ; }

		internal Func<string> GetWebClientVersion { get ; private set ; }

		/// <summary>
		/// Eindeutige Kennung dieses Storages.
		/// </summary>
		public string UniqueID
		{
			get
			{
				return UniqueIdentifier ;
			}
		}

		string IStorage.GetDisplayName( )
		{
			// The display name is a stored property whose key comes from a string table entry.
			return StorageProperties[ StringTable.Get( 202083 ) ] ;
		}

		/// <summary>
		/// Ordner, in dem sich die RalviRio-Dateien im Dateisystem befinden.
		/// </summary>
		public string FullPath
		{
			get
			{
				return StorageFolder ;
			}
		}

		private object SystemLockSync = new Object() ;

		private object StorageSync = new Object() ;

		private Dictionary<long, MessageFile> MessageFileCache = new Dictionary<long, MessageFile>();

		/// <summary>
		/// Ordner, in dem sich die RalviRio-Dateien im Dateisystem befinden.
		/// </summary>
		private string StorageFolder ;

		/// <summary>
		/// Produkttyp dieses StorageIndex.
		/// </summary>
		private ProductType StorageType ;

		/// <summary>
		/// Eindeutige Kennung dieses RalviRio-Storages.
		/// </summary>
		private string UniqueIdentifier ;

		/// <summary>
		/// Sperre für den Datenbankzugriff.
		/// </summary>
		private FileLock StorageLock ;

		/// <summary>
		/// Guards the walks over OpenFileGroups in the reporting methods, which acquire it with
		/// 15000 as the timeout argument. It is the first field set when opening.
		/// </summary>
		private ExceptionHandlingLock AccessLock ;

		/// <summary>
		/// MasterDB (FirebirdEmbedded).
		/// </summary>
		private FirebirdEmbeddedDatabase MasterDatabase ;

		/// <summary>
		/// Einstellungen, die dem RalviRio Storage Index zugeordnet sind.
		/// </summary>
		private PropertySetBase StorageProperties ;

		/// <summary>
		/// Liste der geöffneten Dateigruppen.
		/// </summary>
		private List< FileGroup > OpenFileGroups ;

		private DateTime LastConfigurationChange = DateTime.MinValue ;

		/// <summary>
		/// Einstellungsobjekt.
		/// </summary>
		private Settings StorageSettings ;

		private IntervalTimer MaintenanceTimer ;

		/// <summary>
		/// Datenbankprotokollierung
		/// </summary>
		private IAuditLog AuditLog ;

		/// <summary>
		/// Both fields are read by GetFileGroupStatus without taking any lock. Because the
		/// references are weak, the status array does not keep file groups alive.
		/// </summary>
		private volatile int FileGroupCount ;
		private volatile WeakReference<FileGroup>[] FileGroupReferences ;
		private Object LicenseSync = new Object();
		private Object SettingsSync = new Object();
		private DateTime? LastStatusCheck;
		private DateTime? LastCleanupCheck;
		private DateTime? LastSettingsCheck;
		private Object TimerSync = new Object();
		private Object CacheSync = new Object();

		/// <summary>
		/// Instances come only from _Create, which fills every field in a fixed order.
		/// </summary>
		private RalviRio_( )
		{
		}

		/// <summary>
		/// Öffnet einen vorhandenen StorageIndex.
		/// </summary>
		/// <param name="Folder">Pfad des Verzeichnisses, in dem der StorageIndex gespeichert ist.</param>
		/// <param name="Type">Typ des StorageIndex.</param>
		/// <param name="Protocol">Einstellungen des Audit-Protokolls.</param>
		/// <param name="ServiceToken">Security-Token des RalviRio-Serverdienstes.</param>
		/// <param name="PassPhrase">Das zu verwendende Kennwort.</param>
		public static RalviRio_ Create( string Folder, ProductType Type, AuditLogConfiguration Protocol, Func<LicenseInfo> GetLicenseInfo, Action InvalidateLicenseInfo, Action<byte[]> ReloadWebclientFileSystem, Func<string> GetWebClientVersion, byte[] ServiceToken, string PassPhrase, bool SkipAuditLog, bool WithoutTimer = false )
		{
			// The public entry point always opens in normal mode, never in creation mode.
			return _Create( Folder, Type, Protocol, GetLicenseInfo, InvalidateLicenseInfo, ReloadWebclientFileSystem, GetWebClientVersion, ServiceToken, PassPhrase, SkipAuditLog, false, WithoutTimer ) ;
		}

		private static RalviRio_ _Create( string Folder, ProductType Type, AuditLogConfiguration Protocol, Func<LicenseInfo> GetLicenseInfo, Action InvalidateLicenseInfo, Action<byte[]> ReloadWebclientFileSystem, Func<string> GetWebClientVersion, byte[] ServiceToken, string PassPhrase, bool SkipAuditLog, bool CreationMode, bool WithoutTimer )
		{
			try
			{
				DebugLog.Log( "Create {0}", Folder ) ;
				DebugLog.Log( "Check Directory" ) ;
				// Unlike CreateStorageIndex, opening never creates the folder; it must already
				// exist.
				if ( !Directory.Exists( Folder ) )
				{
					throw new ApplicationException( LocalizableText.GetString( TextID.StorageIndex_SpecifiedFolderDoesNotExist, Folder ) ) ;
				}
				/// Öffnen
				DebugLog.Log( "Create FileLock" ) ;
				// The lock file records the process id and the machine name as its owner. It is
				// acquired before anything else is touched and is kept in a local until setup
				// succeeds.
				FileLock Lock = new FileLock( Path.Combine( Folder, "StoreLock.lck" ), "Storage", String.Format( "Process {0} computer {1}", Process.GetCurrentProcess().Id, Environment.MachineName ) ) ;
				Lock.Acquire( ) ;
				try
				{
					RalviRio_ NewStorage = new RalviRio_( ) ;
					try
					{
						NewStorage.AccessLock = new ExceptionHandlingLock( "Storage", true ) ;
						NewStorage.StorageFolder = Folder ;
						NewStorage.StorageType = Type ;
						string DatabaseKeyPath = Path.Combine( Folder, "database.key" ) ;
						bool FirstTimeCreation = false ;
						// If the key file is missing, it is created here from the passphrase. The
						// passphrase check below is then skipped, because the key was just made
						// with it.
						if ( !File.Exists( KeyManagement.getKeyFilePath( DatabaseKeyPath ) ) )
						{
							DebugLog.Log( "Create KeyManagement" ) ;
							KeyManagement.createStorageIndex( DatabaseKeyPath, PassphraseKind.ProductKey, System.Text.Encoding.UTF8.GetBytes( PassPhrase ) ) ;
							FirstTimeCreation = true ;
						}

						DebugLog.Log( "Read KeyManagement" ) ;
						NewStorage.EncryptionKey = KeyManagement.open( DatabaseKeyPath ) ;
						// A service token, when given, is handed to the key store before the
						// passphrase check.
						if ( ServiceToken != null )
						{
							NewStorage.EncryptionKey.hasServiceToken( ServiceToken ) ;
						}

						// For an existing key store of any type but Home, a wrong passphrase
						// aborts opening; a matching one is set on the key store. A
						// KeyProtectorException from validation is only logged as a warning, so
						// opening continues.
						if ( !FirstTimeCreation  )
						{
							if ( Type != ProductType.Home )
							{
								/// Passphrase prüfen.
								if ( NewStorage.EncryptionKey.checkPassphrase( PassPhrase ) )
								{
									NewStorage.EncryptionKey.setPassphrase( PassPhrase );
								}
								else
								{
									throw new Exception( StringTable.Get( 202476 ) );
								}
							}
							try
							{
								NewStorage.EncryptionKey.validateKeyProtector();
							}
							catch (KeyManagement.KeyProtectorException err)
							{
								ServerLog.Warning("Problem checking / updating encryption key\n\n" + ExceptionHelper.GetMessage(err));
							}
						}

						/// Bei der MigrationDB das lock file entfernen.
						if ( FirebirdEmbeddedDatabase.hasMigrationDB( DatabaseKeyPath ) )
						{
							// The migration database's lock file is removed before the master
							// database is opened on the same key path.
							DebugLog.Log( "Remove MigrationDB Lock File" ) ;
							FirebirdEmbeddedDatabase.destroyLockFile( DatabaseKeyPath, null ) ;
							DebugLog.Log( "Finish Remove MigrationDB Lock File" ) ;
						}
						DebugLog.Log( "Create FirebirdDatabase" ) ;
						NewStorage.MasterDatabase = new FirebirdEmbeddedDatabase( DatabaseKeyPath );
						// In creation mode, the product type is recorded as its byte value in
						// invariant decimal, for example "3" for a type whose byte value is 3.
						if (CreationMode)
						{
							NewStorage.MasterDatabase.setInternal("Type", ((Byte)Type).ToString(CultureInfo.InvariantCulture));
						}
						else
						{
							/// Prüfen ob der Storagetyp zum erstellten StorageIndex passt.
							DebugLog.Log("Check StorageIndex Type");

							// An empty stored value counts as absent. A non-numeric value makes
							// int.Parse throw FormatException, which fails the open.
							string StoredType = TextUtility.NullIfEmpty(NewStorage.MasterDatabase.getInternal("Type"));
							int? AlreadyCreatedStorageType = null;
							if (StoredType != null)
							{
								AlreadyCreatedStorageType = int.Parse(StoredType, CultureInfo.InvariantCulture);
							}

							bool TypeConflict = false;
							// A stored type must equal the requested one by byte value; stored "1"
							// opened as a type of value 2 is a conflict. With no stored type,
							// Server and Home adopt the requested type and write it, while every
							// other type is refused.
							if (AlreadyCreatedStorageType.HasValue)
							{
								if ((byte)AlreadyCreatedStorageType.Value != (byte)Type)
								{
									TypeConflict = true;
								}
							}
							else
							{
								// Um Kompatibilität mit älteren StorageIndexen herzustellen.
								if (Enumerations.IsOneOf(Type, ProductType.Server, ProductType.Home))
								{
									NewStorage.MasterDatabase.setInternal("Type", ((Byte)Type).ToString(CultureInfo.InvariantCulture));
								}
								else
								{
									TypeConflict = true;
								}
							}
							
							if (TypeConflict)
							{
								throw new Exception(StringTable.Get(202871));
							}
						}
						// The identifier is copied into a local, so the static
						// ProductInfo.GetStorageID closure returns it. The last store opened in
						// the process sets it.
						NewStorage.UniqueIdentifier = NewStorage.MasterDatabase.getUniqueStorageIndexIdentifier( ) ;
						string StorageID = NewStorage.UniqueIdentifier ;
						ProductInfo.GetStorageID = ( ) => StorageID ;
						DebugLog.Log( "Create Internal DBUpgrade" ) ;
						// The second argument is true in normal mode and false in creation mode.
						// The version range comes from MasterDBUpgrade.
						NewStorage.MasterDatabase.createDBUpgrader( StringTable.Get( 203005 ), !CreationMode, typeof( RalviRio_ ).Assembly, StringTable.Get( 203010 ), NewStorage, MasterDBUpgrade.MasterDBUpgradeFromVersion, MasterDBUpgrade.MasterDBUpgradeToVersion );
						if ( !NewStorage.MasterDatabase.isBaseVersion( null ) )
						{
							ServerLog.Error( "TODO Newly-detected release -1" );
						}

						// Properties are backed by the master database. The file group list starts
						// empty here, and the encryption key is set before any audit log is built.
						NewStorage.StorageProperties = new DatabaseSettings( NewStorage.MasterDatabase );
						NewStorage.OpenFileGroups = new List< FileGroup >( );
						NewStorage.SetEncryptionKey( NewStorage.EncryptionKey.getEncryptionKey( ) );
						// The configured audit log is skipped in creation mode and when
						// SkipAuditLog is set.
						if ( !CreationMode && !SkipAuditLog )
						{
							DebugLog.Log( "Audit log" ) ;
							NewStorage.ConfigureAuditLog();
						}
						// A given Protocol replaces AuditLog with an event log or a file log. The
						// file log is keyed with the decrypted store key. Any other protocol type
						// leaves AuditLog as it was.
						if ( Protocol != null )
						{
							if ( Protocol.Type == AuditLogType.EventLog )
							{
								DebugLog.Log( "Set Audit log to EventLog" );
								NewStorage.AuditLog = new EventLogProtocol( );
							}
							else if ( Protocol.Type == AuditLogType.FileSystem )
							{
								DebugLog.Log( "Set Audit log to File\nFile: {0}", Protocol.Path );
								NewStorage.AuditLog = new FileProtocol( Protocol.Path, NewStorage.EncryptionKey.DecryptedEncryptionKey );
							}
						}
						NewStorage.GetLicenseInfo = GetLicenseInfo;
						NewStorage.InvalidateLicenseInfo = InvalidateLicenseInfo;
						NewStorage.ReloadWebclientFileSystem = ReloadWebclientFileSystem;
						NewStorage.GetWebClientVersion = GetWebClientVersion;
					}
					catch
					{
						/// Im Fehlerfall den Storage schließen.
						NewStorage.Dispose();
						// Dispose above runs while StorageLock is still unset, so the file lock
						// survives it. The outer handler releases the lock before the exception is
						// wrapped.
						throw;
					}
					// The lock is handed over only after setup succeeded, so from here on Dispose
					// releases it.
					NewStorage.StorageLock = Lock;
					// Maintenance starts once right away. WithoutTimer only suppresses the
					// repeating timer, which is built with OnMaintenanceTimer and 15000 as its
					// interval argument.
					if ( !CreationMode )
					{
						NewStorage.StartMaintenance();
						if( !WithoutTimer )
						{
							NewStorage.MaintenanceTimer = new IntervalTimer( NewStorage.OnMaintenanceTimer, null, 15000u ) ;
						}
					}
					return NewStorage ;
				}
				catch
				{
					/// Sperre und Datei schließen.
					Utility.DisposeAndClear<FileLock>( ref Lock ) ;
					throw;
				}
			}
			catch ( Exception error )
			{
				DebugLog.LogError( StringTable.Get( 203396 ), error ) ;
				ExceptionHelper.Report( error );
				throw new Exception( LocalizableText.GetString( TextID.StorageIndex_OpenStorageError, Folder, ExceptionHelper.GetMessage( error ) ), error );
			}
		}

		/// <summary>
		/// User name and domain are lowercased and the password is kept as given, so only the
		/// password is case-sensitive. For "Admin", "CORP" and "pw" the text is "admincorppw" plus
		/// a fixed suffix, hashed as UTF-16 bytes.
		/// </summary>
		internal static string Fingerprint( string UserName, string Domain, string Password )
		{
			if ( UserName == null ) throw new ArgumentNullException( "UserName" ) ;
			if ( Domain == null ) throw new ArgumentNullException( "Domain" ) ;
			if ( Password == null ) throw new ArgumentNullException( "Password" ) ;
			DebugLog.Log( "Calculate authentication fingerprint for \"{0}\"", Domain );
			/// Den Salt erstellen.
			string SourceText = UserName.ToLowerInvariant() + Domain.ToLowerInvariant() + Password + "32565406-FC92-4D35-BB3F-80B18C305F6B";
			/// Den Hashwert erstellen.
			return Cryptography.GetHashValue( Encoding.Unicode.GetBytes( SourceText ) ) ;
		}

		/// <summary>
		/// Timeout must be positive. The result is a password hash of the plain text that _Token
		/// builds from the user name, timeout and password.
		/// </summary>
		internal static string Token( string UserName, string Domain, int Timeout, string Password )
		{
			if ( UserName == null ) throw new ArgumentNullException( "UserName" ) ;
			if ( Domain == null ) throw new ArgumentNullException( "Domain" ) ;
			if ( Password == null ) throw new ArgumentNullException( "Password" ) ;
			if ( Timeout <= 0 ) throw new ArgumentOutOfRangeException( "Timeout" ) ;
			DebugLog.Log( "Calculate authentication fingerprint for \"{0}\"", Domain );
			return Cryptography.GetPasswordHash( _Token( UserName, Timeout, Password ) );
		}

		/// <summary>
		/// Rebuilds the plain text from the same inputs and lets MatchPasswordHash compare it with
		/// the received hash. User name, timeout and password must all match, and the user name is
		/// compared case-insensitively.
		/// </summary>
		private static bool _Match( string TokenThatWasSentToUs, string UserName, int Timeout, string Password )
		{
			string Token = _Token( UserName, Timeout, Password ) ;
			return Cryptography.MatchPasswordHash( TokenThatWasSentToUs, Token ) ;
		}

		private static string _Token(string UserName, int Timeout, string Password)
		{
			// For "Bob", 300 and "pw" this yields "bob300pw" followed by a fixed suffix.
			return UserName.ToLowerInvariant() + Timeout.ToString() + Password + "H5KjhoOP8622GGEGSIBDSAUOdsa325";
		}

		/// <summary>
		/// Gibt den Speicher frei, der vom aktuellen StorageIndex belegt wurde.
		/// </summary>
		public void Dispose()
		{
			// Teardown order matters: the timer stops first, so no new maintenance tick starts
			// during teardown. File groups close before the master database, and the folder lock
			// is released last, so the folder stays locked until everything is closed.
			DebugLog.Log( "Close Storage" ) ;
			/// Alle Timer anhalten.
			Utility.DisposeAndClear<IntervalTimer>( ref this.MaintenanceTimer ) ;
			Utility.DisposeAndClear<ExceptionHandlingLock>( ref this.AccessLock ) ;
			DebugLog.Log( "Close FileGroup" ) ;
			if ( this.OpenFileGroups != null )
			{
				foreach ( FileGroup Storage in OpenFileGroups )
				{
					Storage.Dispose( );
				}
				OpenFileGroups.Clear( );
			}
			Utility.DisposeAndClear<FirebirdEmbeddedDatabase>(ref MasterDatabase);
			Utility.DisposeAndClear<IAuditLog>(ref AuditLog);
			DebugLog.Log( "Close FileLock" ) ;
			/// Sperre schliessen.
			Utility.DisposeAndClear<FileLock>(ref StorageLock);
			DebugLog.Log( "Finish Close" ) ;

			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Liefert die Gesamtanzahl der im Storage gelagerten Nachrichten.
		/// </summary>
		/// <returns>Gesamtanzahl der im Storage gelagerten Nachrichten</returns>
		public long StatisticsNumberOfMessages
		{
			get
			{
				// Sums the message counts of the open groups while holding the access lock; with
				// no groups the result is 0.
				long Total = 0 ;
				using ( this.AccessLock.Acquire( false, 15000, false, false, "TotalMessageCount" ) )
				{
					foreach ( FileGroup Group in this.OpenFileGroups )
					{
						Total += Group.StatisticsNumberOfMessages;
					}
				}
				return Total ;
			}
		}

		/// <summary>
		/// Berechnet Größeninformationen über den Speicherplatz, den der StorageIndex belegt.
		/// </summary>
		/// <param name="MasterDB">Speicherplatz der Masterdatenbank zuzüglich des ersten Werts jeder Dateigruppe.</param>
		/// <param name="Logs">Summe des zweiten Werts jeder Dateigruppe.</param>
		/// <param name="FileGroups">Summe des dritten Werts jeder Dateigruppe.</param>
		public void StorageStatistics( out long MasterDB, out long Logs, out long FileGroups )
		{
			// The master database file size is read before the lock is taken. Each group's first
			// size value is then added to it.
			MasterDB = new FileInfo( this.MasterDatabase.FullPath ).Length ;
			Logs = 0;
			FileGroups = 0;
			using ( this.AccessLock.Acquire( false, 15000, false, false, "StorageStatistics" ) )
			{
				foreach ( FileGroup Group in this.OpenFileGroups )
				{
					long GroupMasterDB, GroupLogs, GroupFiles;
					// A failing group is logged and counted as zero, so one broken group does not
					// abort the totals. For example, a 10 MB database and one group returning 2, 3
					// and 50 MB give MasterDB 12, Logs 3 and FileGroups 50.
					try
					{
						Group.GetStorageSizes( out GroupMasterDB, out GroupLogs, out GroupFiles );
					}
					catch (Exception error)
					{
						DebugLog.LogError( StringTable.Get( 203755 ), error );
						GroupMasterDB = 0;
						GroupLogs = 0;
						GroupFiles = 0;
					}
					MasterDB += GroupMasterDB;
					Logs += GroupLogs;
					FileGroups += GroupFiles;
				}
			}
		}

		/// <summary>
		/// Entfernt nicht mehr benötigte Daten aus allen Dateigruppen.
		/// </summary>
		public void RepairGarbage()
		{
			// Each open group gets RemoveGarbage(true) in list order while the access lock is
			// held.
			using (this.AccessLock.Acquire(false, 15000, false, false, "RepairGarbage"))
			{
				foreach (FileGroup Group in this.OpenFileGroups)
				{
					Group.RemoveGarbage(true);
				}
			}
		}

		/// <summary>
		/// Liefert die Anzahl der Dateigruppen sowie den Status ihrer Jobs und Sperren.
		/// </summary>
		/// <param name="GroupCount">Anzahl der Dateigruppen.</param>
		/// <param name="ActiveJobsCount">Anzahl der Dateigruppen mit aktiven Jobs.</param>
		/// <param name="FileRepairJobsCount">Anzahl der Dateigruppen mit Reparaturjobs.</param>
		/// <param name="LockPending">Gibt an, ob bei einer Dateigruppe eine Sperre aussteht.</param>
		public void GetFileGroupStatus(out int GroupCount, out int ActiveJobsCount, out int FileRepairJobsCount, out bool LockPending)
		{
			// This runs without the access lock. The count and the array are separate volatile
			// reads.
			GroupCount = this.FileGroupCount ;
			ActiveJobsCount = 0;
			FileRepairJobsCount = 0;
			LockPending = false;
			// The array is read once into a local, so a concurrent replacement cannot mix two
			// arrays within one loop. Collected groups are skipped, so ActiveJobsCount can stay
			// below GroupCount; three live groups of which two have active jobs give 2.
			WeakReference<FileGroup>[] Groups = this.FileGroupReferences;
			if ( Groups != null )
			{
				foreach ( WeakReference<FileGroup> Account in Groups )
				{
					if ( Account.TryGetTarget( out FileGroup FileGroup ) )
					{
						FileGroup.GetActiveJobsCountInfo( out bool ActiveJobs, out bool FileRepairJobs, out bool LocksPending ) ;
						if ( ActiveJobs )
						{
							ActiveJobsCount += 1;
						}
						if ( FileRepairJobs )
						{
							FileRepairJobsCount += 1;
						}
						LockPending |= LocksPending;
					}
				}
			}
		}

		/// <summary>
		/// Liefert die Ordnerstruktur, die der angegebene Benutzer einsehen darf.
		/// </summary>
		/// <param name="UserName">Anmeldename des Benutzers.</param>
		/// <param name="Folder">Ordner, unterhalb dessen die Struktur geliefert wird, oder null für alle Ordner.</param>
		/// <param name="ChildrenLevels">Anzahl der zu liefernden Ebenen.</param>
		/// <param name="CheckAccess">Gibt an, ob erweiterte Zugriffsrechte geprüft werden.</param>
		/// <returns>Nachrichtenverzeichnisbaumstruktur mit den sichtbaren Ordnern.</returns>
		public FolderTreeNode GetViewableFolders( string UserName, string Folder, int ChildrenLevels, bool CheckAccess )
		{
			// At least one level is required; int.MaxValue means unlimited depth.
			if ( ChildrenLevels < 1 ) throw new ArgumentOutOfRangeException( "ChildrenLevels" ) ;
			FolderViewScope Scope = new FolderViewScope( ) ;
			Stopwatch SW = Stopwatch.StartNew() ;
			string[] FolderParts ;
			if ( Folder != null )
			{
				FolderParts = FolderPath.Split( Folder ) ;
			}
			else
			{
				FolderParts = null ;
			}

			// Depth counts the parts of Folder, the requested levels and one more; a two-part
			// folder with one level gives 4. The unlimited case is kept apart because adding to
			// int.MaxValue would overflow.
			if (ChildrenLevels != int.MaxValue)
			{
				Scope.Depth = (FolderParts?.Length ?? 0) + ChildrenLevels + 1;
			}
			else
			{
				Scope.Depth = int.MaxValue;
			}
			Scope.Tree = new FolderTree( );

			using (this.AccessLock.Acquire(false, 15000, false, false, "GetViewableFolders"))
			{
				FolderViewSelection Selection = new FolderViewSelection( ) ;
				Selection.Scope = Scope ;

				using (DatabaseTransaction SQLTrans = this.MasterDatabase.StartTransaction(false))
				{
					bool ParentExists;
					// With a user name, prm_HasLoginParent must return a row, and a first column
					// of 1 means a parent exists. Without a user name, a parent is assumed.
					if (UserName!=null)
					{
						using ( FbCommand SQLCmd = this.MasterDatabase.CreateCommand( SQLTrans ) )
						{
							SQLCmd.Parameters.AddWithValue( "@prc_login", UserName ) ;
							SQLCmd.CommandText = "ralvirio.prm_HasLoginParent";
							using ( FbDataReader DatasetBeingRead = SQLCmd.ExecuteReader( ) )
							{
								if ( !DatasetBeingRead.Read( ) ) throw new Exception( "Unexpected condition 5345939" ) ;
								ParentExists = DatasetBeingRead.GetInt16( 0 ) == 1 ;
							}
						}
					}
					else
					{
						ParentExists = true;
					}
					bool UserTraverseAccess = false;
					// Traverse access is evaluated only when a parent exists, CheckAccess is set
					// and the product is not Home; otherwise it stays false.
					if ( ParentExists && CheckAccess && ProductInfo.Type != ProductType.Home )
					{
						UserTraverseAccess = UserInfo.MayTraverseCurrentUserTree( ParentExists, UserName, ProductInfo.Type ) || UserInfo.TryObtainUserForwardedAccess( ParentExists, UserName, ProductInfo.Type );
					}
					// Restricted path. A local view selects just the requested folder. A global
					// view selects each folder from prm_GetViewableFolders as a one-element path
					// at depth 1, skipping ServiceProviderEdition folders that start with a
					// string-table prefix.
					if ( ParentExists && !UserTraverseAccess )
					{
						if ( Folder != null ) // Lokale Sicht
						{
							Selection.Folders = new string[ 1 ] { Folder };
						}
						else
						{
							using ( FbCommand SQLCmd = this.MasterDatabase.CreateCommand( SQLTrans ) )
							{
								String[] LocalSeparatorArray = new String[1];
								SQLCmd.CommandText = "ralvirio.prm_GetViewableFolders";
								using ( FbDataReader DataSetBeingRead = SQLCmd.ExecuteReader( ) )
								{
									while ( DataSetBeingRead.Read( ) )
									{
										LocalSeparatorArray[ 0 ] = DataSetBeingRead.GetString( 0 );
										if ( ( this.StorageType != ProductType.ServiceProviderEdition ) || !LocalSeparatorArray[ 0 ].StartsWith( StringTable.Get( 105830 ), StringComparison.Ordinal ) )
										{
											Selection.Scope.Tree.SelectSubBranch( LocalSeparatorArray, 1 );
										}
									}
								}
								// Folders stays null to mark that the tree was already filled
								// directly from the database.
								Selection.Folders = null;
							}
						}
					}
					else
					{
						if ( Folder != null ) // Lokale Sicht
						{
							// The login folder name is taken from the first part of the requested
							// path.
							string LoginFolderName = FolderPath.GetName( FolderPath.Split( Folder )[ 0 ] );
							using ( FbCommand SQLCmd = this.MasterDatabase.CreateCommand( SQLTrans ) )
							{
								SQLCmd.CommandText = "ralvirio.prm_HasLoginViewableFolders";
								SQLCmd.Parameters.AddWithValue( "@prc_login", UserName ) ;
								SQLCmd.Parameters.AddWithValue( "@prc_login_name", LoginFolderName ) ;
								object Scalar = SQLCmd.ExecuteScalar( ) ;
								// Only an Int16 other than zero grants access. Zero, null or any
								// other result type raises ServerAccessDeniedException.
								if ( Scalar is Int16 )
								{
									if ( (Int16)Scalar == 0 ) throw new ServerAccessDeniedException( ) ;
								}
								else
								{
									throw new ServerAccessDeniedException( ) ;
								}
								Selection.Folders = new string[ 1 ] { Folder };
							}
						}
						else // GlobalSicht
						{
							// The global view selects every parent folder that prm_GetParents
							// returns for the login.
							using ( FbCommand SQLCmd = this.MasterDatabase.CreateCommand( SQLTrans ) )
							{
								SQLCmd.CommandText = "ralvirio.prm_GetParents";
								SQLCmd.Parameters.AddWithValue( "@prc_login", UserName ) ;
								using ( FbDataReader DataSetBeingRead = SQLCmd.ExecuteReader( ) )
								{
									List< string > ParentsToSelect = new List< string >( );
									while ( DataSetBeingRead.Read( ) )
									{
										ParentsToSelect.Add( DataSetBeingRead.GetString( 0 ) );
									}
									Selection.Folders = ParentsToSelect.ToArray( );
								}
							}
						}
					}
					// All queries above share this one transaction, which is committed before the
					// file groups are walked.
					SQLTrans.Commit( );
				}

				// Fast path: in a global view whose tree was already filled, a single level only
				// needs the root folders from the file groups.
				if (Folder == null && Selection.Folders == null && ChildrenLevels == 1)
				{
					this.QuickResolveHierarchyData( Selection.Scope.Tree );
				}
				else
				{
					// Otherwise every message of every open group is passed to the collector. A
					// buffer sized to Depth is allocated unless the depth is unlimited.
					FolderViewCollector Collector = new FolderViewCollector( ) ;
					Collector.Selection = Selection;
					Collector.Buffer = null;
					if ( Collector.Selection.Scope.Depth != int.MaxValue )
					{
						Collector.Buffer = new string[ Collector.Selection.Scope.Depth ] ;
					}
					foreach ( FileGroup Group in this.OpenFileGroups )
					{
						Group.ForMessagesWith( Collector.Collect );
					}
				}
			}

			FolderTreeNode Ret = new FolderTreeNode(null, null, false);
			FolderTree Node = Scope.Tree;
			// Walks down the tree along the requested folder's parts; a part that is not found
			// stops the walk early.
			if ( Folder != null )
			{
				foreach ( string Part in FolderParts )
				{
					if ( !Node.TryGetValue( Part, out Node ) ) break;
				}
			}
			// Writes ChildrenLevels levels below the node that was reached into an empty root
			// node, which is returned even when nothing was found.
			if ( Node != null )
			{
				Node.WriteChildren( Ret, ChildrenLevels );
			}
			SW.Stop( );
			DebugLog.Log( "GetViewableFolder took {0}", SW.Elapsed );
			return Ret;
		}

		/// <summary>
		/// Liefert die erste Ebene aller Ordner des Storages ohne Prüfung der Zugriffsrechte.
		/// </summary>
		/// <returns>Nachrichtenverzeichnisbaumstruktur, das die im Storage verwendeten Ordner enthält.</returns>
		public FolderTreeNode GetSearchableFolders()
		{
			// No access lock is taken and no user is checked; only the first level is written.
			FolderTree Tree = new FolderTree( ) ;
			QuickResolveHierarchyData( Tree ) ;
			FolderTreeNode Ret = new FolderTreeNode(null, null, false);
			Tree.WriteChildren( Ret, 1 ) ;
			return Ret ;
		}

		/// <summary>
		/// Ermittelt die Ordner aller Dateigruppen unterhalb der Wurzel.
		/// </summary>
		/// <param name="Result">Ordnerstruktur, in die die Ordner eingetragen werden.</param>
		private void QuickResolveHierarchyData( FolderTree Result )
		{
			// The path has two slots, and the second is preset to a string-table root name before
			// each group's messages are walked.
			RootFolderCollector Parents = new RootFolderCollector
			{
				Tree = Result,
				Path = new string[ 2 ]
			};
			Parents.Path[ 1 ] = StringTable.Get( 105830 );
			/// Alle Speicherdateigruppen holen.
			foreach ( FileGroup Group in this.OpenFileGroups )
			{
				Group.ForMessagesWith( Parents.Collect );
			}
		}

		/// <summary>
		/// Liefert alle verfügbaren IDValues und ihren Ordnerpfad.
		/// </summary>
		/// <returns>Ein Dictionary, welches die IdValues als Key und die Ordnerpfade als Item enthält.</returns>
		Dictionary< long, string > IStorage.GetFolderPathById( )
		{
			// The lookup gets its own transaction, which ends when it is disposed.
			using ( DatabaseTransaction trans = MasterDatabase.StartTransaction( false ) )
			{
				return GetFolderPathById( MasterDatabase, trans ) ;
			}
		}

		private static Dictionary< long, string > GetFolderPathById( FirebirdEmbeddedDatabase db, DatabaseTransaction transaction )
		{
			// First pass: maps each row's own id (first column) to its parent id, with -1 for
			// NULL, and its folder part. A repeated id keeps its last row.
			Dictionary< long, KeyValuePair< long, string > > TempParentChild = new Dictionary< long, KeyValuePair< Int64, String > >( );
			using ( FbCommand cmd = db.CreateCommand( transaction ) )
			{
				cmd.CommandText = "SELECT VID, VIDPID, VPRNLOGIN FROM ralvirio.MESSAGEDATADIRECTORY";
				using ( FbDataReader dr = cmd.ExecuteReader( ) )
				{
					while ( dr.Read( ) )
					{
						long ParentID = dr.GetInt64( 0 );
						long Parent;
						if ( dr.IsDBNull( 1 ) )
						{
							Parent = -1L;
						}
						else
						{
							Parent = dr.GetInt64( 1 );
						}
						string FolderPart = dr.GetString( 2 );
						TempParentChild[ ParentID ] = new KeyValuePair< Int64, String >( Parent, FolderPart );
					}
				}
			}
			Dictionary< long, string > ReturnDictionary = new Dictionary< Int64, String >();
			// Second pass: follows parent links upward, collecting parts until an entry whose
			// parent is -1; that root's own part is not added. Every parent id must itself be a
			// row, or the dictionary indexer throws KeyNotFoundException.
			foreach ( Int64 Child in TempParentChild.Keys )
			{
				List< string > Stack = new List< string >();
				Int64 ParentID = Child;
				while ( true )
				{
					KeyValuePair< Int64, String > Element = TempParentChild[ ParentID ];
					if ( Element.Key == -1L ) break;
					Stack.Add( Element.Value );
					ParentID = Element.Key;
				}
				// Roots give an empty stack and are left out. With rows 1 (root), 2 (parent 1,
				// "a") and 3 (parent 2, "b"), id 3 maps to the join of "a" and "b", id 2 to "a",
				// and id 1 is omitted.
				if ( Stack.Count == 0 ) continue;
				Stack.Reverse( );
				ReturnDictionary[ Child ] = FolderPath.Join( Stack );
			}
			return ReturnDictionary;
		}
	}
}
