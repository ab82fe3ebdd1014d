using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using MongoDB.Bson.Serialization.Serializers;
using System.Runtime.CompilerServices;

namespace ERP.Domain
{
    /// <summary>
    /// The driver's ObjectSerializer writes only well-known framework types unless told otherwise;
    /// the REST request log (RestClientExtensions.LogRequest) stores anonymous objects that hold
    /// RestSharp's parameters, headers and URIs. Reading stays limited to the default types.
    /// </summary>
    internal static class MongoSerialization
    {
        [ModuleInitializer]
        internal static void Register()
        {
            BsonSerializer.TryRegisterSerializer(new ObjectSerializer(BsonSerializer.LookupDiscriminatorConvention(typeof(object)), GuidRepresentation.Unspecified, ObjectSerializer.DefaultAllowedTypes, type => true));
        }
    }
}
