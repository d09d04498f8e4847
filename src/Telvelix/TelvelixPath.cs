/*
 * Wraps a path string with two flags that decide where reads come from. IsAsset with IsResource
 * goes through Unity's Resources.Load. IsAsset alone reads the file under Application.dataPath and
 * works only in the editor, and without IsAsset the path is read straight from disk. Add changes
 * the instance in place and returns it, while Clone copies first. The overloads taking
 * cacheDuration and ref tryCache compare the file's last-write value from TelvelixEncoding.UnixOf
 * with cacheDuration, and Load<T> deserializes raw bytes under a binder that restricts which types
 * it accepts.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace Telvelix
{
	[ExecuteInEditMode()]
	public class TelvelixPath
	{
		private string path = string.Empty;

		private TelvelixPath(string path, bool asset = false, bool resource = false)
		{
			this.path = path;
			this.IsAsset = asset;
			this.IsResource = resource;
			this.DirectorySeparator = "/";
		}

		public bool IsAsset { get; private set; }

		public bool IsResource { get; private set; }

		public string DirectorySeparator { get; private set; }

		public string Path
		{
			get { return path; }
		}

		public static TelvelixPath FromAsset(string path)
		{
			return new TelvelixPath(path, true, false);
		}

		public static TelvelixPath FromAssetResources(string path)
		{
			return new TelvelixPath(path, true, true);
		}

		public static TelvelixPath FromDataResources(string path)
		{
			return new TelvelixPath(path, false, true);
		}

		public static TelvelixPath FromData(string path)
		{
			string p = Application.dataPath;
			return new TelvelixPath(p, false, false).Add(path);
		}

		/// <summary>
		/// Each element must be non-null. The result always starts with the separator. Example:
		/// ("/", "a", "/b") gives "/a/b".
		/// </summary>
		public static string JoinPath(string separator, params string[] paths)
		{
			string result = string.Empty;

			if (paths != null)
			{
				for (int i = 0; i < paths.Length; i++)
				{
					string path = paths[i];
					// Only one leading separator is stripped, so ("/", "a", "//b") gives "/a//b";
					// a null or empty array gives an empty string.
					if (path.StartsWith(separator))
						path = path.Substring(separator.Length);

					result += result.EndsWith(separator) ? path : separator + path;
				}
			}
			
			return result;
		}

		public static string JoinUrl(string host, params string[] paths)
		{
			string result = host;

			if (paths != null)
			{
				for (int i = 0; i < paths.Length; i++)
				{
					string path = paths[i];
					string lowwerCase = path.ToLower();
					if (lowwerCase.StartsWith("http"))
					{
						if (i == 0)
							result = path;
						else
							return path;
						
					}
					else
					{
						if (path.StartsWith("/"))
							path = path.Substring(1);

						result += result.EndsWith("/") ? path : "/" + path;
					}
				}
			}

			return result;
		}

		public TelvelixPath Add(string path)
		{
			if (!string.IsNullOrEmpty(path))
			{
				this.path = string.IsNullOrEmpty(this.path) ? path : this.path + this.DirectorySeparator + path;
				// Example: "a" plus "/b" joins to "a//b" and collapses to "a/b"; Replace works on
				// non-overlapping pairs, so a run of three slashes ends as two.
				this.path = this.path.Replace(DirectorySeparator + DirectorySeparator, DirectorySeparator);
			}
			return this;
		}

		public void AddTo(List<string> list)
		{
			list.Add(path);
		}

		public TelvelixPath Clone(string p)
		{
			// The copy keeps both flags, and Add then extends only the copy, leaving this instance
			// unchanged.
			TelvelixPath np = new TelvelixPath(this.path, this.IsAsset, this.IsResource);
			return np.Add(p);
		}

		public TelvelixPath Clear()
		{
			path = string.Empty;
			return this;
		}

		public T Load<T>(T def = null) where T : UnityEngine.Object
		{
			bool t = true;
			// With tryCache true and long.MaxValue, a file on disk is read whatever its last-write
			// value.
			return Load<T>(long.MaxValue, ref t, def);
		}

		public T Load<T>(long cacheDuration, ref bool tryCache, T def = null)  where T : UnityEngine.Object
		{
			byte[] b = null;

			if (IsAsset)
			{
				tryCache = false;

				if (IsResource)
				{
					T o = Resources.Load<T>(path);
					return o != null ? o : def;
				}

				// In the editor the bytes are read here; the cache check below, with tryCache now
				// false, reads the same file again only when its last-write value is below
				// cacheDuration. In a player a non-resource asset always gives def.
				if (Application.isEditor)
				{
					var p = this.GetEditablePath();
					b = File.Exists(p) ? File.ReadAllBytes(p) : null;
					if (b == null)
						return def;
				}
				else
				{
					return def;
				}
			}
			else
			{
				if (!File.Exists(path))
				{
					tryCache = false;
					return def;
				}
			}

			long lastMod = this.GetLastFileModifyUnix();
			// With cacheDuration 100: a last-write value of 50 reads and sets tryCache to false; a
			// value of 150 reads only if tryCache was true and keeps it true; otherwise nothing is
			// read and def comes back.
			if (lastMod < cacheDuration || (lastMod >= cacheDuration && tryCache))
			{
				tryCache = (lastMod >= cacheDuration);
				b = File.ReadAllBytes(this.GetEditablePath());
			}

			if (b == null)
			{
				return def;
			}

			T t = b as T;
			if (t != null)
			{
				return t;
			}

			// Exceptions from Deserialize, including the binder's refusals, propagate to the
			// caller, and a result that is not a T gives null rather than def.
			BinaryFormatter bFormatter = new BinaryFormatter();
			bFormatter.Binder = new LoadBinder(typeof(T));
			MemoryStream memStream = new MemoryStream(b);
			T t2 = bFormatter.Deserialize(memStream) as T;

			return t2;
		}

		public byte[] LoadBytes(byte[] def = null)
		{
			if (IsAsset)
			{
				if (IsResource)
				{
					TextAsset o = Resources.Load<TextAsset>(path);
					// Only a resource that loads as a TextAsset gives bytes; anything else gives
					// def.
					return (o != null) ? o.bytes : def;
				}
				else
				{
					if (Application.isEditor)
					{
						return File.Exists(this.GetEditablePath()) ? File.ReadAllBytes(this.GetEditablePath()) : def;
					}
					return def;
				}
			}
			return File.Exists(path) ? File.ReadAllBytes(path) : def;
		}

		public byte[] LoadBytes(long cacheDuration, ref bool tryCache, byte[] def = null)
		{
			if (IsAsset)
			{
				tryCache = false;
				return LoadBytes(def);
			}
			else
			{
				if (!File.Exists(path))
				{
					tryCache = false;
					return def;
				}

				long lastMod = GetLastFileModifyUnix(path);
				if (lastMod < cacheDuration || (lastMod >= cacheDuration && tryCache))
				{
					tryCache = (lastMod >= cacheDuration);
					return LoadBytes(def);
				}
			}
			return def;
		}

		public string LoadText(string def = "")
		{
			// Only Resources hold TextAssets; any other file is read as text from its bytes.
			if (!IsResource)
			{
				byte[] b = LoadBytes(null);
				// The StreamReader checks for a byte order mark to choose the encoding.
				return b != null ? new StreamReader(new MemoryStream(b), true).ReadToEnd() : def;
			}
			TextAsset o = this.Load<TextAsset>(null);
			return o != null ? o.text : def;
		}

		public string LoadText(long cacheDuration, ref bool tryCache, string def = null)
		{
			if (IsAsset)
			{
				tryCache = false;
				return LoadText(def);
			}
			else
			{
				if (!File.Exists(path))
				{
					tryCache = false;
					return def;
				}

				long lastMod = GetLastFileModifyUnix(path);
				if (lastMod < cacheDuration || (lastMod >= cacheDuration && tryCache))
				{
					tryCache = (lastMod >= cacheDuration);
					return LoadText(def);
				}
			}
			return def;
		}

		public Texture2D LoadTexture2D(Texture2D def = null)
		{
			// Image files are decoded by the overload below, whose cache rule always reads here.
			bool t = true;
			Texture2D o = IsResource ? this.Load<Texture2D>(null) : LoadTexture2D(long.MaxValue, ref t);

			return o != null ? o : def;
		}

		public Texture2D LoadTexture2D(long cacheDuration, ref bool tryCache, Texture2D def = null)
		{
			byte[] data = LoadBytes(cacheDuration, ref tryCache);
			if (data != null)
			{
				// The 1x1 size is only a starting point: LoadImage replaces the size and contents
				// with the decoded image. A new texture is made on every call.
				Texture2D tex2d = new Texture2D(1, 1);
				tex2d.LoadImage(data);
				return tex2d;
			}
			return def;
		}

		public Sprite LoadSprite(Sprite def = null)
		{
			Texture2D tex2d = LoadTexture2D();
			// The sprite covers the whole texture, with its pivot at the centre.
			return tex2d == null ? def : Sprite.Create(tex2d, new Rect(0, 0, tex2d.width, tex2d.height), new Vector2(0.5f, 0.5f));
		}

		public Sprite LoadSprite(long cacheDuration, ref bool tryCache, Sprite def = null)
		{
			Texture2D tex2d = LoadTexture2D(cacheDuration, ref tryCache);
			return tex2d == null ? def : Sprite.Create(tex2d, new Rect(0, 0, tex2d.width, tex2d.height), new Vector2(0.5f, 0.5f));
		}

		public Sprite LoadSprite(Rect rect, Sprite def = null)
		{
			Texture2D tex2d = LoadTexture2D();
			return tex2d != null ? Sprite.Create(tex2d, rect, new Vector2(0.5f, 0.5f)) : def;
		}

		public Sprite LoadSprite(Rect rect, long cacheDuration, ref bool tryCache, Sprite def = null)
		{
			Texture2D tex2d = LoadTexture2D(cacheDuration, ref tryCache);
			return tex2d != null ? Sprite.Create(tex2d, rect, new Vector2(0.5f, 0.5f)) : def;
		}

		public Sprite[] LoadSprites()
		{
			// Loads every sprite at this path through Resources, whatever IsAsset and IsResource
			// are.
			return Resources.LoadAll<Sprite>(this.path);
		}

		public string GetEditablePath()
		{
			char f = System.IO.Path.DirectorySeparatorChar;
			string s = f.ToString();
			if (IsAsset)
			{
				if (Application.isEditor)
				{
					string p = Application.dataPath;
					if (this.IsResource)
						p = p + s + "Resources";
					if (!string.IsNullOrEmpty(path))
						p = p + s + path;

					return p.Replace("/", s).Replace(s + s, s);
				}
				else
				{
					// In a player, this empty result tells GetLastFileModifyUnix, GetFiles,
					// GetDirectories, Write and DeleteFile that there is no file to use.
					return string.Empty;
				}
			}
			return path;
		}

		public bool ExistFile()
		{
			if (IsAsset)
			{
				if (IsResource)
				{
					return Resources.Load(path) != null;
				}

				if (Application.isEditor)
				{
					return File.Exists(this.GetEditablePath());
				}

				// running with ASSETs
				return false;
			}
			return File.Exists(path);
		}

		public long GetLastFileModifyUnix()
		{
			string p = this.GetEditablePath();
			// An empty editable path, as for assets outside the editor, gives 0 without touching
			// the file system.
			return string.IsNullOrEmpty(p) ? 0 : TelvelixEncoding.UnixOf(File.GetLastWriteTime(p));
		}

		public static long GetLastFileModifyUnix(string path)
		{
			return TelvelixEncoding.UnixOf(File.GetLastWriteTime(path));
		}

		public TelvelixPath[] GetFiles()
		{
			try
			{
				string path = GetEditablePath();
				if (!string.IsNullOrEmpty(path) && Directory.Exists(path))
				{
					string[] files = Directory.GetFiles(path);
					TelvelixPath[] rfiles = new TelvelixPath[files.Length];
					for (int i = 0; i < files.Length; i++)
					{
						// Removing the directory prefix leaves the name with its leading separator;
						// Clone adds it to this path and keeps this path's mode.
						rfiles[i] = this.Clone(files[i].Replace(path, string.Empty));
					}
					return rfiles;
				}
			}
			catch (Exception e)
			{
				TelvelixLog.Error(e.ToString());
			}

			return new TelvelixPath[] { };
		}

		public string[] GetDirectories()
		{
			try
			{
				string path = GetEditablePath();
				if (!string.IsNullOrEmpty(path))
				{
					// Unlike GetFiles there is no Directory.Exists check, so a missing directory
					// ends in the catch, where the error is logged and an empty array is returned.
					string[] folders = Directory.GetDirectories(path);
					TelvelixPath[] rfiles = new TelvelixPath[folders.Length];
					for (int i = 0; i < folders.Length; i++)
					{
						rfiles[i] = this.Clone(folders[i].Replace(path, string.Empty));
					}
					return Array.ConvertAll(rfiles, f => f.Path);
				}
			}
			catch (Exception e)
			{
				TelvelixLog.Error(e.ToString());
			}

			return new string[] { };
		}

		public bool Write(string content)
		{
			try
			{
				string path = GetEditablePath();
				if (!string.IsNullOrEmpty(path))
				{
					TelvelixLog.Write("Write " + path);
					// Missing parent directories are created first, so writing into a new folder
					// succeeds.
					Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
					File.WriteAllText(path, content);
					return true;
				}
			}
			catch (Exception e)
			{
				TelvelixLog.Error(e.ToString());
				
			}
			return false;
		}

		public bool DeleteFile()
		{
			try
			{
				string path = GetEditablePath();
				if (!string.IsNullOrEmpty(path))
				{
					// File.Delete does not throw for a missing file, so this also returns true
					// when nothing was there.
					File.Delete(path);
					return true;
				}
			}
			catch (Exception e)
			{
				TelvelixLog.Error(e.ToString());
			}
			return false;	
		}

		public override string ToString()
		{
			return this.Path;
		}

		private sealed class LoadBinder : SerializationBinder
		{
			private readonly Type expected;

			public LoadBinder(Type expected)
			{
				this.expected = expected;
			}

			public override Type BindToType(string assemblyName, string typeName)
			{
				Type type = Type.GetType(typeName + ", " + assemblyName, false);
				// A type passes only if it resolves and is assignable to T, or comes from this
				// library's assembly, or comes from T's own assembly when that is not the assembly
				// holding UnityEngine.Object. Example: when T is declared in the assembly holding
				// UnityEngine.Object, any other type from that assembly must be assignable to T.
				if (type == null || !(expected.IsAssignableFrom(type) || IsOwnAssembly(type.Assembly)))
					throw new SerializationException("Type not allowed: " + typeName);
				return type;
			}

			private bool IsOwnAssembly(System.Reflection.Assembly assembly)
			{
				if (assembly == typeof(TelvelixPath).Assembly)
					return true;
				return assembly == expected.Assembly && assembly != typeof(UnityEngine.Object).Assembly;
			}
		}
	}
}
