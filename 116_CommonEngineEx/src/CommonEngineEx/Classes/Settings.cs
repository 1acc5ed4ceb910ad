/*
 * Holds the main window's size, position and state as bindable properties and keeps them in
 * config.ini inside Path. The same file also stores the model's comments and, for each selected
 * project, its path and list of chromatogram names. Load first snapshots the current values as
 * defaults for RestoreDefValues, then reads the MainForm, Settings and per-project sections, using
 * current values as fallbacks. Any exception during Load resets the model with Init, while Save
 * rebuilds the whole file and ignores errors. Path must be set before either call, since FileName
 * is built from it.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using Rennodex.Chromatogram.Model;

namespace CommonEngineEx.Classes
{
  public class Settings : INotifyPropertyChanged
  {
    public const string SettingsFileName = "config.ini";
    private const string IniSettings = "Settings";
    private const string IniPath = "Path";
    private const string IniCount = "Count";
    private const string IniComments = "Comments";
    private const string MainFormName = "MainForm";

    public const string MainWindowHeightName = "MainWindowHeight";
    /// <summary>
    /// Initial geometry is 1200 x 800 at (100, 100); each _def field receives its value only when
    /// FillDefValues runs.
    /// </summary>
    double _mainWindowHeight = 800;
    double _defMainWindowHeight;
    public const string MainWindowWidthName = "MainWindowWidth";
    double _mainWindowWidth = 1200;
    double _defMainWindowWidth;
    public const string MainWindowLeftName = "MainWindowLeft";
    double _mainWindowLeft = 100;
    double _defMainWindowLeft;
    public const string MainWindowTopName = "MainWindowTop";
    double _mainWindowTop = 100;
    double _defMainWindowTop;
    public const string WindowStateName = "WindowState";
    WindowState _defWindowState;
    WindowState _windowState;
    bool _isLoaded;

    public string Path { get; set; }
    /// <summary>
    /// Full settings file path; it is recomputed on each access, so changing Path redirects later
    /// loads and saves.
    /// </summary>
    public string FileName => System.IO.Path.Combine(Path, SettingsFileName);

    /// <summary>
    /// Section names look like "Project#0", "Project#1"; the index is the project's position in
    /// model.Projects.
    /// </summary>
    private string GetProjectName(int num)
    {
      return string.Format("Project#{0}", num);
    }

    /// <summary>
    /// Key names inside a project section, numbered from zero, e.g. "Chromatogram#2" for the third
    /// entry.
    /// </summary>
    private string GetChromName(int num)
    {
      return string.Format("Chromatogram#{0}", num);
    }

    public double MainWindowHeight
    {
      get { return _mainWindowHeight; }
      set
      {
        _mainWindowHeight = value;
        OnPropertyChanged(MainWindowHeightName);
      }
    }
    public double MainWindowWidth
    {
      get { return _mainWindowWidth; }
      set
      {
        _mainWindowWidth = value;
        OnPropertyChanged(MainWindowWidthName);
      }
    }
    public double MainWindowLeft
    {
      get { return _mainWindowLeft; }
      set
      {
        _mainWindowLeft = value;
        OnPropertyChanged(MainWindowLeftName);
      }
    }
    public double MainWindowTop
    {
      get { return _mainWindowTop; }
      set
      {
        _mainWindowTop = value;
        OnPropertyChanged(MainWindowTopName);
      }
    }
    public WindowState WindowState
    {
      get { return _windowState; }
      set
      {
        _windowState = value;
        OnPropertyChanged(WindowStateName);
      }
    }
    public bool IsLoaded
    {
      get { return _isLoaded; }
      set
      {
        _isLoaded = value;
        OnPropertyChanged("IsLoaded");
      }
    }

    /// <summary>
    /// Goes through the property setters, so PropertyChanged fires for each restored value and
    /// bound windows update.
    /// </summary>
    public void RestoreDefValues()
    {
      WindowState = _defWindowState;
      MainWindowHeight = _defMainWindowHeight;
      MainWindowWidth = _defMainWindowWidth;
      MainWindowLeft = _defMainWindowLeft;
      MainWindowTop = _defMainWindowTop;
    }

    /// <summary>
    /// Run at the start of Load, so the defaults are whatever values were in place before the file
    /// was read.
    /// </summary>
    private void FillDefValues()
    {
      _defWindowState = WindowState;
      _defMainWindowHeight = MainWindowHeight;
      _defMainWindowWidth = MainWindowWidth;
      _defMainWindowLeft = MainWindowLeft;
      _defMainWindowTop = MainWindowTop;
    }
    public void Load()
    {
      try
      {
        FillDefValues();
        // With no file the method returns before IsLoaded is set, so IsLoaded stays false, but the
        // defaults are still captured.
        if(!File.Exists(FileName))
        {
          return;
        }
        var model = Common.Model;
        var file = new IniFile();
        file.Load(FileName);

        var section = file.GetSection(MainFormName);
        if(section != null)
        {
          WindowState state;
          // Parsed case-insensitively; text that is not a WindowState name leaves the current
          // state unchanged.
          if(Enum.TryParse( section.GetStringValue(WindowStateName, WindowState.ToString()), true, out state))
          {
            WindowState = state;
          }
          MainWindowHeight = section.GetDouble(MainWindowHeightName, MainWindowHeight);
          MainWindowWidth = section.GetDouble(MainWindowWidthName, MainWindowWidth);
          MainWindowLeft = section.GetDouble(MainWindowLeftName, MainWindowLeft);
          MainWindowTop = section.GetDouble(MainWindowTopName, MainWindowTop);
        }
        section = file.GetSection(IniSettings);
        if(section != null)
        {
          model.Comments = section.GetStringValue(IniComments, model.Comments);
          // Iterates over the model's CountSelect, not a count from the file; a project with no
          // matching section keeps its current path and chromatograms.
          for (int n = 0; n < model.CountSelect; n++)
          {
            var projectInfo = model.Projects[n];
            section = file.GetSection(GetProjectName(n));
            if (section != null)
            {
              projectInfo.Path = section.GetStringPath(IniPath, projectInfo.Path);
              // Cleared before reading the count, so the fallback count is 0 and a section without
              // a Count key yields an empty list.
              projectInfo.Chromatograms.Clear();
              var count = section.GetInt(IniCount, projectInfo.Chromatograms.Count);
              for (int i = 0; i < count; i++)
              {
                var iniChromName = GetChromName(i);
                var chromName = section.GetStringValue(iniChromName, "");
                // Missing or empty names are skipped, so a Count of 3 with one blank key produces
                // two entries.
                if (!string.IsNullOrEmpty(chromName))
                {
                  projectInfo.Chromatograms.Add(chromName);
                }
              }
            }
          }
        }
        IsLoaded = true;
      }
      catch(Exception)
      {
        // Any read or parse failure discards the model's state by reinitialising it, and IsLoaded
        // stays unset.
        Common.Model.Init();
      }
    }
    public void Save()
    {
      try
      {
        // The settings directory is created on demand so the first save succeeds even when Path
        // does not exist yet.
        var path = System.IO.Path.GetDirectoryName(FileName);
        if (!Directory.Exists(path))
        {
          Directory.CreateDirectory(path);
        }
        var model = Common.Model;
        var file = new IniFile();

        var section = file.AddSection(MainFormName);
        section.AddKey(MainWindowHeightName).SetValue(MainWindowHeight);
        section.AddKey(MainWindowWidthName).SetValue(MainWindowWidth);
        section.AddKey(MainWindowLeftName).SetValue(MainWindowLeft);
        section.AddKey(MainWindowTopName).SetValue(MainWindowTop);
        section.AddKey(WindowStateName).SetValue(WindowState.ToString());

        section = file.AddSection(IniSettings);
        section.AddKey(IniCount).SetValue(model.CountSelect);
        section.AddKey(IniComments).SetValue(model.Comments);

        // One section per selected project, keyed in enumeration order from 0, which is the same
        // range Load reads back with its 0..Count-1 loop.
        for(int n = 0; n < model.CountSelect; n++)
        {
          var projectInfo = model.Projects[n];
          section = file.AddSection(GetProjectName(n));
          section.AddKey(IniPath).SetValue(projectInfo.Path);
          section.AddKey(IniCount).SetValue(projectInfo.Chromatograms.Count);
          int i = 0;
          foreach (var chromName in projectInfo.Chromatograms)
          {
            section.AddKey(GetChromName(i)).SetValue(chromName);
            i++;
          }
        }
        // A failure anywhere in Save is swallowed, so the previous file, if any, remains as it
        // was.
        file.Save(FileName);
      }
      catch(Exception)
      {}
    }

    #region Implementation of INotifyPropertyChanged

    public event PropertyChangedEventHandler PropertyChanged;
    /// <summary>
    /// The handler is copied to a local first, so a subscriber removed between the null check and
    /// the call cannot cause a null invocation.
    /// </summary>
    protected void OnPropertyChanged(string propertyName)
    {
      var handler = PropertyChanged;
      if(handler != null)
      {
        handler(this, new PropertyChangedEventArgs(propertyName));
      }
    }

    #endregion
  }
}
