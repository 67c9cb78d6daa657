/*
 * Implements Elasticsearch.Net's serializer interface with one shared Newtonsoft JsonSerializer
 * built with default settings. The generic and async members all pass through the two synchronous
 * methods. As a result, the async ones have finished their work before they return and do not use
 * their cancellation token. The formatting argument is not used either, so the output is never
 * indented.
 */
namespace norvinex
{
    using System;
    using System.IO;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using Elasticsearch.Net;
    using Newtonsoft.Json;

    /// <summary>
    /// Writes and reads the documents (users and boxes) with Newtonsoft.Json, so the [JsonIgnore]
    /// getters of Box are never called on the way to the search node.
    /// </summary>
    public class JsonNetSourceSerializer : IElasticsearchSerializer
    {
        static readonly JsonSerializer serializer = JsonSerializer.CreateDefault();

        public object Deserialize(Type type, Stream stream)
        {
            // The StreamReader detects a byte order mark and is told to leave the stream open, so
            // disposing the readers does not close the caller's stream.
            using (var reader = new JsonTextReader(new StreamReader(stream, Encoding.UTF8, true, 1024, true)))
            {
                return serializer.Deserialize(reader, type);
            }
        }

        public T Deserialize<T>(Stream stream)
        {
            return (T)Deserialize(typeof(T), stream);
        }

        public Task<object> DeserializeAsync(Type type, Stream stream, CancellationToken cancellationToken = default(CancellationToken))
        {
            return Task.FromResult(Deserialize(type, stream));
        }

        public Task<T> DeserializeAsync<T>(Stream stream, CancellationToken cancellationToken = default(CancellationToken))
        {
            return Task.FromResult(Deserialize<T>(stream));
        }

        public void Serialize<T>(T data, Stream stream, SerializationFormatting formatting = SerializationFormatting.None)
        {
            // Writes UTF-8 without a byte order mark; the writer flushes when disposed but leaves
            // the stream open for the caller.
            using (var writer = new StreamWriter(stream, new UTF8Encoding(false), 1024, true))
            {
                serializer.Serialize(writer, data);
            }
        }

        public Task SerializeAsync<T>(T data, Stream stream, SerializationFormatting formatting = SerializationFormatting.None, CancellationToken cancellationToken = default(CancellationToken))
        {
            Serialize(data, stream, formatting);
            return Task.CompletedTask;
        }
    }
}
