using System.IO;
using UnityEngine;
using UnityFramework.Utilities;

namespace UnityFramework
{
	public static class Files
	{
		private static readonly string _root;

		static Files()
		{
			// This is read once, when Files is first used. Every fileName is relative to it, but
			// an absolute fileName replaces it in Path.Combine.
			_root = Application.persistentDataPath;
		}

		public static bool FileExists(string fileName)
		{
			var path = Path.Combine(_root, fileName);
			return File.Exists(path);

		}

		/// <summary>
		/// Writes a stream to a file.
		/// </summary>
		/// <param name="fileName">The name of the file.</param>
		/// <param name="stream">The stream.</param>
		/// <param name="password">Optional password if file will be encrypted.</param> 
		public static void Write(string fileName, Stream stream, string password)
		{
			var path = Path.Combine(_root, fileName);
			// The buffer is sized from Length, so the stream must support Length. Reading starts
			// at its current Position.
			var bytes = new byte[stream.Length];
			stream.Read(bytes, 0, bytes.Length);

			// A null or empty password stores the bytes as they are. Read needs the same password
			// to restore them.
			if (!string.IsNullOrEmpty(password))
				bytes = Encryption.Encrypt(bytes, password);

			File.WriteAllBytes(path, bytes);
		}

		/// <summary>
		/// Reads the stream of a file.
		/// </summary>
		/// <param name="fileName">The name of the file.</param>
		/// <param name="password">Optional password if file is encrypted.</param>
		/// <returns>A stream of the file's content or null if file could not be found.</returns>
		public static Stream Read(string fileName, string password)
		{
			var path = Path.Combine(_root, fileName);
			// A missing file gives null, not an exception. The caller owns the returned stream.
			if (File.Exists(path))
			{
				var bytes = File.ReadAllBytes(path);

				if (!string.IsNullOrEmpty(password))
					bytes = Encryption.Decrypt(bytes, password);

				return new MemoryStream(bytes); // return it as a stream
			}
			else
			{
				return null;
			}
		}
	}
}
