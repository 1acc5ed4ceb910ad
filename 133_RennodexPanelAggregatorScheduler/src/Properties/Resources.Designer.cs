namespace Rennodex.Panel.Aggregator.Scheduler.Properties {
    /// <summary>
    ///   Класс ресурса со строгой типизацией для поиска локализованных строк и пр.
    /// </summary>
    // Этот класс создан автоматически классом StronglyTypedResourceBuilder
    // с помощью такого средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл .ResX и снова запустите ResGen
    // с параметром /str или перестройте свой проект VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Возвращает кэшированный экземпляр ResourceManager, использованный этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Rennodex.Panel.Aggregator.Scheduler.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Перезаписывает свойство CurrentUICulture текущего потока для всех
        ///   обращений к ресурсу с помощью этого класса ресурса со строгой типизацией.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на В плане есть анализы, для которых не указано подключение хроматографа..
        /// </summary>
        public static string AnalysesWithoutChannels {
            get {
                return ResourceManager.GetString("AnalysesWithoutChannels", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на В плане есть анализы, для которых не указан инструментальный метод..
        /// </summary>
        public static string AnalysesWithoutInstrumentMethod {
            get {
                return ResourceManager.GetString("AnalysesWithoutInstrumentMethod", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на В плане есть анализы, для которых не указан аналитический метод..
        /// </summary>
        public static string AnalysesWithoutMethod {
            get {
                return ResourceManager.GetString("AnalysesWithoutMethod", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на В плане есть анализы, для которых не указан проект..
        /// </summary>
        public static string AnalysesWithoutProject {
            get {
                return ResourceManager.GetString("AnalysesWithoutProject", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Анализ.
        /// </summary>
        public static string Analysis {
            get {
                return ResourceManager.GetString("Analysis", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Калибровка.
        /// </summary>
        public static string BuildCalibration {
            get {
                return ResourceManager.GetString("BuildCalibration", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Повторить расчет один раз.
        /// </summary>
        public static string CalibrationUnacceptableActions_RepeatOnce {
            get {
                return ResourceManager.GetString("CalibrationUnacceptableActions_RepeatOnce", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Повторить расчет до получения приемлемого значения.
        /// </summary>
        public static string CalibrationUnacceptableActions_RepeatUntilAccepted {
            get {
                return ResourceManager.GetString("CalibrationUnacceptableActions_RepeatUntilAccepted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Прервать план.
        /// </summary>
        public static string CalibrationUnacceptableActions_StopSequence {
            get {
                return ResourceManager.GetString("CalibrationUnacceptableActions_StopSequence", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Использовать результат последней приемлемой калибровки.
        /// </summary>
        public static string CalibrationUnacceptableActions_UseLastAcceptedCalibration {
            get {
                return ResourceManager.GetString("CalibrationUnacceptableActions_UseLastAcceptedCalibration", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Обнаружены ошибки.
        /// </summary>
        public static string ErrorsDetected {
            get {
                return ResourceManager.GetString("ErrorsDetected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Выполняется этap пробоподготовки, созданный пользователем.
        /// </summary>
        public static string ExecutingCustomVialStage {
            get {
                return ResourceManager.GetString("ExecutingCustomVialStage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Выполнение.
        /// </summary>
        public static string ExecutingStarge {
            get {
                return ResourceManager.GetString("ExecutingStarge", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Завершить.
        /// </summary>
        public static string Finish {
            get {
                return ResourceManager.GetString("Finish", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Групповой расчет.
        /// </summary>
        public static string GroupCalculation {
            get {
                return ResourceManager.GetString("GroupCalculation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Диагностика.
        /// </summary>
        public static string MsdSetupAction_Diagnostics {
            get {
                return ResourceManager.GetString("MsdSetupAction_Diagnostics", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Настройка тюнинга.
        /// </summary>
        public static string MsdSetupAction_Tune {
            get {
                return ResourceManager.GetString("MsdSetupAction_Tune", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Настройка детектора.
        /// </summary>
        public static string MsdSetupTask {
            get {
                return ResourceManager.GetString("MsdSetupTask", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Настройка детектора массового-спектрометра.
        /// </summary>
        public static string MsdSetupTask_Name {
            get {
                return ResourceManager.GetString("MsdSetupTask_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Настройку детектора массового-спектрометра выполнена..
        /// </summary>
        public static string MsdSetupTask_SetupOk {
            get {
                return ResourceManager.GetString("MsdSetupTask_SetupOk", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Настройка детектора массового-спектрометра не выполнена..
        /// </summary>
        public static string MsdSetupTask_SetupWrong {
            get {
                return ResourceManager.GetString("MsdSetupTask_SetupWrong", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Нет активных задач для выполнения.
        /// </summary>
        public static string NoActiveTasks {
            get {
                return ResourceManager.GetString("NoActiveTasks", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на по E-mail.
        /// </summary>
        public static string NotificationType_Email {
            get {
                return ResourceManager.GetString("NotificationType_Email", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не отправлять.
        /// </summary>
        public static string NotificationType_None {
            get {
                return ResourceManager.GetString("NotificationType_None", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на по SMS.
        /// </summary>
        public static string NotificationType_SMS {
            get {
                return ResourceManager.GetString("NotificationType_SMS", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Выполнение плана невозможно, потому что ни одно задание плана не выполняется..
        /// </summary>
        public static string PlanExecutionIsImpossible {
            get {
                return ResourceManager.GetString("PlanExecutionIsImpossible", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Время ожидания готовности истекло.
        /// </summary>
        public static string ReadyWaitingTimeExpired {
            get {
                return ResourceManager.GetString("ReadyWaitingTimeExpired", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Лок. врем. удерж..
        /// </summary>
        public static string RetentionTimeLockAction_Name {
            get {
                return ResourceManager.GetString("RetentionTimeLockAction_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Планировщик.
        /// </summary>
        public static string Scheduler {
            get {
                return ResourceManager.GetString("Scheduler", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Пятница.
        /// </summary>
        public static string SchedulerDayOfWeek_Friday {
            get {
                return ResourceManager.GetString("SchedulerDayOfWeek_Friday", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Понедельник.
        /// </summary>
        public static string SchedulerDayOfWeek_Monday {
            get {
                return ResourceManager.GetString("SchedulerDayOfWeek_Monday", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Суббота.
        /// </summary>
        public static string SchedulerDayOfWeek_Saturday {
            get {
                return ResourceManager.GetString("SchedulerDayOfWeek_Saturday", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Воскресенье.
        /// </summary>
        public static string SchedulerDayOfWeek_Sunday {
            get {
                return ResourceManager.GetString("SchedulerDayOfWeek_Sunday", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Четверг.
        /// </summary>
        public static string SchedulerDayOfWeek_Thursday {
            get {
                return ResourceManager.GetString("SchedulerDayOfWeek_Thursday", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Вторник.
        /// </summary>
        public static string SchedulerDayOfWeek_Tuesday {
            get {
                return ResourceManager.GetString("SchedulerDayOfWeek_Tuesday", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Среда.
        /// </summary>
        public static string SchedulerDayOfWeek_Wednesday {
            get {
                return ResourceManager.GetString("SchedulerDayOfWeek_Wednesday", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Пауза.
        /// </summary>
        public static string SchedulerEngine_Pause {
            get {
                return ResourceManager.GetString("SchedulerEngine_Pause", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Далее будет запланирован: {0}.
        /// </summary>
        public static string SchedulerEngine_PlanAfterAnalysisFinished {
            get {
                return ResourceManager.GetString("SchedulerEngine_PlanAfterAnalysisFinished", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Работа планировщика закончена. Все задания выполнены..
        /// </summary>
        public static string SchedulerEngine_SchedulerWorkFinished {
            get {
                return ResourceManager.GetString("SchedulerEngine_SchedulerWorkFinished", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Остановить текущий анализ.
        /// </summary>
        public static string SchedulerEngine_SopCurrentAnalysis {
            get {
                return ResourceManager.GetString("SchedulerEngine_SopCurrentAnalysis", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Старт.
        /// </summary>
        public static string SchedulerEngine_Start {
            get {
                return ResourceManager.GetString("SchedulerEngine_Start", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Стоп.
        /// </summary>
        public static string SchedulerEngine_Stop {
            get {
                return ResourceManager.GetString("SchedulerEngine_Stop", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не запускать.
        /// </summary>
        public static string SchedulerEventActivity_DoNotExecute {
            get {
                return ResourceManager.GetString("SchedulerEventActivity_DoNotExecute", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Выполнять всегда.
        /// </summary>
        public static string SchedulerEventActivity_Execute {
            get {
                return ResourceManager.GetString("SchedulerEventActivity_Execute", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Выполнить один раз.
        /// </summary>
        public static string SchedulerEventActivity_ExecuteOnce {
            get {
                return ResourceManager.GetString("SchedulerEventActivity_ExecuteOnce", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на По готовности.
        /// </summary>
        public static string SchedulerEventType_Ready {
            get {
                return ResourceManager.GetString("SchedulerEventType_Ready", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на По времени.
        /// </summary>
        public static string SchedulerEventType_Time {
            get {
                return ResourceManager.GetString("SchedulerEventType_Time", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ожидание анализа.
        /// </summary>
        public static string SchedulerSyncPointStatus_Finished {
            get {
                return ResourceManager.GetString("SchedulerSyncPointStatus_Finished", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Выполняется..
        /// </summary>
        public static string SchedulerSyncPointStatus_Processing {
            get {
                return ResourceManager.GetString("SchedulerSyncPointStatus_Processing", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ожидание.
        /// </summary>
        public static string SchedulerSyncPointStatus_Waiting {
            get {
                return ResourceManager.GetString("SchedulerSyncPointStatus_Waiting", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не выполняется.
        /// </summary>
        public static string SchedulerTaskStatus_Disabled {
            get {
                return ResourceManager.GetString("SchedulerTaskStatus_Disabled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Выполнено.
        /// </summary>
        public static string SchedulerTaskStatus_Finished {
            get {
                return ResourceManager.GetString("SchedulerTaskStatus_Finished", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Прервано.
        /// </summary>
        public static string SchedulerTaskStatus_Interrupted {
            get {
                return ResourceManager.GetString("SchedulerTaskStatus_Interrupted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Прерывается.
        /// </summary>
        public static string SchedulerTaskStatus_Interrupting {
            get {
                return ResourceManager.GetString("SchedulerTaskStatus_Interrupting", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Пропущен.
        /// </summary>
        public static string SchedulerTaskStatus_Missed {
            get {
                return ResourceManager.GetString("SchedulerTaskStatus_Missed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Выполняется..
        /// </summary>
        public static string SchedulerTaskStatus_Processing {
            get {
                return ResourceManager.GetString("SchedulerTaskStatus_Processing", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ожидание.
        /// </summary>
        public static string SchedulerTaskStatus_Waiting {
            get {
                return ResourceManager.GetString("SchedulerTaskStatus_Waiting", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Анализ пропущен, потому что в момент планового старта анализа на хроматографе выполнялась другая задача..
        /// </summary>
        public static string StageAnalysisMissed {
            get {
                return ResourceManager.GetString("StageAnalysisMissed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Отказ оборудования. Перезапустите хроматограф, и затем в диспетчере заданий продолжите выполнение плана..
        /// </summary>
        public static string StageEquipmentFailure {
            get {
                return ResourceManager.GetString("StageEquipmentFailure", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Выполнено успешно.
        /// </summary>
        public static string StageExecutedSuccessfully {
            get {
                return ResourceManager.GetString("StageExecutedSuccessfully", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Выполнение прервано.
        /// </summary>
        public static string StageInterrupted {
            get {
                return ResourceManager.GetString("StageInterrupted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Перезапустите хроматограф. Затем, в диспетчере заданий, задайте продолжение выполнения плана.
        /// </summary>
        public static string StageRestartRequired {
            get {
                return ResourceManager.GetString("StageRestartRequired", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Старт.
        /// </summary>
        public static string Start {
            get {
                return ResourceManager.GetString("Start", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Режим работы пробоотборника.
        /// </summary>
        public static string TransferMode {
            get {
                return ResourceManager.GetString("TransferMode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Продолжить выполнение плана.
        /// </summary>
        public static string TroubleAction_ContinueSequence {
            get {
                return ResourceManager.GetString("TroubleAction_ContinueSequence", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Остановить выполнение плана.
        /// </summary>
        public static string TroubleAction_StopSequence {
            get {
                return ResourceManager.GetString("TroubleAction_StopSequence", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Флакон.
        /// </summary>
        public static string Vial {
            get {
                return ResourceManager.GetString("Vial", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Дождаться окончания текущего анализа.
        /// </summary>
        public static string WaitForCurrentAnalysisFinish {
            get {
                return ResourceManager.GetString("WaitForCurrentAnalysisFinish", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ожидание готовности.
        /// </summary>
        public static string WaitingForReady {
            get {
                return ResourceManager.GetString("WaitingForReady", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Перейти в режим ожидания.
        /// </summary>
        public static string WaitingStart {
            get {
                return ResourceManager.GetString("WaitingStart", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Перейти в Resting.
        /// </summary>
        public static string WaitingStop {
            get {
                return ResourceManager.GetString("WaitingStop", resourceCulture);
            }
        }
    }
}
