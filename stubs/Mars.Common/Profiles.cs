// Stand-in for the host library's profiles: the settings groups a module declares, and a settings provider
// that keeps a module's settings in an XML file of its own.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Mars.Common.Tools;

namespace Mars.Common.Profiles
{
    public enum SettingsType
    {
        Visible,
        Savable,
        Global,
        Extra
    }

    public abstract class ModuleAppSettings
    {
        private readonly List<KeyValuePair<string, SettingsType>> configSettings = new List<KeyValuePair<string, SettingsType>>();

        public abstract string ModuleId { get; }
        public abstract ApplicationSettingsBase ModuleSettings { get; }
        public abstract Action<string> ProfileChangedCallback { get; }
        public abstract Action<string> ProfileUpdatedCallback { get; }
        public abstract Action ProfileSavingCallback { get; }
        public abstract Action LatestProfileModifiedCallback { get; }

        protected static PropertyNames<T> PropertiesFor<T>()
        {
            return new PropertyNames<T>();
        }

        protected void AddConfigSettings(IEnumerable<string> names, SettingsType type)
        {
            configSettings.AddRange(names.Select(_ => new KeyValuePair<string, SettingsType>(_, type)));
        }

        public IEnumerable<string> GetConfigSettings(SettingsType type)
        {
            return configSettings.Where(_ => _.Value == type).Select(_ => _.Key);
        }
    }

    public class CoreSettingsProvider : SettingsProvider
    {
        private readonly string moduleId;

        public CoreSettingsProvider(string moduleId)
        {
            this.moduleId = moduleId;
        }

        public override string ApplicationName { get; set; }

        private string FilePath
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), moduleId + ".config"); }
        }

        public override void Initialize(string name, NameValueCollection config)
        {
            // Mono passes no name.
            base.Initialize(name ?? moduleId, config);
        }

        public override SettingsPropertyValueCollection GetPropertyValues(SettingsContext context, SettingsPropertyCollection collection)
        {
            var stored = Load();
            var values = new SettingsPropertyValueCollection();
            foreach (SettingsProperty property in collection)
            {
                var value = new SettingsPropertyValue(property);
                string serialized;
                if (stored.TryGetValue(property.Name, out serialized))
                {
                    value.SerializedValue = serialized;
                    value.IsDirty = false;
                }
                values.Add(value);
            }
            return values;
        }

        public override void SetPropertyValues(SettingsContext context, SettingsPropertyValueCollection collection)
        {
            var stored = Load();
            foreach (SettingsPropertyValue value in collection)
            {
                // Only changed values are stored: Mono serializes unchanged ones as empty, and defaults it read as null.
                if (value.IsDirty && value.SerializedValue != null)
                    stored[value.Name] = value.SerializedValue.ToString();
            }
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            new XElement("settings", stored.Select(_ => new XElement("setting", new XAttribute("name", _.Key), _.Value))).Save(FilePath);
        }

        private Dictionary<string, string> Load()
        {
            return File.Exists(FilePath)
                ? XElement.Load(FilePath).Elements("setting").ToDictionary(_ => (string)_.Attribute("name"), _ => _.Value)
                : new Dictionary<string, string>();
        }
    }
}
