/*
 * Feeds scans from a data file that may still be growing to a subclass, one at a time. Load opens
 * the file with MsdStorage.RecordLoadFromFile, takes a reference on the data and keeps a single
 * enumerator over its scans. NextRead drains that enumerator into Process, and Reset rewinds it
 * and calls ResetProcess. When the data is missing, Reset and NextRead call Load first, so after
 * Close the next Reset opens the file again.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Rennodex.MSD.Settings;

namespace Rennodex.MSD.SavedData
{
    public abstract class BaseScanReader
    {
        private readonly string _msdFileName;
        private IEnumerator<IMSDScan> _enumerator;

        /// <summary>
        ///  Данные, которые используются при чтении.
        /// </summary>
        public MSDData MsdData { get { return _msdData; } }

        /// <summary>
        /// Создать копию данных
        /// </summary>
        public MSDData CreateCopyMsdData()
        {
            // Opens a second MSDData on the same file that does not share this reader's stream; no
            // reference is added and Close never disposes it, so the caller must.
            var rslt = MsdStorage.RecordLoadFromFile(_msdFileName);
            if (rslt != null) rslt.InRecord = true;
            return rslt;
        }

        public event Action Loaded;

        private void OnLoaded()
        {
            // A local copy means an unsubscribe on another thread between the check and the call
            // cannot leave a null delegate to invoke.
            var evt = Loaded;
            if (evt != null)
            {
                evt();
            }
        }

        private bool Load()
        {
            var isLoaded = false;
            try
            {
                _msdData = MsdStorage.RecordLoadFromFile(_msdFileName);
                // When the load returned null this assignment throws, and the catch below lets
                // IsLoaded decide the result.
                _msdData.InRecord = true;
                if (Helper.IsNotNull(_msdData) && Helper.IsNotNull(_msdData.MsdScans) &&
                    Helper.IsNotNull(_msdData.Settings) && Helper.IsNotNull(_msdData.Method))
                {
                    // This is the reference that the Dispose in Close releases.
                    _msdData.AddReference();
                    _enumerator = _msdData.MsdScans.GetEnumerator();
                    // IsLoaded is already true here, so Reset rewinds and calls ResetProcess
                    // instead of calling Load again.
                    Reset();
                    _isInit = true;
                }
                // Both paths report the same five-field IsLoaded check rather than the condition
                // above.
                isLoaded = IsLoaded;
            }
            catch (Exception ex)
            {
                isLoaded = IsLoaded;
            }
            if (isLoaded)
            {
                // Loaded fires after every successful load, including reloads triggered by Reset
                // or NextRead.
                OnLoaded();
            }
            return isLoaded;
        }

        /// <summary>
        /// Проверяет, все ли данные есть
        /// </summary>
        public bool IsLoaded
        {
            get
            {
                try
                {
                    return Helper.IsNotNull(_msdData) && Helper.IsNotNull(_msdData.MsdScans) &&
                           Helper.IsNotNull(_enumerator) && Helper.IsNotNull(_msdData.Settings) && Helper.IsNotNull(_msdData.Method);
                }
                catch (Exception ex)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Сбросить последовательно чтения данных
        /// </summary>
        public bool Reset()
        {
            if (IsLoaded)
            {
                _enumerator.Reset();
            }
            else
            {
                // Load already ran Reset on success, so on this path ResetProcess is called twice.
                if (!Load()) return false;
            }
            var loaded = IsLoaded;
            if (loaded) ResetProcess();
            return loaded;
        }

        /// <summary>
        /// Прочитать новый спектр из записываемой части
        /// </summary>
        public bool NextRead()
        {
            if (IsDisposed()) return false;
            if (!IsLoaded) if (!Load()) return false;
            if (!_isInit) return false;

            var r = false;
            // ReSharper disable WhileLoopCanBeConvertedToDoWhile
            while (_enumerator.MoveNext())
            // ReSharper restore WhileLoopCanBeConvertedToDoWhile
            {
                var scan = _enumerator.Current;
                // MoveNext has already passed the null scan, so the next call resumes after it.
                if (ReferenceEquals(scan, null))
                {
                    break;
                }
                Process(scan);
                r = true;
            }
            // True only if this call handed at least one scan to Process; the enumerator keeps its
            // position between calls.
            return r;
        }

        /// <summary>
        /// Обработка нового sr скана
        /// </summary>
        protected abstract void Process(IMSDScan scan);

        protected abstract void ResetProcess();

        protected abstract bool IsDisposed();

        /// <summary>
        /// Загружаемые данные
        /// </summary>
        protected MSDData _msdData = null;

        /// <summary>
        /// Load and Reset run in the base constructor, so a subclass's ResetProcess executes before
        /// the subclass constructor body has set its own fields.
        /// </summary>
        protected BaseScanReader(string msdSourceFileName)
        {
            _msdFileName = msdSourceFileName;
            Load();
            Reset();
        }

        protected void Close()
        {
            if (!ReferenceEquals(_msdData, null))
            {
                // MSDData.Dispose first releases references taken by AddReference and closes the
                // stream only when none remain.
                _msdData.Dispose();
            }
            // With these cleared IsLoaded turns false, so data is loaded again on the next Reset
            // or NextRead.
            _msdData = null;
            _enumerator = null;
        }

        private bool _isInit;
    }
}
