// Stand-in for Enterprise Library 5 logging (not product code): configuration sources, the container and formatter builders that 003's Log calls.
using System;
using System.Collections.Generic;
using Microsoft.Practices.EnterpriseLibrary.Logging.Configuration;

namespace Microsoft.Practices.EnterpriseLibrary.Common.Configuration
{
    /// <summary>
    /// A set of named configuration sections.
    /// </summary>
    public interface IConfigurationSource
    {
        /// <summary>Returns the section of that name, or null when there is none.</summary>
        object GetSection(string sectionName);

        /// <summary>Adds the section, replacing one of the same name.</summary>
        void Add(string sectionName, object configurationSection);
    }

    /// <summary>
    /// A configuration source held in memory.
    /// </summary>
    public class DictionaryConfigurationSource : IConfigurationSource
    {
        private readonly Dictionary<string, object> m_sections = new Dictionary<string, object>();

        public object GetSection(string sectionName)
        {
            object section;
            return m_sections.TryGetValue(sectionName, out section) ? section : null;
        }

        public void Add(string sectionName, object configurationSection)
        {
            m_sections[sectionName] = configurationSection;
        }
    }

    /// <summary>
    /// Collects sections built in code (see ConfigureLogging) and copies them into a source.
    /// </summary>
    public class ConfigurationSourceBuilder
    {
        private readonly Dictionary<string, object> m_sections = new Dictionary<string, object>();

        /// <summary>
        /// Adds the section, replacing one of the same name.
        /// </summary>
        public void AddSection(string sectionName, object configurationSection)
        {
            m_sections[sectionName] = configurationSection;
        }

        /// <summary>
        /// Puts every section built here into the source, replacing sections of the same name.
        /// </summary>
        public void UpdateConfigurationWithReplace(IConfigurationSource configurationSource)
        {
            foreach (var section in m_sections)
            {
                configurationSource.Add(section.Key, section.Value);
            }
        }
    }

    /// <summary>
    /// The process-wide container: it holds the configuration source the Logger facade reads.
    /// </summary>
    public class EnterpriseLibraryContainer
    {
        /// <summary>
        /// The container the Logger facade uses. Setting a new one makes the next Logger.Write
        /// release the listeners of the old one and build those of the new one.
        /// </summary>
        public static EnterpriseLibraryContainer Current { get; set; }

        private EnterpriseLibraryContainer(IConfigurationSource configurationSource)
        {
            ConfigurationSource = configurationSource;
        }

        public IConfigurationSource ConfigurationSource { get; private set; }

        /// <summary>
        /// Creates a container for the given source. The source is read when the container is
        /// first used, so a missing logging section shows there.
        /// </summary>
        public static EnterpriseLibraryContainer CreateDefaultContainer(IConfigurationSource configurationSource)
        {
            return new EnterpriseLibraryContainer(configurationSource);
        }
    }

    /// <summary>
    /// Names the configuration data type that configures the class it is put on.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ConfigurationElementTypeAttribute : Attribute
    {
        public ConfigurationElementTypeAttribute(Type configurationType)
        {
            ConfigurationType = configurationType;
        }

        public Type ConfigurationType { get; private set; }
    }

    /// <summary>
    /// Something FormatWith accepts: it gives the settings of one formatter.
    /// </summary>
    public interface IFormatterBuilder
    {
        TextFormatterData GetFormatterData();
    }

    /// <summary>
    /// A text formatter being built: its name and its template.
    /// </summary>
    public interface IFormatterBuilderTextFormatter : IFormatterBuilder
    {
        /// <summary>
        /// The template: text with the tokens {timestamp(format)}, {win32ThreadId}, {category},
        /// {message} and {tab}.
        /// </summary>
        IFormatterBuilderTextFormatter UsingTemplate(string template);
    }

    /// <summary>
    /// Starts the settings of a formatter.
    /// </summary>
    public class FormatterBuilder
    {
        public IFormatterBuilderTextFormatter TextFormatterNamed(string formatterName)
        {
            return new TextFormatterBuilder(new TextFormatterData { Name = formatterName });
        }

        private class TextFormatterBuilder : IFormatterBuilderTextFormatter
        {
            private readonly TextFormatterData m_data;

            public TextFormatterBuilder(TextFormatterData data)
            {
                m_data = data;
            }

            public IFormatterBuilderTextFormatter UsingTemplate(string template)
            {
                m_data.Template = template;
                return this;
            }

            public TextFormatterData GetFormatterData()
            {
                return m_data;
            }
        }
    }
}
