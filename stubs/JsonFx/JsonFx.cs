// Stand-in for JsonFx (not served by NuGet here): the members the add-in calls, handing on to Newtonsoft.Json.
using JsonFx.Serialization;
using JsonFx.Serialization.Resolvers;
using Newtonsoft.Json;

namespace JsonFx.Serialization.Resolvers
{
    public interface IResolverStrategy
    {
        NullValueHandling NullValues { get; }
    }
}

namespace JsonFx.AddOns
{
    // Members that are null are left out of the written JSON.
    public class SkipNullJsonResolverStrategy : IResolverStrategy
    {
        public NullValueHandling NullValues => NullValueHandling.Ignore;
    }
}

namespace JsonFx.Serialization
{
    public class DataWriterSettings
    {
        public IResolverStrategy ResolverStrategy { get; }

        public DataWriterSettings(IResolverStrategy resolverStrategy = null)
        {
            ResolverStrategy = resolverStrategy;
        }
    }
}

namespace JsonFx.Json
{
    public class JsonReader
    {
        public T Read<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }

    // Public fields and properties are written under their own names.
    public class JsonWriter
    {
        private readonly JsonSerializerSettings settings = new JsonSerializerSettings();

        public JsonWriter(DataWriterSettings writerSettings = null)
        {
            if (writerSettings?.ResolverStrategy != null)
                settings.NullValueHandling = writerSettings.ResolverStrategy.NullValues;
        }

        public string Write(object value)
        {
            return JsonConvert.SerializeObject(value, settings);
        }
    }
}
