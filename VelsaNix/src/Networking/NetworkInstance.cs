/*
 * Identifies network instances; only one is defined, with value zero, which is the enum's default.
 */
using VelsaNix.Networking;
using VelsaNix.Services;
using VelsaNix.Handlers;
using VelsaNix.Data;
using VelsaNix.Utilities;
using VelsaNix.Properties;

namespace VelsaNix.Networking
{
    public enum NetworkInstance
    {
        Velsanix = 0,
    }
}
