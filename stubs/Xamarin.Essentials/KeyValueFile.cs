// Stand-in storage for Xamarin.Essentials.Preferences and Plugin.Settings (Android keeps them in shared
// preferences): a key/value file under the device's files folder, written on every change.
// Compiled into both stand-in assemblies (linked source), internal to each.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Json;

namespace StandIn
{
    internal class KeyValueFile
    {
        readonly string fileName;
        readonly object gate = new object();

        public KeyValueFile(string fileName)
        {
            this.fileName = fileName;
        }

        string FilePath => Path.Combine(Xamarin.Essentials.DeviceStandIn.FilesDir, fileName);

        static readonly DataContractJsonSerializer Serializer = new DataContractJsonSerializer(typeof(Dictionary<string, string>),
            new DataContractJsonSerializerSettings { UseSimpleDictionaryFormat = true });

        Dictionary<string, string> Load()
        {
            string path = FilePath;
            if (!File.Exists(path))
                return new Dictionary<string, string>();
            using (var stream = File.OpenRead(path))
                return (Dictionary<string, string>)Serializer.ReadObject(stream);
        }

        public string Get(string key, string defaultValue)
        {
            lock (gate)
                return Load().TryGetValue(key, out string value) ? value : defaultValue;
        }

        public void Set(string key, string value)
        {
            lock (gate)
            {
                var values = Load();
                if (value == null)
                    values.Remove(key);
                else
                    values[key] = value;
                string path = FilePath;
                using (var stream = File.Create(path + ".tmp"))
                    Serializer.WriteObject(stream, values);
                File.Copy(path + ".tmp", path, true);
                File.Delete(path + ".tmp");
            }
        }
    }
}
