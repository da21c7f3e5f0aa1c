/*
 * Caches model objects per entity in memory, each entity backed by its own persistent dictionary
 * file under the base directory. Get loads an entity's file on first use and runs Upgrade; Put and
 * Remove call Get first, so the cache entry and file handle exist before they write. With a null
 * base directory, objects live only in memory. One lock on persistentDictionaries guards both
 * dictionaries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Manager.Persistence;
using Manager.Model;
using Manager.Model.Obsolete;

namespace Manager
{
	public sealed class ApplicationData
	{
		public string BaseDirectory { get; private set; }
		
		private Dictionary<Guid, Dictionary<Guid, Manager.Model.Object>> entityObjects = new Dictionary<Guid, Dictionary<Guid, Manager.Model.Object>>();
		private Dictionary<Guid, PersistentDictionary> persistentDictionaries = new Dictionary<Guid, PersistentDictionary>();
		
		public ApplicationData(string baseDirectory)
		{
			this.BaseDirectory = baseDirectory;
			
			if (baseDirectory != null)
			{
				if (!Directory.Exists(baseDirectory)) Directory.CreateDirectory(baseDirectory);
			}
		}
		
		public Manager.Model.Object[] Get(Guid entityId)
		{
			bool loaded;
			// A quick check under the lock, then a recheck at the next lock, so only one thread
			// builds an entity's cache.
			lock (persistentDictionaries) loaded = entityObjects.ContainsKey(entityId);
			if (!loaded)
			{
				lock (persistentDictionaries)
				{
					// Another thread may have loaded this entity between the two locks.
					if (!entityObjects.ContainsKey(entityId))
					{
						var objects = new Dictionary<Guid, Manager.Model.Object>();
						if (BaseDirectory != null)
						{
							var persistentDictionary = new PersistentDictionary(Path.Combine(BaseDirectory, entityId.ToString() + ".manager"));
							try
							{
								foreach (var key in persistentDictionary.Keys)
								{
									var bytes = persistentDictionary.Get(key);
									// Each stored record is a 16-byte type GUID followed by the
									// serialized body, so a 40-byte record gives a 24-byte body.
									var typeGuid = new Guid(bytes.Take(16).ToArray());
									// Records of the ObsoleteObject or Blob types stay in the file
									// but are not cached.
									if (Serialization.GetTypeByGuid(typeGuid) != typeof(ObsoleteObject) && Serialization.GetTypeByGuid(typeGuid) != typeof(Blob))
									{
										bytes = bytes.Skip(16).ToArray();
										var o = (Manager.Model.Object)Serialization.Deserialize(typeGuid, bytes);
										o.Key = key;
										objects.Add(key, o);
									}
								}
							}
							catch
							{
								// Nothing has been added to either dictionary yet, so a later Get
								// tries the load again.
								persistentDictionary.Dispose();
								throw;
							}
							persistentDictionaries.Add(entityId, persistentDictionary);
						}
						entityObjects.Add(entityId, objects);
					}
				}

				// Upgrade runs after the lock is released.
				new Upgrade(){FileID = entityId, Objects = this}.Process();
			}
			lock (persistentDictionaries) return entityObjects[entityId].Values.ToArray();
		}
		
		public T[] Get<T>(Guid entityId) where T : Manager.Model.Object
		{
			return Get(entityId).OfType<T>().ToArray();
		}
		
		public Guid Put(Guid entityId, Manager.Model.Object o)
		{
			// Loads the entity first, so persistentDictionaries holds its entry.
			Get(entityId);
			if (BaseDirectory != null)
			{
				var persistentDictionary = persistentDictionaries[entityId];
				var serialized = Serialization.Serialize(o);
				var ms = new MemoryStream();
				var bw = new BinaryWriter(ms);
				// Writes the same layout that Get reads: type GUID bytes, then body.
				bw.Write(serialized.Item1.ToByteArray());
				bw.Write(serialized.Item2);
				bw.Flush();
				persistentDictionary.Put(o.Key, ms.ToArray());
			}
			lock (persistentDictionaries)
			{
				if (entityObjects[entityId].ContainsKey(o.Key))
				{
					entityObjects[entityId][o.Key] = o;
				}
				else
				{
					entityObjects[entityId].Add(o.Key, o);
				}
			}
			return o.Key;
		}
		
		public void Remove(Guid entityId, Guid objectId)
		{
			Get(entityId);
			lock (persistentDictionaries)
			{
				if (BaseDirectory != null)
				{
					persistentDictionaries[entityId].Remove(objectId);
				}
				entityObjects[entityId].Remove(objectId);
			}
		}
		
		public string GetBusinessName(Guid entityId)
		{
			// Business names come from the objects of the Guid.Empty entity; Single throws unless
			// exactly one Business has this key.
			return Get(Guid.Empty).OfType<Business>().Single(x => x.Key == entityId).Name;
		}
		
		public string CustomerToken
		{
			get
			{
				// Returns the token file's text, or null when there is no base directory or no
				// file.
				if (BaseDirectory != null && File.Exists(Path.Combine(BaseDirectory, "token"))) return File.ReadAllText(Path.Combine(BaseDirectory, "token"));
				return null;
			}
		}
	}
}
