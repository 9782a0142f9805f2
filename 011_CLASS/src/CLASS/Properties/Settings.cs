using System.CodeDom.Compiler;
using System.Configuration;
using System.Diagnostics;

namespace CLASS.Properties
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
    public string LastIndex
    {
      get
      {
        return ((string)(this["LastIndex"]));
      }
      set
      {
        this["LastIndex"] = value;
      }
    }
    [UserScopedSetting()]
    [DefaultSettingValue("")]
    [DebuggerNonUserCode()]
    public string LastCsvFile
    {
      get
      {
        return ((string)(this["LastCsvFile"]));
      }
      set
      {
        this["LastCsvFile"] = value;
      }
    }
    [UserScopedSetting()]
    [DefaultSettingValue("")]
    [DebuggerNonUserCode()]
    public string LastOpenFile
    {
      get
      {
        return ((string)(this["LastOpenFile"]));
      }
      set
      {
        this["LastOpenFile"] = value;
      }
    }
    [UserScopedSetting()]
    [DefaultSettingValue("")]
    [DebuggerNonUserCode()]
    public string LastTestPath
    {
      get
      {
        return ((string)(this["LastTestPath"]));
      }
      set
      {
        this["LastTestPath"] = value;
      }
    }
    [UserScopedSetting()]
    [DefaultSettingValue("")]
    [DebuggerNonUserCode()]
    public string LastSaveDir
    {
      get
      {
        return ((string)(this["LastSaveDir"]));
      }
      set
      {
        this["LastSaveDir"] = value;
      }
    }
    [UserScopedSetting()]
    [DefaultSettingValue("")]
    [DebuggerNonUserCode()]
    public string LastIndexPath
    {
      get
      {
        return ((string)(this["LastIndexPath"]));
      }
      set
      {
        this["LastIndexPath"] = value;
      }
    }
    [UserScopedSetting()]
    [DefaultSettingValue("")]
    [DebuggerNonUserCode()]
    public string SplitGoodDir
    {
      get
      {
        return ((string)(this["SplitGoodDir"]));
      }
      set
      {
        this["SplitGoodDir"] = value;
      }
    }
    [UserScopedSetting()]
    [DefaultSettingValue("")]
    [DebuggerNonUserCode()]
    public string SplitBadDir
    {
      get
      {
        return ((string)(this["SplitBadDir"]));
      }
      set
      {
        this["SplitBadDir"] = value;
      }
    }
    [UserScopedSetting()]
    [DefaultSettingValue("")]
    [DebuggerNonUserCode()]
    public string SaveCsvQ
    {
      get
      {
        return ((string)(this["SaveCsvQ"]));
      }
      set
      {
        this["SaveCsvQ"] = value;
      }
    }
  }
}
