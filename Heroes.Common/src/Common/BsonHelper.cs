/*
 * BsonHelper centralizes serialization on Newtonsoft.Json: BSON for network messages and cloning,
 * and JSON text for balance data. RegisterTypes fills the three shared settings properties, which
 * stay null until it runs. Each conversion creates a fresh JsonSerializer from one of those
 * settings. All three come from CreateJsonSerializerSettings, so they serialize only members
 * marked with JsonProperty, skip nulls and embed type names where the runtime type differs from
 * the declared one. The balance and database variants then adjust default handling and converters.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;
using Newtonsoft.Json.Serialization;
using MathLib;
using Heroes.Common.Balance;

namespace Heroes.Common {
    public static class BsonHelper {
        static BsonHelper() {
            // Only the registration flag is initialized here; the settings are created by
            // RegisterTypes, not by this static constructor.
            _typesRegistered = false;
        }

        public static byte[] ToBson<T>(T obj) {
            using (MemoryStream stream = new MemoryStream()) {
                ToBson(obj, stream);
                // ToArray copies everything written to the stream, whatever the current position.
                return stream.ToArray();
            }
        }

        public static void ToBson<T>(T obj, Stream stream) {
            ToBson(obj, stream, DefaultBsonSerializerSettings);
        }

        public static void ToBson<T>(T obj, Stream stream, JsonSerializerSettings settings) {
            using (var writer = new BsonDataWriter(stream)) {
                // Disposing the writer leaves the caller's stream open, so the caller can keep
                // using it after ToBson returns.
                writer.CloseOutput = false;
                JsonSerializer serializer = JsonSerializer.Create(settings);
                // Passing typeof(object) as the declared type makes TypeNameHandling.Auto write
                // the root object's type name. That is how Client.Service recovers
                // OperationResponse or OperationEvent when it calls FromBson with a null type.
                serializer.Serialize(writer, obj, typeof(object));
            }
        }

        public static T FromBson<T>(byte[] data) {
            return FromBson<T>(new MemoryStream(data));
        }

        public static T FromBson<T>(Stream stream) {
            return (T)FromBson(stream, typeof(T));
        }

        public static object FromBson(Stream stream, Type type) {
            return FromBson(stream, type, DefaultBsonSerializerSettings);
        }

        public static object FromBson(Stream stream, Type type, JsonSerializerSettings settings) {
            using (var reader = new BsonDataReader(stream)) {
                var serializer = JsonSerializer.Create(settings);
                // When type is null, the result's concrete type comes from the root type name
                // written by ToBson.
                return serializer.Deserialize(reader, type);
            }
        }

        public static string ToJsonFormatted(object obj) {
            using (StringWriter strWriter = new StringWriter()) {
                using (JsonTextWriter writer = new JsonTextWriter(strWriter)) {
                    // Each nesting level is indented with a single tab.
                    writer.Formatting = Formatting.Indented;
                    writer.IndentChar = '\t';
                    writer.Indentation = 1;
                    // Both text methods use the balance settings rather than the BSON ones, so
                    // enums are written as names and default values are included.
                    JsonSerializer serializer = JsonSerializer.Create(DefaultBalanceJsonSerializerSettings);
                    serializer.Serialize(writer, obj);
                }
                return strWriter.ToString();
            }
        }

        public static string ToJson(object obj) {
            using (StringWriter strWriter = new StringWriter()) {
                using (JsonTextWriter writer = new JsonTextWriter(strWriter)) {
                    writer.Formatting = Formatting.None;
                    JsonSerializer serializer = JsonSerializer.Create(DefaultBalanceJsonSerializerSettings);
                    serializer.Serialize(writer, obj);
                }
                return strWriter.ToString();
            }
        }

        public static object FromJson(TextReader textReader, Type type) {
            using (JsonTextReader reader = new JsonTextReader(textReader)) {
                var serializer = JsonSerializer.Create(DefaultBalanceJsonSerializerSettings);
                return serializer.Deserialize(reader, type);
            }
        }

        public static object FromJson(string json, Type type) {
            using (JsonTextReader reader = new JsonTextReader(new StringReader(json))) {
                var serializer = JsonSerializer.Create(DefaultBalanceJsonSerializerSettings);
                return serializer.Deserialize(reader, type);
            }
        }

        public static TObj Clone<TObj>(TObj src) {
            // Deep copy by a BSON round trip: only JsonProperty members are copied, while the root
            // type name preserves the derived type. Other members get whatever the type's
            // construction gives them.
            return FromBson<TObj>(ToBson(src));
        }

        /// <summary>
        /// Assigned once by RegisterTypes and used by every BSON read and write here.
        /// </summary>
        public static JsonSerializerSettings DefaultBsonSerializerSettings { get; private set; }
        public static JsonSerializerSettings DefaultBalanceJsonSerializerSettings { get; private set; }
        public static JsonSerializerSettings DefaultDatabaseJsonSerializerSettings { get; private set; }


        /// <summary>
        /// Replace discards existing collection and object values instead of merging into them.
        /// IgnoreAndPopulate omits default-valued members on write and fills missing ones with
        /// their defaults on read. Each call builds its own converter list, so adding a converter
        /// to one settings object leaves the others unchanged.
        /// </summary>
        private static JsonSerializerSettings CreateJsonSerializerSettings() {
            var converters = new List<JsonConverter> { new Vector2Serializer() };
            return new JsonSerializerSettings {
                ObjectCreationHandling = ObjectCreationHandling.Replace,
                DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate,
                NullValueHandling = NullValueHandling.Ignore,
                TypeNameHandling = TypeNameHandling.Auto,
                TypeNameAssemblyFormatHandling = TypeNameAssemblyFormatHandling.Simple,
                ContractResolver = new CustomContractResolver(),
                Converters = converters
            };
        }

        /// <summary>
        /// Only the first call does any work, so the serverSide value of that call decides the
        /// balance error handling for the whole process.
        /// </summary>
        public static void RegisterTypes(bool serverSide) {
            if (_typesRegistered) {
                return;
            }

            _typesRegistered = true;

            DefaultBsonSerializerSettings = CreateJsonSerializerSettings();

            {
                DefaultBalanceJsonSerializerSettings = CreateJsonSerializerSettings();
                // Balance JSON writes every member, defaults included, and writes enums by name
                // instead of by number.
                DefaultBalanceJsonSerializerSettings.DefaultValueHandling = DefaultValueHandling.Include;
                DefaultBalanceJsonSerializerSettings.Converters.Add(new Newtonsoft.Json.Converters.StringEnumConverter());
                if (!serverSide) {
                    // On the client, balance deserialization errors are marked handled so reading
                    // continues past a bad member. Each error is logged once, at the object where
                    // it arose, rather than at every enclosing object it propagates through. On
                    // the server, no handler is attached.
                    DefaultBalanceJsonSerializerSettings.Error += (sender, args) => {
                        args.ErrorContext.Handled = true;
                        if (args.CurrentObject == args.ErrorContext.OriginalObject) {
                            log.Error(args.ErrorContext.Error.Message);
                        }
                    };
                }
            }

            {
                DefaultDatabaseJsonSerializerSettings = CreateJsonSerializerSettings();
                // Database settings keep IgnoreAndPopulate and add DecimalSerializer on top of the
                // shared Vector2Serializer.
                DefaultDatabaseJsonSerializerSettings.Converters.Add(new DecimalSerializer());
            }

            // Ensure Aot usage
            Newtonsoft.Json.Utilities.AotHelper.EnsureList<Balance.Quests.QuestState>();
            Newtonsoft.Json.Utilities.AotHelper.EnsureDictionary<string, int>();
            Newtonsoft.Json.Utilities.AotHelper.EnsureDictionary<ArmySlotType, int>();
            Newtonsoft.Json.Utilities.AotHelper.EnsureDictionary<int, object>();
            Newtonsoft.Json.Utilities.AotHelper.EnsureDictionary<int, Balance.Quests.QuestStateManager.QuestData>();
            Newtonsoft.Json.Utilities.AotHelper.EnsureDictionary<Game.Item, int>();
            Newtonsoft.Json.Utilities.AotHelper.EnsureDictionary<string, Game.ChatState>();
            Newtonsoft.Json.Utilities.AotHelper.EnsureDictionary<string, int>();
            Newtonsoft.Json.Utilities.AotHelper.EnsureDictionary<Game.Map.ArmyType, int>();
            Newtonsoft.Json.Utilities.AotHelper.EnsureDictionary<NetworkFramework.ObjectId, NetworkFramework.NetworkObject>();
            Newtonsoft.Json.Utilities.AotHelper.EnsureDictionary<int, int>();
            Newtonsoft.Json.Utilities.AotHelper.EnsureDictionary<int, bool>();
            Newtonsoft.Json.Utilities.AotHelper.EnsureDictionary<long, Game.ItemStorage>();
        }

        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(BsonHelper));
        private static bool _typesRegistered;
    }
}
