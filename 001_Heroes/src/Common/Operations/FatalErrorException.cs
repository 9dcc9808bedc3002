using System;
using Heroes.Common.Newtonsoft.Json;

namespace Heroes.Common.Operations
{
    [JsonObject]
    public class FatalErrorException : Exception
    {

    }
}
