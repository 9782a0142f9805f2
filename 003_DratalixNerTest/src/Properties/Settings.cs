using System.CodeDom.Compiler;
using System.Configuration;
using System.Diagnostics;

namespace Dratalix.Ner.Test.Properties
{
    [GeneratedCode("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "10.0.0.0")]
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        [UserScopedSetting()]
        [DefaultSettingValue("")]
        [DebuggerNonUserCode()]
        public string InitialDir
        {
            get
            {
                return ((string)(this["InitialDir"]));
            }
            set
            {
                this["InitialDir"] = value;
            }
        }

        [UserScopedSetting()]
        [DefaultSettingValue("")]
        [DebuggerNonUserCode()]
        public string InitialDocDir
        {
            get
            {
                return ((string)(this["InitialDocDir"]));
            }
            set
            {
                this["InitialDocDir"] = value;
            }
        }

        [UserScopedSetting()]
        [DefaultSettingValue("")]
        [DebuggerNonUserCode()]
        public string TextDir
        {
            get
            {
                return ((string)(this["TextDir"]));
            }
            set
            {
                this["TextDir"] = value;
            }
        }

        [UserScopedSetting()]
        [DefaultSettingValue("")]
        [DebuggerNonUserCode()]
        public string LastText
        {
            get
            {
                return ((string)(this["LastText"]));
            }
            set
            {
                this["LastText"] = value;
            }
        }
    }
}
