/*
 * Exception type with no members of its own, marked to serialize as a JSON object.
 */
using System;
using Newtonsoft.Json;

namespace Heroes.Common.Operations
{
    [JsonObject]
    public class FatalErrorException : Exception
    {

    }
}
