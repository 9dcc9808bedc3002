/*
 * Loads and saves balance containers as JSON files named by the container name inside a "balance"
 * folder under the given path. Load deserializes into the requested type with the default balance
 * serializer settings. It returns null only when the file does not exist. Save writes formatted
 * JSON, replacing any existing file.
 */
using System.IO;
using Newtonsoft.Json;
using Heroes.Common.NetworkFramework;

namespace Heroes.Common.Balance
{
    public class ServerBalanceStorage : IBalanceStorage
    {
        private string _connectionString;

        public ServerBalanceStorage(string connectionString)
        {
            // The connection string is used as a directory path.
            _connectionString = connectionString + "/balance";
        }

        public IBalanceDataContainer Load(string name, System.Type type)
        {
            try
            {
                JsonSerializer serializer = JsonSerializer.Create(BsonHelper.DefaultBalanceJsonSerializerSettings);
                using (StreamReader sr = File.OpenText(_connectionString + "/" + name + ".json"))
                using (JsonTextReader reader = new JsonTextReader(sr))
                    return (IBalanceDataContainer) serializer.Deserialize(reader, type);
            }
            catch (FileNotFoundException)
            {
                // A missing file means no stored data; other read or parse errors are not caught.
                return null;
            }
        }

        public void Save(string name, IBalanceDataContainer data)
        {
            // File.CreateText truncates an existing file before writing.
            using (TextWriter writer = File.CreateText(_connectionString + "/" + name + ".json"))
            {
                writer.Write(BsonHelper.ToJsonFormatted(data));
            }
        }
    }
}
