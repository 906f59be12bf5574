/*
 * Deep-copies a serializable object by serializing it with BinaryFormatter into a memory stream,
 * rewinding to the start and deserializing it; null input returns default.
 */
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

static public class ObjectCopier
{
	static public T Clone<T>(T source)
	{
		if (!typeof(T).IsSerializable)
			throw new System.ArgumentException("The type must be serializable.", "source");
		if (System.Object.ReferenceEquals(source, null))
			return default(T);

		System.Runtime.Serialization.IFormatter formatter = new BinaryFormatter();
		Stream stream = new MemoryStream();
		using (stream)
		{
			formatter.Serialize(stream, source);
			stream.Seek(0, SeekOrigin.Begin);
			return (T)formatter.Deserialize(stream);
		}
	}
}
