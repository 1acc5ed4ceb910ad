/*
 * Blocks the thread running DoWork until another thread calls Continue, which ends with Succided,
 * or Interrupt, which ends with Failed. DoWork raises IsWaiting and polls both flags every 200 ms.
 * Prompt text is kept per language.
 */
using System.Text.Json.Serialization;
using System.Xml.Serialization;

namespace Rennodex.Panel.SvcOps.Model
{
    public class WaitForUserActionSmartOperationItem : SmartOperationItem, IInterruptibleProcessingItem
    {
        /// <summary>
        /// Written by Interrupt on another thread and polled in DoWork.
        /// </summary>
        private volatile bool _isInterrupted;

        public const string PromptRuPropertyName = "PromptRu";
        private string _promptRu;

        public const string PromptEnPropertyName = "PromptEn";
        private string _promptEn;

        public const string PromptZhPropertyName = "PromptZh";
        private string _promptZh;

        public const string IsWaitingPropertyName = "IsWaiting";
        private bool _isWaiting;

        public override string Id => nameof(WaitForUserActionSmartOperationItem);

        public override string Name => "Ожидание действий пользователя";

        public string PromptRu
        {
            get => _promptRu;
            set => SetProperty(ref _promptRu, value);
        }

        public string PromptEn
        {
            get => _promptEn;
            set => SetProperty(ref _promptEn, value);
        }

        public string PromptZh
        {
            get => _promptZh;
            set => SetProperty(ref _promptZh, value);
        }

        /// <summary>
        /// Setting it stores PromptRu, reading always gives null, and JSON skips it.
        /// </summary>
        [JsonIgnore]
        public string Prompt // Оставлено для обратной совместимости
        {
            get => null;
            set => PromptRu = value;
        }

        [XmlIgnore]
        public bool IsWaiting
        {
            get => _isWaiting;
            private set => SetProperty(ref _isWaiting, value);
        }

        protected override ProcessingResult DoWork()
        {
            // Each run starts uninterrupted, so an Interrupt arriving before this line is
            // discarded.
            _isInterrupted = false;

            IsWaiting = true;
            try
            {
                // Continue clears _isWaiting from another thread, hence Volatile.Read; either exit
                // takes effect within one 200 ms sleep.
                while (Volatile.Read(ref _isWaiting) && !_isInterrupted)
                {
                    Thread.Sleep(200);
                }
            }
            finally
            {
                // Cleared on every exit path, so a later Continue returns false.
                IsWaiting = false;
            }

            // Interrupt wins: if both happened, the result is Failed.
            return !_isInterrupted
                ? new ProcessingResult(this, ProcessingStatus.Succided, "Пользователь продолжил выполнение")
                : new ProcessingResult(this, ProcessingStatus.Failed, "Ожидание действий пользователя прервано");
        }

        /// <summary>
        /// Returns false when nothing is waiting, so a call made outside the wait is not
        /// remembered.
        /// </summary>
        public bool Continue()
        {
            if (!Volatile.Read(ref _isWaiting))
            {
                return false;
            }

            IsWaiting = false;

            return true;
        }

        public override SmartOperationItem CreateInstance()
        {
            return new WaitForUserActionSmartOperationItem();
        }

        public void Interrupt()
        {
            _isInterrupted = true;
        }
    }
}
