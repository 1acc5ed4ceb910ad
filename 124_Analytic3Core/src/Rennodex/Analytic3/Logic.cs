/*
 * Merges analysis results from one chromatogram package into another and builds plugin input.
 * CombineWith is the entry point: it may store a cleared clone of a method-tuning sample, then
 * calls CopyInfoFromSameChrom with the sample package's chromatogram as source and the receiving
 * package's chromatogram as destination, matching integrable channels by name. Except for Standart
 * combining, it then shares the sample package's chromatogram collection and copies process
 * settings through CopyProcessInfo. FilterPeaks removes non-permanent peaks and their points, and
 * is used on every channel carried over outside Standart mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rennodex.Analytic3
{
  using Rennodex.Chromatogram.Model;
  using Rennodex.Chromatogram.Model.Helpers;

  /// <summary>
  /// Логические дополнения для Аналитики 3
  /// </summary>
  public static class Logic
  {
    #region Расширения

    /// <summary>
    /// Получить данные для плагина
    /// </summary>
    /// <param name="package">Пакет хроматограммы, с которого получают данные для плагина</param>
    /// <param name="processes">Процессы, для которых получают плагины</param>
    public static PluginData GetPluginData(this ChromatogramPackage package, IEnumerable<Process> processes = null) {
      // A null package yields an empty PluginData with neither Package nor Processes set.
      var pluginData = new PluginData();
      if (ReferenceEquals(package, null)) {
        return pluginData;
      }

      pluginData.Package = package;
      // Passing no processes falls back to the package chromatogram's own process list.
      pluginData.Processes = processes ?? package.Chromatogram.Processes;
      return pluginData;
    }

    /// <summary>
    /// Комбинировать данные с другой хроматограммой.
    /// </summary>
    /// <param name="sourcePackage">Исходный пакет</param>
    /// <param name="samplePackage">Пакет для комбинирования</param>
    /// <param name="typeCombine">Тип комбинирования</param>
    public static void CombineWith(this ChromatogramPackage sourcePackage, ChromatogramPackage samplePackage, TypeCombine typeCombine, Boolean isNeedClearSamples = true) {
      Chromatogram sourceChrom = sourcePackage.Chromatogram;
      if (typeCombine == TypeCombine.Method) {
        Chromatogram sampleChrom = samplePackage.Chromatogram;
        if (sampleChrom.Purpose == ChromatogramPurpose.SampleForMethodTuning) {
          // The deep clone keeps ClearSamples from wiping data in the sample package's own
          // chromatogram; AddToCollection first removes any entry with the same id, so repeated
          // combining keeps one clone per id.
          Chromatogram clone = Serializer.DeepClone(sampleChrom);
          if (isNeedClearSamples) {
            clone.ClearSamples();
          }
          samplePackage.Chromatograms.AddToCollection(clone);
        }
      }

      if (typeCombine == TypeCombine.Standart) {
        // Standart hands the sample's Purpose to the receiving chromatogram before the tuning
        // check.
        sourceChrom.Purpose = samplePackage.Chromatogram.Purpose;
        if (samplePackage.Chromatogram.Purpose == ChromatogramPurpose.SampleForMethodTuning) {
          Chromatogram clone = Serializer.DeepClone<Chromatogram>(samplePackage.Chromatogram);
          if (isNeedClearSamples) {
            clone.ClearSamples();
          }
          samplePackage.Chromatograms.AddToCollection(clone);
        }
      }

      CopyInfoFromSameChrom(samplePackage.Chromatogram, sourceChrom, typeCombine);

      if (typeCombine == TypeCombine.Standart) {
        return;
      }

      // Both packages now refer to one collection object, so a later change through either package
      // shows in both.
      sourcePackage.Chromatograms = samplePackage.Chromatograms;

      CopyProcessInfo(samplePackage.Chromatogram, sourceChrom);
    }

    /// <summary>
    /// Скопировать информацию из одной хроматограммы в другую
    /// </summary>
    public static void CopyInfoFromSameChrom(Chromatogram sourceChrom, Chromatogram destChrom, TypeCombine typeCombine) {
      // The names are swapped: destChannel walks sourceChrom's channels and sourceChannel walks
      // destChrom's, so data flows from destChannel into sourceChannel.
      List<Channel> sourceChannels = sourceChrom.Channels.Where(channel => channel.IsIntegrable).ToList();
      List<Channel> destChannels = destChrom.Channels.Where(channel => channel.IsIntegrable).ToList();

      var deleteChannels = new List<Channel>();

      foreach (Channel destChannel in sourceChannels) {
        if (destChannel.IsMsdChannel()) {
          // MSD channels are provisionally queued for transfer and dropped from the queue once a
          // same-named match receives their peaks.
          deleteChannels.Add(destChannel);
        }
        foreach (Channel sourceChannel in destChannels) {
          if (destChannel.Name != sourceChannel.Name) {
            continue;
          }
          if (typeCombine == TypeCombine.Standart) {
            // Standart only merges permanent peaks: each one updates the concentration of every
            // same-named peak, or is cloned in when none exists; continue lets later same-named
            // channels be updated too.
            IEnumerable<Peak> destChannelPeaks = destChannel.Peaks.Where(peak => peak.IsPermanent);
            foreach (Peak sourcePeak in destChannelPeaks) {
              Boolean isChangeProperty = false;
              Peak sourcePeakLocal = sourcePeak;
              IEnumerable<Peak> sourceChannelPeaks = sourceChannel.Peaks.Where(newPeak => sourcePeakLocal.Name == newPeak.Name);
              foreach (Peak sourceChannelPeak in sourceChannelPeaks) {
                isChangeProperty = true;
                sourceChannelPeak.Concentration.Value = sourcePeak.Concentration.Value;
                sourceChannelPeak.Concentration.Delta = sourcePeak.Concentration.Delta;
              }

              if (!isChangeProperty) {
                sourceChannel.Peaks.Add(Serializer.DeepClone(sourcePeak));
              }
            }
            continue;
          }
          else {
            if (deleteChannels.Contains(destChannel)) {
              deleteChannels.Remove(destChannel);
            }
            // Peaks are deep-cloned but Markers are assigned by reference, so both channels share
            // one markers object.
            sourceChannel.Peaks = Serializer.DeepClone(destChannel.Peaks);
            sourceChannel.Markers = destChannel.Markers;
            sourceChannel.SetColor(destChannel);
            if (typeCombine == TypeCombine.Standart) {
              break;
            }

            FilterPeaks(sourceChannel.Peaks);
          }
          // Outside Standart, only the first same-named channel receives the data.
          break;
        }
      }

      if (typeCombine == TypeCombine.Standart) {
        return;
      }
      if (deleteChannels.Count > 0) {
        foreach (Channel channel in deleteChannels) {
          // Unmatched MSD channels are moved as the same objects, stripped of sample data and
          // phantom peaks.
          channel.Samples.Data = null;
          FilterPeaks(channel.Peaks);
          destChrom.Channels.Add(channel);
        }
      }
      // Only Method combining also takes over the source's Parent.
      if (typeCombine == TypeCombine.Method) {
        destChrom.Parent = sourceChrom.Parent;
      }
    }

    /// <summary>
    /// Отфильтровать пики, для удаления фантомных
    /// </summary>
    public static void FilterPeaks(Peaks peaks) {
      if (ReferenceEquals(peaks, null)) {
        return;
      }
      // Removal is deferred to a second loop so the collection is not changed while it is being
      // enumerated.
      var deleteItems = new List<Peak>();
      foreach (Peak peak in peaks) {
        if (!peak.IsPermanent) {
          deleteItems.Add(peak);
        }
        // Points are cleared on every peak, including the permanent ones that are kept.
        peak.Points = null;
      }
      foreach (Peak deleteitem in deleteItems) {
        peaks.Remove(deleteitem);
      }
    }

    /// <summary>
    /// Скопировать информацию о процессах из одной хроматограммы в другую
    /// </summary>
    public static void CopyProcessInfo(Chromatogram sourceChrom, Chromatogram destChrom) {
      // The destination gets the same process objects, not copies; the four process settings below
      // are also assigned by reference.
      destChrom.Processes.Clear();
      foreach (Process item in sourceChrom.Processes) {
        destChrom.Processes.Add(item);
      }
      destChrom.ProcessCalibration = sourceChrom.ProcessCalibration;
      destChrom.ProcessIdentification = sourceChrom.ProcessIdentification;
      destChrom.ProcessIntegration = sourceChrom.ProcessIntegration;
      destChrom.ProcessQuantitation = sourceChrom.ProcessQuantitation;
      //Скопируем параметры для конвертера
      destChrom.SetMSDChannelBuilderStream(sourceChrom.GetMSDChannelBuilderStream());
    }

    #endregion    
  }
}
