// Stand-in for the maker's MinoTia libraries: only the members that MMCBulkImport calls.
using System;
using System.Configuration;
using System.Reflection;
using System.Runtime.Serialization;
using MinoTia.HL7.ITS;

namespace MinoTia.DllConfig
{
    public class DllConfig : IDisposable
    {
        private static readonly FieldInfo configSystem =
            typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static);
        private readonly object previous;

        public DllConfig(string dllPath, string configFile)
        {
            previous = configSystem.GetValue(null);
            Type type = typeof(ConfigurationManager).Assembly.GetType("System.Configuration.ClientConfigurationSystem");
            object system = Activator.CreateInstance(type, true);
            ExeConfigurationFileMap map = new ExeConfigurationFileMap { ExeConfigFilename = configFile };
            type.GetField("cfg", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(system, ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None));
            configSystem.SetValue(null, system);
        }

        public void Dispose()
        {
            configSystem.SetValue(null, previous);
        }
    }
}

namespace MinoTia.HL7.ITS
{
    [KnownType(typeof(BIN))]
    public class ANY
    {
    }

    public class BIN : ANY
    {
        public string text;
    }

    public class UID
    {
        public string V;
    }
}

namespace MinoTia.EVS.CTSMAPI
{
    public class CodeSystemDescriptor
    {
        public UID CodeSystem_id;
        public ANY CodeSystem_name;
    }

    public class ValueSetDescriptor
    {
        public UID ValueSet_id;
        public ANY ValueSet_name;
    }
}
