using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace CombinedApp.Extensions
{
    /// <summary>
    /// Serialises a type through the first listed interface it implements, so only that interface's
    /// properties are written. Types matching no listed interface pass through unchanged.
    /// </summary>
    public class InterfaceContractResolver : DefaultContractResolver
    {
        private readonly Type[] _interfaceTypes;

        private readonly ConcurrentDictionary<Type, Type> _typeToSerializeMap;

        /// <summary>
        /// Order matters: when a type implements several listed interfaces, the earliest one wins,
        /// and that choice is cached per type.
        /// </summary>
        public InterfaceContractResolver(params Type[] interfaceTypes)
        {
            this._interfaceTypes  = interfaceTypes;
            this._typeToSerializeMap = new ConcurrentDictionary<Type, Type>();
        }

        protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
        {
            // use concurrent dictionary. This will return the matching interface type if already found else the type.
            Type objectType = this._typeToSerializeMap.GetOrAdd(type, t => this._interfaceTypes.FirstOrDefault(it => it.IsAssignableFrom(t)) ?? t);

            // Lets the base resolver create the properties from our new type.
            IList<JsonProperty> list = base.CreateProperties(objectType, memberSerialization);

            // Make sure none of the properties are ignored.
            foreach (JsonProperty jsonProperty in list)
            {
                // This also overrides attributes such as JsonIgnore on the interface members.
                jsonProperty.Ignored = false;
            }

            return list;
        }
    }
}
