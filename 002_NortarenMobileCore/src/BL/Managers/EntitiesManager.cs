/*
 * Keeps the app's conference manifest and the fixed set of local tables in shared static state.
 * The static constructor builds the system table manifests and creates those tables in
 * MainDatabase. It then parses the manifest string saved in SettingManager into the conference
 * list. LoadManifest asks ServiceClient for a newer manifest and saves and parses it inside a
 * DataManager transaction. It then creates tables for every conference's entities and clears the
 * stored update time of each collection name CreateTables returns. The current conference is
 * chosen by the internal name held in SettingManager, and small helpers map collection types to
 * names and look up field cache priorities.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using QuaroLin.Nortaren.DataManifest;
using Nortaren.Mobile.Core.BL.Contracts;
using Nortaren.Mobile.Core.DAL;
using Nortaren.Mobile.Core.DL;
using Nortaren.Mobile.Core.SAL;

namespace Nortaren.Mobile.Core.BL.Managers
{
	public static class EntitiesManager
	{
		/// <summary>
		/// Runs once before the first use of the class. System tables are created before any
		/// manifest work, so they exist even when no manifest has been saved yet.
		/// </summary>
		static EntitiesManager()
		{
			SystemEntities = CreateSystemEntities();
			MainDatabase.CreateTables(SystemEntities);

			// With no saved manifest the conference list stays null, and CurrentConference then
			// reads as null.
			if (string.IsNullOrWhiteSpace(SettingManager.ManifestString))
			{
				return;
			}

			// ParseManifest rethrows failures as ArgumentException. Catching it here keeps a bad
			// stored manifest from failing type initialization, which would make every later use
			// of the class throw TypeInitializationException.
			try
			{
				Conferencies = ParseManifest(SettingManager.ManifestString).Conferences;
			}
			catch (Exception e)
			{
				Logger.Instance.Log(e);
			}
		}

		/// <summary>
		/// When FilterConferences is true this builds a new list on each read, so edits to the
		/// result never reach the stored list. When it is false, the stored list itself is
		/// returned, and it is null when nothing has been parsed.
		/// </summary>
		public static List<ConferenceManifest> Conferencies
		{
			get
			{
				if (FilterConferences && allConferencies != null)
				{
					// Matching is ordinal and case-sensitive; e.g. stored conferences A, B and C
					// with authorised names {"B"} yield a list holding only B.
					return allConferencies.Where(o => AuthenticationManager.AutorisedConferenceInternalNames.Contains(o.InternalName, StringComparer.Ordinal)).ToList();
				}

				return allConferencies;
			}
			private set
			{
				allConferencies = value;
			}
		}

		public static EntitityManifestCollection SystemEntities
		{
			get;
			private set;
		}

		/// <summary>
		/// The choice is stored as an internal name, so it survives replacement of the conference
		/// list. Because the lookup goes through Conferencies, a stored conference that filtering
		/// removes reads as null. The setter requires a non-null value, since it reads
		/// value.InternalName.
		/// </summary>
		public static ConferenceManifest CurrentConference
		{
			get
			{
				if (Conferencies == null || string.IsNullOrEmpty(SettingManager.CurrentConferenceInternalName))
				{
					return null;
				}

				return Conferencies.FirstOrDefault(o => o.InternalName == SettingManager.CurrentConferenceInternalName);
			}
			set
			{
				SettingManager.CurrentConferenceInternalName = value.InternalName;
			}
		}

		/// <summary>
		/// True when a name is stored but no entry in the current list matches it, for example
		/// after a new manifest drops that conference or filtering hides it. A stored empty name
		/// also counts, because CurrentConference treats it as unset while this check only tests
		/// for null.
		/// </summary>
		public static bool CurrentConferenceWasGone
		{
			get
			{
				return SettingManager.CurrentConferenceInternalName != null && CurrentConference == null;
			}
		}

		/// <summary>
		/// Read on every Conferencies access, so changing it takes effect on the next read without
		/// reparsing.
		/// </summary>
		public static bool FilterConferences = false;
		/// <summary>
		/// Unfiltered backing list; LoadManifest iterates it directly so tables are made for every
		/// conference, authorised or not.
		/// </summary>
		private static List<ConferenceManifest> allConferencies;

		/// <summary>
		/// Returns an empty list when no conference is current. Otherwise it gives the internal
		/// names of entities whose CollectionType string equals the type's name. Where and Select
		/// are deferred, so the filtering runs when the caller enumerates the result. Unknown maps
		/// to an empty string and so matches only entities with an empty CollectionType.
		/// </summary>
		public static IEnumerable<string> GetCurrentConferenceCollectionNames(CollectionTypes collectionType)
		{
			if (CurrentConference == null)
			{
				return new List<string>(0);
			}

			string collectionTypeName = GetCollectionTypeName(collectionType);

			return CurrentConference.Entities.Where(o => o.CollectionType == collectionTypeName).Select(o => o.InternalName);
		}

		/// <summary>
		/// After the rebuild only the system tables are recreated here. Conference tables are
		/// created again by LoadManifest.
		/// </summary>
		public static void RecreateDataBase()
		{
			MainDatabase.RecreateDataBase();
			MainDatabase.CreateTables(SystemEntities);
		}

		/// <summary>
		/// An empty collection name gives 1. A missing field or a null CachePriority gives 2; e.g.
		/// field "Title" with priority 3 gives 3, and with null gives 2. A current conference is
		/// required, and First throws InvalidOperationException when no entity has that name.
		/// </summary>
		public static byte GetCachePriority(string collectionName, string fieldName)
		{
			if (string.IsNullOrEmpty(collectionName))
			{
				return 1;
			}

			var collect = CurrentConference.Entities.First(o => o.InternalName == collectionName);

			foreach (var field in collect.Fields)
			{
				if (field.Name == fieldName)
				{
					return field.CachePriority ?? 2;
				}
			}
			return 2;
		}

		/// <summary>
		/// Exact, case-sensitive match on the eight names GetCollectionTypeName produces, so the
		/// two methods round-trip for every type except Unknown.
		/// </summary>
		public static CollectionTypes GetCollectionType(string collectionTypeName)
		{
			switch (collectionTypeName)
			{
				case "Metadata":
					return CollectionTypes.Metadata;
				case "Events":
					return CollectionTypes.Events;
				case "Participants":
					return CollectionTypes.Participants;
				case "Areas":
					return CollectionTypes.Areas;
				case "Catalog":
					return CollectionTypes.Catalog;
				case "News":
					return CollectionTypes.News;
				case "InfoPages":
					return CollectionTypes.InfoPages;
				case "Tags":
					return CollectionTypes.Tags;
				default:
					return CollectionTypes.Unknown;
			}
		}

		/// <summary>
		/// Unknown and any unlisted value map to string.Empty.
		/// </summary>
		public static string GetCollectionTypeName(CollectionTypes collectionType)
		{
			switch (collectionType)
			{
				case CollectionTypes.Metadata:
					return "Metadata";
				case CollectionTypes.Events:
					return "Events";
				case CollectionTypes.Participants:
					return "Participants";
				case CollectionTypes.Areas:
					return "Areas";
				case CollectionTypes.Catalog:
					return "Catalog";
				case CollectionTypes.News:
					return "News";
				case CollectionTypes.InfoPages:
					return "InfoPages";
				case CollectionTypes.Tags:
					return "Tags";
				default:
					return string.Empty;
			}
		}

		/// <summary>
		/// Returns true when the service answers and the manifest is unchanged, empty, or saved and
		/// parsed without error. It returns false on a service error or when the transaction
		/// throws. The stored update time is sent so the service can report whether anything
		/// changed.
		/// </summary>
		public static async Task<bool> LoadManifest()
		{
			var client = new ServiceClient();
			var response = await client.GetAppManifestAsync(SettingManager.LatestManifestUpdateTime);
			
			if (response.Success)
			{
				// Result entries are cast directly, so a missing key or a value of another type
				// throws out of this method uncaught.
				var manifestIsChanged = (bool)response.Result["Changed"];

				//	If manifest is changed then save and parse it
				if (manifestIsChanged)
				{
					var manifestString = (string)response.Result["AppManifest"];

					// Runs inside DataManager.RunInTransactionAsync, so any exception here reaches
					// the catch below. The setting is read back after writing; a mismatch is only
					// logged, and parsing uses the read-back value.
					Func<Task> saveManifestString = async () =>
					{
						SettingManager.ManifestString = manifestString;
						if (manifestString != SettingManager.ManifestString)
						{
							Logger.Instance.Log("SaveManifestString failure");
						}

						var manifest = ParseManifest(SettingManager.ManifestString);

						Conferencies = manifest.Conferences;

						// Written only after parsing succeeds, so a parse exception leaves the
						// previous time in place and the next call asks for the manifest again.
						SettingManager.LatestManifestUpdateTime = manifest.LastUpdateDate;

						foreach (var conference in allConferencies)
						{
							// For each collection name CreateTables returns, the stored latest
							// update time is cleared, so no earlier timestamp remains for those
							// collections.
							var collectionNames = MainDatabase.CreateTables(conference.Entities);

							foreach (var collectionName in collectionNames)
							{
								SettingManager.SetLatestUpdateTime(collectionName, null);
							}
						}
					};

					// A blank manifest string is skipped, and the method still returns true with
					// no state changed.
					if (!string.IsNullOrWhiteSpace(manifestString))
					{
						try
						{
							await DataManager.RunInTransactionAsync(saveManifestString);
						}
						catch (Exception e)
						{
							Logger.Instance.Log(e);

							//	Parsing the old manifest
							try
							{
								// The lambda may have replaced Conferencies before a later step
								// threw. Reparsing the stored manifest sets the list again from
								// whatever string is saved.
								var manifest = ParseManifest(SettingManager.ManifestString);

								Conferencies = manifest.Conferences;
							}
							catch (Exception parseError)
							{
								Logger.Instance.Log(parseError);
							}
							return false;
						} 
					}
				}
			}
			else
			{
				// Appends the service's Error entry to a fixed message, logs it and reports
				// failure.
				Logger.Instance.Log(new Exception("Ошибка в получении манифеста через сервис" + (string)response.Result["Error"]));
				return false;
			}

			return true;
		}

		/// <summary>
		/// Nine system tables, added in this order, are created at startup and again after
		/// RecreateDataBase.
		/// </summary>
		private static EntitityManifestCollection CreateSystemEntities()
		{
			var collection = new EntitityManifestCollection();

			collection.Add(CreateSettingsTableManifest());

			collection.Add(CreateVotesTableManifest());

			collection.Add(CreateManyToManyTableManifest());

			collection.Add(CreateFavoritesTableManifest());

			collection.Add(CreateNotesTableManifest());

			collection.Add(CreateAppointmentsTableManifest());

			collection.Add(CreateConferenceUsersTableManifest());

			collection.Add(CreateContactsTableManifest());

			collection.Add(CreateMessagesTableManifest());

			return collection;
		}

		/// <summary>
		/// Each row links two long ids, qualified by table name and field name.
		/// </summary>
		private static EntityManifest CreateManyToManyTableManifest()
		{
			var entity = new EntityManifest();

			entity.Fields.Add(new FieldManifest
			{
				Name = "TableName",
				Type = typeof(string)
			});

			entity.Fields.Add(new FieldManifest
			{
				Name = "FieldName",
				Type = typeof(string)
			});

			entity.Fields.Add(new FieldManifest
			{
				Name = "FirstId",
				Type = typeof(long)
			});

			entity.Fields.Add(new FieldManifest
			{
				Name = "SecondId",
				Type = typeof(long)
			});

			entity.isPrimaryKeyAutoInc = true;
			entity.InternalName = "ManyToManyLinks";

			return entity;
		}

		private static EntityManifest CreateSettingsTableManifest()
		{
			var entity = new EntityManifest();

			entity.Fields.Add(new FieldManifest
			{
				Name = "Parameter",
				Type = typeof(string)
			});

			entity.Fields.Add(new FieldManifest
			{
				Name = "Value",
				Type = typeof(string)
			});

			entity.isPrimaryKeyAutoInc = true;
			entity.InternalName = "Setting";

			return entity;
		}

		private static EntityManifest CreateVotesTableManifest()
		{
			var entity = new EntityManifest();

			entity.Fields.Add(new FieldManifest
			{
				Name = "ConferenceInternalName",
				Type = typeof(string)
			});

			entity.Fields.Add(new FieldManifest
			{
				Name = "CollectionInternalName",
				Type = typeof(string)
			});

			entity.Fields.Add(new FieldManifest
			{
				Name = "ItemId",
				Type = typeof(long)
			});

			entity.Fields.Add(new FieldManifest
			{
				Name = "RateValue",
				Type = typeof(double)
			});

			entity.isPrimaryKeyAutoInc = true;
			entity.InternalName = "Votes";

			return entity;
		}

		private static EntityManifest CreateFavoritesTableManifest()
		{
			var entity = new EntityManifest();

			entity.Fields.Add(new FieldManifest
			{
				Name = "TableName",
				Type = typeof(string)
			});

			entity.Fields.Add(new FieldManifest
			{
				Name = "Favorites",
				Type = typeof(string)
			});

			entity.isPrimaryKeyAutoInc = true;
			entity.InternalName = "Favorites";

			return entity;
		}

		private static EntityManifest CreateConferenceUsersTableManifest()
		{
			var entity = new EntityManifest();

			entity.Fields.Add(new FieldManifest
			{
				Name = "InternalConferenceName",
				Type = typeof(string)
			});
			entity.Fields.Add(new FieldManifest
			{
				Name = "ParticipantId",
				Type = typeof(long)
			});
			entity.Fields.Add(new FieldManifest
			{
				Name = "FirstName",
				Type = typeof(string)
			});
			entity.Fields.Add(new FieldManifest
			{
				Name = "LastName",
				Type = typeof(string)
			});
			entity.Fields.Add(new FieldManifest
			{
				Name = "Email",
				Type = typeof(string)
			});
			entity.Fields.Add(new FieldManifest
			{
				Name = "ParticipantCollection",
				Type = typeof(string)
			});
			entity.Fields.Add(new FieldManifest
			{
				Name = "Permissions",
				Type = typeof(string)
			});
			entity.Fields.Add(new FieldManifest
			{
				Name = "Passcode",
				Type = typeof(string)
			});

			entity.isPrimaryKeyAutoInc = true;
			entity.InternalName = "ConferenceUsers";

			return entity;
		}

		private static EntityManifest CreateContactsTableManifest()
		{
			var entity = new EntityManifest();

			entity.Fields.Add(new FieldManifest
			{
				Name = "ContactId",
				Type = typeof(long)
			});
			entity.Fields.Add(new FieldManifest
			{
				Name = "FirstName",
				Type = typeof(string)
			});
			entity.Fields.Add(new FieldManifest
			{
				Name = "LastName",
				Type = typeof(string)
			});
			entity.Fields.Add(new FieldManifest
			{
				Name = "ContactCollection",
				Type = typeof(string)
			});

			entity.isPrimaryKeyAutoInc = true;
			entity.InternalName = "Contacts";

			return entity;
		}

		private static EntityManifest CreateMessagesTableManifest()
		{
			var entity = new EntityManifest();

			entity.Fields.Add(new FieldManifest
			{
				Name = "ServerId",
				Type = typeof(long)
			});
			entity.Fields.Add(new FieldManifest
			{
				Name = "MessageId",
				Type = typeof(string)
			});
			entity.Fields.Add(new FieldManifest
			{
				Name = "Date",
				Type = typeof(DateTime)
			});
			entity.Fields.Add(new FieldManifest
			{
				Name = "Text",
				Type = typeof(string)
			});
			entity.Fields.Add(new FieldManifest
			{
				Name = "RecipientId",
				Type = typeof(long)
			});
			entity.Fields.Add(new FieldManifest
			{
				Name = "SenderId",
				Type = typeof(long)
			});
			entity.Fields.Add(new FieldManifest
			{
				Name = "RecipientCollection",
				Type = typeof(string)
			});
			entity.Fields.Add(new FieldManifest
			{
				Name = "SenderCollection",
				Type = typeof(string)
			});
			entity.Fields.Add(new FieldManifest
			{
				Name = "ConferenceName",
				Type = typeof(string)
			});
			entity.Fields.Add(new FieldManifest
			{
				Name = "IsRead",
				Type = typeof(int)
			});
			entity.Fields.Add(new FieldManifest
			{
				Name = "IsSent",
				Type = typeof(int)
			});

			entity.isPrimaryKeyAutoInc = true;
			entity.InternalName = "Messages";

			return entity;
		}

		private static EntityManifest CreateAppointmentsTableManifest()
		{
			var entity = new EntityManifest();

			entity.Fields.Add(new FieldManifest
			{
				Name = "AppointmentId",
				Type = typeof(string)
			});
			entity.Fields.Add(new FieldManifest
			{
				Name = "StartDateTime",
				Type = typeof(DateTime)
			});
			entity.Fields.Add(new FieldManifest
			{
				Name = "Description",
				Type = typeof(string)
			});
			entity.Fields.Add(new FieldManifest
			{
				Name = "InitiatorParticipantId",
				Type = typeof(long)
			});
			entity.Fields.Add(new FieldManifest
			{
				Name = "InitiatorParticipantCollection",
				Type = typeof(string)
			});

			entity.Fields.Add(new FieldManifest
			{
				Name = "ParticipantId",
				Type = typeof(long)
			});
			entity.Fields.Add(new FieldManifest
			{
				Name = "ParticipantCollection",
				Type = typeof(string)
			});
			entity.Fields.Add(new FieldManifest
			{
				Name = "Duration",
				Type = typeof(int)
			});
			entity.Fields.Add(new FieldManifest
			{
				Name = "AreaId",
				Type = typeof(long)
			});
			entity.Fields.Add(new FieldManifest
			{
				Name = "Status",
				Type = typeof(string)
			});

			// Among these system tables, only Appointments has no auto-incremented primary key.
			entity.isPrimaryKeyAutoInc = false;
			entity.InternalName = "Appointments";

			return entity;
		}

		private static EntityManifest CreateNotesTableManifest()
		{
			var entity = new EntityManifest();

			entity.Fields.Add(new FieldManifest
			{
				Name = "LinkedItemCollectionName",
				Type = typeof(string)
			});
			entity.Fields.Add(new FieldManifest
			{
				Name = "LinkedItemId",
				Type = typeof(long)
			});
			entity.Fields.Add(new FieldManifest
			{
				Name = "Text",
				Type = typeof(string)
			});
			entity.Fields.Add(new FieldManifest
			{
				Name = "ModifyDate",
				Type = typeof(DateTime)
			});
			entity.Fields.Add(new FieldManifest
			{
				Name = "LinkedItemInitParams",
				Type = typeof(string)
			});
			entity.Fields.Add(new FieldManifest
			{
				Name = "LinkedItemType",
				Type = typeof(int)
			});
			entity.Fields.Add(new FieldManifest
			{
				Name = "EventsCollectionName",
				Type = typeof(string)
			});
			entity.Fields.Add(new FieldManifest
			{
				Name = "AreaCollectionName",
				Type = typeof(string)
			});
			entity.Fields.Add(new FieldManifest
			{
				Name = "ExpertsCollectionName",
				Type = typeof(string)
			});
			entity.Fields.Add(new FieldManifest
			{
				Name = "CatalogCollectionName",
				Type = typeof(string)
			});
			entity.Fields.Add(new FieldManifest
			{
				Name = "EventTagsCollectionName",
				Type = typeof(string)
			});
			entity.Fields.Add(new FieldManifest
			{
				Name = "ExpertsGroups",
				Type = typeof(string)
			});

			entity.isPrimaryKeyAutoInc = true;
			entity.InternalName = "Notes";

			return entity;
		}

		/// <summary>
		/// Deserializes the XML, then, if a URL cacher is set, starts caching conference logos on a
		/// background task without awaiting it. The return therefore does not wait for caching, and
		/// exceptions inside that task are not caught by this try. A deserialization failure
		/// becomes an ArgumentException whose message holds the full manifest text, with the
		/// original exception as its inner exception.
		/// </summary>
		private static AppManifest ParseManifest(string manifest)
		{
			try
			{
				var result = AppManifestSerialization.FromXml(manifest);

				//	Start background caching of icons 
				if (GlobalUrlCacher.Cacher != null)
				{
					Task.Run(async () =>
					{
						foreach (var conf in result.Conferences)
						{
							// Logos load one at a time with priority 0, each keyed by its
							// conference's internal name.
							await GlobalUrlCacher.Cacher.LoadAsync(conf.LogoUrl, 0, conf.InternalName);
						}
					});
				}

				return result;
			}
			catch (Exception e)
			{
				throw new ArgumentException(string.Format("Cannot deserialize xml data manifest ({0})", manifest), e);
			}
		}
	}
}
