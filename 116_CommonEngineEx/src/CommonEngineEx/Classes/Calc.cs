/*
 * Gathers the chromatograms of every visible project on a background worker and hands them to the
 * processing engine as one plugin package. Execute first blocks all commands and saves settings.
 * It then loads packages per project with progress feedback, marks them selected and runs the
 * optional PreparePackage hook on each. The completion handler tags each chromatogram with its
 * project's group, base and title and fills the plugin package. It then starts ProcessEngine,
 * whose callback CalcExecuted hides progress, reports failure and unblocks the commands. The
 * static Packages list is replaced on every run and is shared between the two worker handlers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using Rennodex.Chromatogram.Manager;
using Rennodex.Chromatogram.Model;
using Rennodex.Converter.CommonTypes;
using CommonEngineEx.Properties;

namespace CommonEngineEx.Classes
{
  public static class Calc
  {
    /// <summary>
    /// Optional hook applied to every loaded package before the calculation starts; null means no
    /// extra preparation.
    /// </summary>
    public static Action<ChromatogramPackage> PreparePackage;

    /// <summary>
    /// One inner list per visible project, in project order, so its index matches the model's Ids,
    /// IdEx and Titles arrays.
    /// </summary>
    private static List<List<ChromatogramPackage>> Packages { get; set; }

    public static void Execute(object parameter)
    {
      Commands.BlockAllCommands(true);
      Common.Save();
      Packages = new List<List<ChromatogramPackage>>();
      var worker = new BackgroundWorker();
      worker.DoWork += (a, e) =>
      { 
        var modal = Common.Model;
        var count = modal.CountVisible;
        var progress = Common.Progress;
        // Copying the delegate to a local means a reassignment of PreparePackage during the loop
        // cannot switch hooks halfway through.
        var prepareAction = PreparePackage;

        progress.Text = Resources.Calc_Execute_Загрузка_хроматограмм___;
        progress.Position = 0;
        progress.IsVisible = true;
        // Progress maximum is the total chromatogram count across visible projects, e.g. 3 + 5 = 8
        // for two projects, and each loader callback advances Position by one.
        int total = 0;
        for(int n = 0; n < count; n++)
        {
          total += modal.Projects[n].Chromatograms.Count;
        }
        progress.Max = total;
        for(int n = 0; n < count; n++)
        {
          var packages = Common.ToChromatogramPackages(modal.Projects[n], position =>
          {
            progress.Position++;
          });
          foreach(var package in packages)
          {
            Common.SetIsSelected(package.Chromatogram, true);
          }
          if(prepareAction != null)
          {
            foreach(var package in packages)
            {
              prepareAction(package);
            }
          }
          // Added in the same order as the n loop, which the completion handler relies on when it
          // indexes the model arrays.
          Packages.Add(packages);
        }
      };
      worker.RunWorkerCompleted += (a, e) =>
      { 
        // A loading failure stops here, before the engine runs, so the commands must be unblocked
        // in this branch as well.
        if(e.Error != null)
        {
          Common.Progress.IsVisible = false;
          MessageBox.Show(Application.Current.MainWindow, Resources.Calc_CalcExecuted_ + e.Error,
            Resources.Calc_CalcExecuted_Сообщение, MessageBoxButton.OK, MessageBoxImage.Error);
          Commands.BlockAllCommands(false);
          CommandManager.InvalidateRequerySuggested();
          return;
        }
        Common.Progress.Text = Resources.Calc_Execute_Выполнение_расчёта;
        var pluginData = Common.PluginData;
        var package = pluginData.Package;
        package.Chromatograms.Clear(); 
        int index = 0;
        bool isFirst = true;
        foreach(var packages in Packages)
        {
          var id = Common.Model.Ids[index];
          var idEx = Common.Model.IdEx[index];
          var title = Common.Model.Titles[index];
          foreach(var chromPackage in packages)
          {
            var chrom = chromPackage.Chromatogram;
            Common.SetGroup(chrom, id);
            Common.SetGroupBase(chrom, idEx);
            Common.SetTitle(chrom, title);
            package.Chromatograms.Add(chrom);
            // The first chromatogram added, i.e. the first of the first non-empty project, becomes
            // the package's current chromatogram; with nothing loaded, Chromatogram keeps its
            // earlier value.
            if (isFirst)
            {
              package.Chromatogram = chrom;
              isFirst = false;
            }
          }
          index++;
        }
        ProcessEngine.Instance.RunAsync(pluginData, CalcExecuted);
      };
      worker.RunWorkerAsync();
    }

    /// <summary>
    /// Engine callback; an error box appears only when no result package came back, and it is shown
    /// through the dispatcher, while the commands are unblocked in every case.
    /// </summary>
    private static void CalcExecuted(PluginData pluginData, AggregateException exception, string chromatogramId)
    {
      Common.Progress.IsVisible = false;
      if(pluginData == null || pluginData.Package == null)
      {
        Application.Current.Dispatcher.Invoke(new Action(()=>
        {
          MessageBox.Show(Application.Current.MainWindow, Resources.Calc_CalcExecuted_ + exception, 
            Resources.Calc_CalcExecuted_Сообщение, MessageBoxButton.OK, MessageBoxImage.Error);
        }));
       }
      Commands.BlockAllCommands(false);
      CommandManager.InvalidateRequerySuggested();
    }

    /// <summary>
    /// Always allowed here; the block during a run comes from Commands.CanExecute checking
    /// BlockAllCommand.
    /// </summary>
    public static bool CanExecute(object parameter)
    {
      return true;
    }
  }
}
