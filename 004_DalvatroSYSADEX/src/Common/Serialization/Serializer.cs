using System;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
using Dalvatro.SYSADEX.Util;

namespace Dalvatro.SYSADEX.Common.Serialization
{
	/// <summary>
	/// Generic serializer interface
	/// </summary>
	public abstract class Serializer
	{

		/// <summary>
		/// Transforms a string in to an object
		/// </summary>
		/// <typeparam name="T">The type of object</typeparam>
		/// <param name="asXml">The string in xml format</param>
		/// <returns>The transformed-in-object (think of that...)</returns>
		public abstract T Deserialize<T>(string asXml);

		public T DeserializeFileAtCodeBase<T>(string asRelativePath)
		{
			// A rooted asRelativePath makes Path.Combine ignore the code base path.
			string fullPath = Path.Combine(FileUtils.GetCodeBaseAbsolutePath(), asRelativePath);
			return this.DeserializeFile<T>(fullPath);
		}

		public T DeserializeFile<T>(string asFilePath)
		{
			using (Stream fs = File.OpenRead(asFilePath))
				return this.Deserialize<T>(fs);
		}

		/// <summary>
		/// Transform a stream in to an object
		/// </summary>
		/// <typeparam name="T">The type of object</typeparam>
		/// <param name="aoStream">The stream of the object</param>
		/// <returns>The transformed-in-object (think of that...)</returns>
		public virtual T Deserialize<T>(Stream aoStream)
		{
			// A null result cast to a value type T throws.
			return (T)Deserialize(aoStream, typeof(T));
		}

		/// <summary>
		/// Transforms a stream in to an object <see cref="System.Type"/>
		/// </summary>
		/// <param name="aoStream">The stream of the object</param>
		/// <param name="atpObject">System.Type of the serialized object</param>
		/// <returns>An object</returns>
		public abstract object Deserialize(Stream aoStream, Type atpObject);
	}

	public abstract class StreamSerializer : Serializer
	{
		public override T Deserialize<T>(string asXml)
		{
			return (T)Deserialize(asXml, typeof(T));
		}

		public object Deserialize(string asXml, Type atpObject)
		{
			// The string is handed on as bytes in the encoding that its declaration names (UTF-8,
			// XML's default, when it names none), as the reader decodes them.
			Match loDeclaration = Regex.Match(asXml, "^<\\?xml[^>]*encoding=[\"']([^\"']+)");
			MemoryStream ms = new MemoryStream((loDeclaration.Success ? Encoding.GetEncoding(loDeclaration.Groups[1].Value) : Encoding.UTF8).GetBytes(asXml));
			return Deserialize(ms, atpObject);
		}

	}
}
