/*
 * Bundles static helpers: setting UI text and sprites, reading the current time from the web,
 * mirroring an object's public fields to and from a string dictionary, and storing a MemoryStream
 * in an encrypted file. Object2Dictionary drives the recursive Member2Dictionary, which builds
 * dot-and-index keys and passes simple arrays to the O2D helpers. The same key scheme is used in
 * both directions, so a dictionary filled from one object can be written back into another of the
 * same type. WriteStreamToPorongedFile and ReadToMemoryStream share one file layout and call
 * PorongaTheMemory and UnPorongaTheMemory with the same derived key.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Text.RegularExpressions;
using System.Security.Cryptography;
using System.Net;
using System.IO;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;


namespace Welsarex
{
	class JALVIRIATools
	{

		public static void UIChangeText(GameObject go, string txt )
		{
			if (go == null)
				return;
			Text t = go.GetComponent<Text>();
			if (t)
				t.text = txt;
		}
		public static void UIChangeUIText(Text uitxt, string txt )
		{
			uitxt.text = txt;
		}
		public static void UIChangeAndTranslateText(GameObject go, string key )
		{
			if (go == null)
				return;
			Text t = go.GetComponent<Text>();
			if (t)
				t.text = LocalizationManager.GetTermTranslation(key );
		}
        public static void UIChangeImageSprite(GameObject go, Sprite s )
		{
			if (go == null)
				return;
			Image t = go.GetComponent<Image>();
			if (t)
				t.sprite = s;
		}
		/// <summary>
		/// Returns DateTime.MinValue when the status is not OK; there is no try here, so a timeout
		/// after 3 s or a network error throws to the caller.
		/// </summary>
		public static DateTime GetNistTime()
		{
			DateTime dateTime = DateTime.MinValue;
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://nist.time.gov/actualtime.cgi?lzbc=siqm9b");
			request.Method = "GET";
			request.Accept = "text/html, application/xhtml+xml, */*";
			request.UserAgent = "Mozilla/5.0 (compatible; MSIE 10.0; Windows NT 6.1; Trident/6.0)";
			request.ContentType = "application/x-www-form-urlencoded";
			request.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);
			request.Timeout = 3000;
			
			using HttpWebResponse response = (HttpWebResponse)request.GetResponse();
			if (response.StatusCode == HttpStatusCode.OK)
			{
				using StreamReader stream = new StreamReader(response.GetResponseStream());
				string html = stream.ReadToEnd();//<timestamp time=\"1395772696469995\" delay=\"1395772696469995\"/>
				// The lookbehind takes the characters after the first time=" up to the closing
				// quote.
				string time = Regex.Match(html, @"(?<=\btime=\"")[^""]*").Value;
				// The value is treated as microseconds since the Unix epoch: dividing by 1000
				// gives milliseconds, and ToLocalTime treats the Unspecified-kind epoch as UTC.
				double milliseconds = Convert.ToInt64(time) / 1000.0;
				dateTime =  new DateTime(1970, 1, 1).AddMilliseconds(milliseconds).ToLocalTime();
			}
			
			return dateTime;
		}
		/// <summary>
		/// Reads only the HTTP Date header of any reachable URL; any exception, including a missing
		/// header or a format mismatch, returns false and leaves dateTime unchanged.
		/// </summary>
		public static bool GetNistTimeHttp(string url, ref DateTime dateTime)
		{
			try
			{
				// Create a request to the url
				HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
				request.Timeout = 3000;
				// If the request is not null, send a respective query
				if (request != null)
				{
					// get response
					System.Net.WebResponse response = request.GetResponse();
					// extract time
					string serverTime = response.Headers["date"];
					// The GMT suffix is matched as a literal, so AssumeUniversal makes the parse
					// treat the time as UTC and return it converted to local time.
					dateTime = DateTime.ParseExact(serverTime,
						"ddd, dd MMM yyyy HH:mm:ss 'GMT'",
						System.Globalization.CultureInfo.InvariantCulture.DateTimeFormat,
						System.Globalization.DateTimeStyles.AssumeUniversal);

					DateTime baseDate = new DateTime(1970, 1, 1);
					TimeSpan diff = dateTime.Subtract(baseDate);

					return true;
				}
			}
			catch 
			{ /* We could not connect to that URL.*/ }
			return false;
		}
		/// <summary>
		/// Adds one entry per element, keyed prefix[index], for example save.scores[0]; Add throws
		/// if a key already exists.
		/// </summary>
		private static void O2DReadArray<T>(T[] a, string prefix , Dictionary<string, string> d)
		{
			int index = 0;
			foreach (T v in a)
			{
				d.Add(prefix + "[" + index + "]",v.ToString());
				index++;
			}
		}
		/// <summary>
		/// Writes into an existing array in place: its length never changes, and a missing or
		/// unparsable entry leaves that element as it was.
		/// </summary>
		private static void O2DWriteToArrayItem(object array, Type t,int count, string prefix , Dictionary<string, string> d)
		{
			for (int i = 0; i < count; i++)
			{
				string key = prefix + "[" + i + "]";
				string value;
				if (d.TryGetValue(key, out value))
				{
					if (t == typeof(int[]))
					{
						int res;
						if (int.TryParse(value, out res))
						{
							int[] arr = array as int[];
							arr[i] = res;
						}
						else
							continue;

					}
					else if (t == typeof(float[]))
					{
						float res;
						if (float.TryParse(value, out res))
						{
							float[] arr = array as float[];
							arr[i] = res;
						}
						else
							continue;
					}
					else if (t == typeof(bool[]))
					{
						bool res;
						if (bool.TryParse(value, out res))
						{
							bool[] arr = array as bool[];
							arr[i] = res;
						}
						else
							continue;
					}
					else if (t == typeof(string[]))
					{
						string[] arr = array as string[];
						arr[i] = value;
					}
				}
			}
			return;
		}
		
		/// <summary>
		/// Only these four scalar types, and arrays of them, are converted to and from strings.
		/// </summary>
		private static bool IsSimpleType(Type t)
		{
			return t == typeof(int) || t == typeof(float) || t == typeof(bool) || t == typeof(string);
		}
		private static bool IsSimpleArrayType(Type t)
		{
			return  t == typeof(int[]) || t == typeof(float[]) || t == typeof(bool[]) || t == typeof(string[]);
		}
		/// <summary>
		/// readToDictionay true copies values out into d; false reads d and writes into the fields
		/// of existing objects. Null values are skipped in both directions, so when reading back,
		/// nested objects must already exist and arrays must already have their final size.
		/// </summary>
		private static void Member2Dictionary(object targetObject, FieldInfo targetFieldInfo, object parentObject, string parentName, Dictionary<string, string> d, bool readToDictionay)
		{
			if (targetObject == null)
				return;
			Type target_type = targetObject.GetType();
			if (target_type.IsArray)
			{
				if (!readToDictionay && IsSimpleArrayType(target_type))
				{
					Array arrayItem = targetObject as Array;
					O2DWriteToArrayItem(targetObject, target_type, arrayItem.Length, parentName + "." + targetFieldInfo.Name, d);

				}
				else if (readToDictionay && target_type == typeof(int[]))
				{
					int[] array = targetObject as int[];
					//fill dictionary
					O2DReadArray<int>(array, parentName + "." + targetFieldInfo.Name, d);
				}
				else if (readToDictionay && target_type == typeof(float[]))
				{
					float[] array = targetObject as float[];
					//fill dictionary
					O2DReadArray<float>(array, parentName + "." + targetFieldInfo.Name, d);
				}
				else if (readToDictionay && target_type == typeof(bool[]))
				{
					bool[] array = targetObject as bool[];
					//fill dictionary
					O2DReadArray<bool>(array, parentName + "." + targetFieldInfo.Name, d);
				}
				else if (readToDictionay && target_type == typeof(string[]))
				{
					string[] array = targetObject as string[];
					//fill dictionary
					O2DReadArray<string>(array, parentName + "." + targetFieldInfo.Name, d);
				}
				else
				{
					// Arrays of other element types are walked element by element; an array of a
					// value type outside the four yields null from the as cast and is skipped.
					object[] array = targetObject as object[];
					if (array == null || array.Length == 0)
						return;

					int i = 0;
					foreach (object item in array)
					{
						// Null elements still advance i, so later elements keep their index in the
						// key.
						if (item == null)
						{
							i++;
							continue;
						}
						Type itemType = item.GetType();
						MemberInfo[] members = itemType.GetMembers();
						if (members != null)
						{
							foreach (MemberInfo member in members)
							{
								if (member.MemberType == MemberTypes.Field)
								{
									FieldInfo fInfo = itemType.GetField(member.Name);
									object tObject = fInfo.GetValue(item);
									Member2Dictionary(tObject, fInfo, item, parentName + "." + targetFieldInfo.Name + "[" + i + "]", d, readToDictionay);
								}
							}
						}
						i++;
					}
				}
				return;
			}
			else if (IsSimpleType(target_type))
			{
				string name = parentName + "." + targetFieldInfo.Name;
				if (readToDictionay)
				{
					// Scalars are stored with ToString; for example, field level = 3 under
					// baseName save becomes save.level = "3".
					d.Add(name, targetObject.ToString());
				}
				else
				{
					string value;
					// A missing key or a failed parse leaves the field unchanged.
					if (d.TryGetValue(name, out value))
					{
						if (target_type == typeof(int))
						{
							int res;
							if (int.TryParse(value, out res))
							{
								targetFieldInfo.SetValue(parentObject, res);
							}

						}
						else if (target_type == typeof(float))
						{
							float res;
							if (float.TryParse(value, out res))
							{
								targetFieldInfo.SetValue(parentObject, res);
							}
						}
						else if (target_type == typeof(bool))
						{
							bool res;
							if (bool.TryParse(value, out res))
							{
								targetFieldInfo.SetValue(parentObject, res);
							}
						}
						else if (target_type == typeof(string))
						{
							{
								targetFieldInfo.SetValue(parentObject, value);
							}
						}
					}
				}
				return;
			}
			else if (target_type.IsEnum)
			{

				string name = parentName + "." + targetFieldInfo.Name;
				if (readToDictionay)
				{
					// Enums are stored by name and parsed back with Enum.Parse; a name that does
					// not parse abandons only this field.
					d.Add(name, targetObject.ToString());
				}
				else
				{
					string value;
					if (d.TryGetValue(name, out value))
					{
						object enumValue;
						try { enumValue = System.Enum.Parse(target_type, value); }
						catch (Exception) { return; };

						targetFieldInfo.SetValue(parentObject, enumValue);
					}
				}
			}
			else
			{
				// Any other type is treated as a container: each public field recurses with this
				// field's name appended, for example save.player.name.
				MemberInfo[] members = target_type.GetMembers();
				if (members != null && members.Length > 0)
				{
					foreach (MemberInfo member in members)
					{
						if (member.MemberType == MemberTypes.Field)
						{
							FieldInfo fInfo = target_type.GetField(member.Name);
							object tObject = fInfo.GetValue(targetObject);
							Member2Dictionary(tObject, fInfo, targetObject, parentName + "." + targetFieldInfo.Name, d, readToDictionay);
						}
					}
				}
			}
		}
		/// <summary>
		/// Entry point that walks the root's public fields, using baseName as the key prefix. When
		/// filling the dictionary, d must not already hold the generated keys, since Add throws on
		/// duplicates.
		/// </summary>
		public static void Object2Dictionary(object targetObject, string baseName, Dictionary<string, string> d, bool readToDictionay)
		{
			Type t = targetObject.GetType();
			MemberInfo[] members = t.GetMembers();
			foreach (MemberInfo member in members)
			{
				if (member.MemberType == MemberTypes.Field)
				{
					FieldInfo fInfo = t.GetField(member.Name);
					object tObject = fInfo.GetValue(targetObject);
					Member2Dictionary(tObject, fInfo, targetObject, baseName, d, readToDictionay);
				}
				
			}
		}
		public enum IOResultCode { Ok, ErrorCheckingFile, FileNotFound, ReadingError };
		/// <summary>
		/// File layout: the version and the payload length, each serialized as an int by
		/// BinaryFormatter, followed by the raw encrypted bytes. Any exception is caught and
		/// returned as a result code rather than thrown.
		/// </summary>
		public static IOResultCode WriteStreamToPorongedFile(string filename, int version, MemoryStream s)
		{
			IOResultCode result;
			try
			{
				using (var file = File.OpenWrite(filename))
				{
					IFormatter j_formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
					j_formatter.Serialize(file, version);

					// Copies the whole stream from position 0 whatever its current position, and
					// leaves the stream at its end.
					byte[] stuff = new byte[(int)s.Length];
					s.Seek(0, SeekOrigin.Begin);
					s.Read(stuff, 0, (int)s.Length);
					byte[] porongaStuff = JALVIRIATools.PorongaTheMemory(stuff);
					j_formatter.Serialize(file, porongaStuff.Length);
					file.Write(porongaStuff, 0, porongaStuff.Length);
				}
				result = IOResultCode.Ok;
			}
			catch (Exception)
			{
				result = IOResultCode.ReadingError;
			}
			return result;
		}

		/// <summary>
		/// Restricts deserialization to int; any other type throws SerializationException, which
		/// the catch in ReadToMemoryStream turns into ErrorCheckingFile.
		/// </summary>
		private sealed class NoTypesBinder : SerializationBinder
		{
			public override Type BindToType(string assemblyName, string typeName)
			{
				// The file's header holds only the version and the length, both ints.
				if (typeName == typeof(int).FullName)
					return typeof(int);
				throw new SerializationException("Unexpected type in save file: " + typeName);
			}
		}

		/// <summary>
		/// Reads the layout WriteStreamToPorongedFile produces, in the same order; version is 0
		/// whenever the result is not Ok.
		/// </summary>
		public static IOResultCode ReadToMemoryStream(string filename, MemoryStream memStream, out int version)
		{
			IOResultCode result;
			try
			{
				if (File.Exists(filename))
				{
					using (var file = File.OpenRead(filename))
					{
						IFormatter j_formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
						j_formatter.Binder = new NoTypesBinder();
						version = (int)j_formatter.Deserialize(file);

						int cxlength = (int)j_formatter.Deserialize(file);
						byte[] cx = new byte[cxlength];
						// ReadExactly throws if the file ends before cxlength bytes, and the catch
						// reports that as ErrorCheckingFile.
						file.ReadExactly(cx, 0, cxlength);

						byte[] decoded = JALVIRIATools.UnPorongaTheMemory(cx);

						memStream.SetLength(decoded.Length);
						memStream.Write(decoded, 0, decoded.Length);
						// Rewound so the caller can read the decoded data from the start.
						memStream.Seek(0, System.IO.SeekOrigin.Begin);
					}
					result = IOResultCode.Ok;
				}
				else
				{
					version = 0;
					result = IOResultCode.FileNotFound;
				}
			}
			catch (Exception)
			{
				version = 0;
				result = IOResultCode.ErrorCheckingFile;
			}
			return result;
		}

		/// <summary>
		/// The 16-byte MD5 hash of a fixed string serves as the TripleDES key, so encryption and
		/// decryption always use the same key. PKCS7 in ECB mode rounds the output up to the next
		/// multiple of 8 bytes and always adds at least one byte: 10 bytes become 16, and 8 become
		/// 16.
		/// </summary>
		public static byte[] PorongaTheMemory(byte[] iArray)
		{
			byte[] keyArray = null;
			MD5CryptoServiceProvider hashmd5 = new MD5CryptoServiceProvider();
			keyArray = hashmd5.ComputeHash(UTF8Encoding.UTF8.GetBytes("SAVE_FILE_KEY_PLACEHOLDER"));
			hashmd5.Clear();
			
			var tdes = new TripleDESCryptoServiceProvider();
			tdes.Key = keyArray;
			tdes.Mode = CipherMode.ECB;
			tdes.Padding = PaddingMode.PKCS7;
			ICryptoTransform cTransform = tdes.CreateEncryptor();
			byte[] resultArray = cTransform.TransformFinalBlock(iArray, 0, iArray.Length);
			tdes.Clear();
			return resultArray;
		}
		/// <summary>
		/// Inverse of PorongaTheMemory with the same key; input with invalid padding throws, which
		/// ReadToMemoryStream turns into ErrorCheckingFile.
		/// </summary>
		public static byte[] UnPorongaTheMemory(byte[] iArray)
		{
			byte[] keyArray = null;
			MD5CryptoServiceProvider hashmd5 = new MD5CryptoServiceProvider();
			keyArray = hashmd5.ComputeHash(UTF8Encoding.UTF8.GetBytes("SAVE_FILE_KEY_PLACEHOLDER"));
			hashmd5.Clear();

			var tdes = new TripleDESCryptoServiceProvider();
			tdes.Key = keyArray;
			tdes.Mode = CipherMode.ECB;
			tdes.Padding = PaddingMode.PKCS7;
			ICryptoTransform cTransform = tdes.CreateDecryptor();
			byte[] resultArray = cTransform.TransformFinalBlock(iArray, 0, iArray.Length);
			tdes.Clear();
			return resultArray;
		}

		#region Deep Copy

		/// <summary>
		/// Deep copy made by serializing into memory and deserializing; every type reached from src
		/// must be marked Serializable or BinaryFormatter throws.
		/// </summary>
		public static object SerializerCloner(object src)
		{
			using (Stream stream = new MemoryStream())
			{
				StaticBinaryFormatter.Serialize(stream, src);
				stream.Seek(0, System.IO.SeekOrigin.Begin);
				return StaticBinaryFormatter.Deserialize(stream);
			}
		}

		private static readonly System.Runtime.Serialization.IFormatter StaticBinaryFormatter = new BinaryFormatter();

		#endregion

		#region Write Safe


		/// <summary>
		/// Substitution tables: the character at index i of sLECode maps to the character at index
		/// i of sLECodx.
		/// </summary>
		private static string sLECode = "abcdefghijklmnopqrstuvwxyz1234567890ABCDEFGHIJKLMNOPQRSTUVWXYZ";
		private static string sLECodx = "I6Dbq9k5gBZxeQmTSch8drGjn0WEOVaoUMpiLl2sYA1yRKtFuX7vP3fHw4CzJN";
		/// <summary>
		/// Characters absent from sLECode, such as spaces and punctuation, pass through unchanged,
		/// so the output length always equals the input length.
		/// </summary>
		public static string LazyEncode(string str)
		{
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < str.Length; i++)
			{
				char c = str[i];
				for (int ii = 0; ii < sLECode.Length; ii++)
				{
					if (sLECode[ii] == c)
					{
						c = sLECodx[ii];
						break;
					}
				}
				sb.Append(c);

			}
			return sb.ToString();
		}
		/// <summary>
		/// Reverses LazyEncode by finding each character in sLECodx and mapping it back to the same
		/// index of sLECode.
		/// </summary>
		public static string LazyDecode(string str)
		{
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < str.Length; i++)
			{
				char c = str[i];
				for (int ii = 0; ii < sLECode.Length; ii++)
				{
					if (sLECodx[ii] == c)
					{
						c = sLECode[ii];
						break;
					}
				}
				sb.Append(c);

			}
			return sb.ToString();
		}
		#endregion
	}
}
