/*
 * CustomContractResolver narrows Newtonsoft's default member selection to members carrying
 * JsonPropertyAttribute, looking up the attribute with inheritance. Because every BsonHelper
 * settings object uses this resolver, unmarked public properties are neither written nor read. A
 * member must opt in to take part in BSON, balance or database serialization.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.Linq.Expressions;
using System.Reflection;
using Heroes.Common.NetworkFramework;

namespace Heroes.Common {
    public class CustomContractResolver : DefaultContractResolver {
        protected override List<MemberInfo> GetSerializableMembers(Type objectType) {
            var derMembers = base.GetSerializableMembers(objectType);
            var result = new List<MemberInfo>();
            foreach (var member in derMembers) {
                var jproperty = member.GetCustomAttribute<JsonPropertyAttribute>(true);
                if (jproperty != null) {
                    result.Add(member);
                }
            }
            // A type with no marked members yields an empty list and serializes as an empty
            // object.
            return result;
        }
    }
}
