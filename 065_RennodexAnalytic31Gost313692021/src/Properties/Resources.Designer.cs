namespace Rennodex.Analytic31.Gost31369_2021.Properties {
    /// <summary>
    ///   Класс ресурса со строгой типизацией для поиска локализованных строк и т.д.
    /// </summary>
    // Этот класс создан автоматически классом StronglyTypedResourceBuilder
    // с помощью такого средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл .ResX, а затем перезапустите ResGen
    // с параметром /str или перестройте свой проект VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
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
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Rennodex.Analytic31.Gost31369_2021.Properties.Resources", typeof(Resources).Assembly);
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
        ///   Поиск локализованной строки, похожей на Приложение Г (обязательное).\r\n\r\nТЕРМИНЫ И ОПРЕДЕЛЕНИЯ.\r\nГОСТ 31369-2021. Национальный стандарт Российской Федерации. Природный газ. Расчёт теплоты сгорания, относительной плотности и числа Воббе на основе компонентного состава. [остальной текст не уместился]&quot;;.
        /// </summary>
        public static string Gost31369_2021 {
            get {
                return ResourceManager.GetString("Gost31369_2021", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Поиск локализованной строки, похожей на Параметры расчета дополнительных см. &quot;a, &quot;b, &quot;b, &quot;c, &quot;b, &quot;d, &quot;b, &quot;e.
        /// </summary>
        public static string Gost31369AdditionalCalcs {
            get {
                return ResourceManager.GetString("Gost31369AdditionalCalcs", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Поиск локализованной строки, похожей на Калорийность.
        /// </summary>
        public static string Gost31369AdditionalCalcs_Calorie {
            get {
                return ResourceManager.GetString("Gost31369AdditionalCalcs_Calorie", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Поиск локализованной строки, похожей на Англ. теплота.
        /// </summary>
        public static string Gost31369AdditionalCalcs_English {
            get {
                return ResourceManager.GetString("Gost31369AdditionalCalcs_English", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Поиск локализованной строки, похожей на Квт/час.
        /// </summary>
        public static string Gost31369AdditionalCalcs_Kwh {
            get {
                return ResourceManager.GetString("Gost31369AdditionalCalcs_Kwh", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Поиск локализованной строки, похожей на Расчёт не проводить.
        /// </summary>
        public static string Gost31369AdditionalCalcs_None {
            get {
                return ResourceManager.GetString("Gost31369AdditionalCalcs_None", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Поиск локализованной строки, похожей на Окно &quot;Коррекция O2/N2&quot;.
        /// </summary>
        public static string Gost31369AirCorrection {
            get {
                return ResourceManager.GetString("Gost31369AirCorrection", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Поиск локализованной строки, похожей на Расчёт выполнялся со скорректированными атмосферными газами по формуле Тейлора. В колонке содержится суммарная концентрация O2 и N2..
        /// </summary>
        public static string Gost31369AirCorrection_ColumnDivideO2N2 {
            get {
                return ResourceManager.GetString("Gost31369AirCorrection_ColumnDivideO2N2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Поиск локализованной строки, похожей на Расчёт выполнялся со скорректированными атмосферными газами по формуле Тейлора. В колонке содержится сроваренный O2 от таблицы.
        /// </summary>
        public static string Gost31369AirCorrection_ColumnNotDivideO2N2 {
            get {
                return ResourceManager.GetString("Gost31369AirCorrection_ColumnNotDivideO2N2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Поиск локализованной строки, похожей на Расчёт выполняется по формуле Рейли. 
        ///В колонке содержится O2 от таблицы..
        /// </summary>
        public static string Gost31369AirCorrection_NoCorrection {
            get {
                return ResourceManager.GetString("Gost31369AirCorrection_NoCorrection", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Поиск локализованной строки, похожей на Расчет неопределённости.
        /// </summary>
        public static string Gost31369CalcMethod {
            get {
                return ResourceManager.GetString("Gost31369CalcMethod", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Поиск локализованной строки, похожей на Усреднение результатов расчетов (метод нормирования).
        /// </summary>
        public static string Gost31369CalcMethod_Average {
            get {
                return ResourceManager.GetString("Gost31369CalcMethod_Average", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Поиск локализованной строки, похожей на Отдельные расчеты (метод Монте-Карло).
        /// </summary>
        public static string Gost31369CalcMethod_Individual {
            get {
                return ResourceManager.GetString("Gost31369CalcMethod_Individual", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Поиск локализованной строки, похожей на ккал/кг.
        /// </summary>
        public static string Gost31369CombustionHeatMassCalorie {
            get {
                return ResourceManager.GetString("Gost31369CombustionHeatMassCalorie", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Поиск локализованной строки, похожей на BTU/lb.
        /// </summary>
        public static string Gost31369CombustionHeatMassEng {
            get {
                return ResourceManager.GetString("Gost31369CombustionHeatMassEng", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Поиск локализованной строки, похожей на кВт·ч/кг.
        /// </summary>
        public static string Gost31369CombustionHeatMassKwh {
            get {
                return ResourceManager.GetString("Gost31369CombustionHeatMassKwh", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Поиск локализованной строки, похожей на МДж/кг.
        /// </summary>
        public static string Gost31369CombustionHeatMassSi {
            get {
                return ResourceManager.GetString("Gost31369CombustionHeatMassSi", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Поиск локализованной строки, похожей на ккал/моль.
        /// </summary>
        public static string Gost31369CombustionHeatMolarCalorie {
            get {
                return ResourceManager.GetString("Gost31369CombustionHeatMolarCalorie", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Поиск локализованной строки, похожей на BTU/lbmol.
        /// </summary>
        public static string Gost31369CombustionHeatMolarEng {
            get {
                return ResourceManager.GetString("Gost31369CombustionHeatMolarEng", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Поиск локализованной строки, похожей на кВт·ч/моль.
        /// </summary>
        public static string Gost31369CombustionHeatMolarKwh {
            get {
                return ResourceManager.GetString("Gost31369CombustionHeatMolarKwh", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Поиск локализованной строки, похожей на кДж/моль.
        /// </summary>
        public static string Gost31369CombustionHeatMolarSi {
            get {
                return ResourceManager.GetString("Gost31369CombustionHeatMolarSi", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Поиск локализованной строки, похожей на ккал/м³.
        /// </summary>
        public static string Gost31369CombustionHeatVolumeCalorie {
            get {
                return ResourceManager.GetString("Gost31369CombustionHeatVolumeCalorie", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Поиск локализованной строки, похожей на BTU/ft³.
        /// </summary>
        public static string Gost31369CombustionHeatVolumeEng {
            get {
                return ResourceManager.GetString("Gost31369CombustionHeatVolumeEng", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Поиск локализованной строки, похожей на кВт·ч/м³.
        /// </summary>
        public static string Gost31369CombustionHeatVolumeKwh {
            get {
                return ResourceManager.GetString("Gost31369CombustionHeatVolumeKwh", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Поиск локализованной строки, похожей на МДж/м³.
        /// </summary>
        public static string Gost31369CombustionHeatVolumeSi {
            get {
                return ResourceManager.GetString("Gost31369CombustionHeatVolumeSi", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Поиск локализованной строки, похожей на C (0 °C).
        /// </summary>
        public static string Gost31369CombustionTemperature_C0 {
            get {
                return ResourceManager.GetString("Gost31369CombustionTemperature_C0", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Поиск локализованной строки, похожей на C (15 °C).
        /// </summary>
        public static string Gost31369CombustionTemperature_C15 {
            get {
                return ResourceManager.GetString("Gost31369CombustionTemperature_C15", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Поиск локализованной строки, похожей на C (20 °C).
        /// </summary>
        public static string Gost31369CombustionTemperature_C20 {
            get {
                return ResourceManager.GetString("Gost31369CombustionTemperature_C20", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Поиск локализованной строки, похожей на C (25 °C).
        /// </summary>
        public static string Gost31369CombustionTemperature_C25 {
            get {
                return ResourceManager.GetString("Gost31369CombustionTemperature_C25", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Поиск локализованной строки, похожей на F (60 °F).
        /// </summary>
        public static string Gost31369CombustionTemperature_F60 {
            get {
                return ResourceManager.GetString("Gost31369CombustionTemperature_F60", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Поиск локализованной строки, похожей на Расчёт выполняется с предварительно нормированными значениями относительных концентраций компонентов газовой смеси. 
        ///Нормированные значения относительных концентраций компонентов газовой смеси рассчитываются на основе результатов измерений, указанных в ГСО 24 – 2024.
        ///На предварительно нормированные значения относительных концентраций компонентов газовой смеси не выполняется дополнительное нормирование при расчете значений показателей состава газа по ГОСТ 31369-2 [остальной текст не уместился]&quot;;.
        /// </summary>
        public static string Gost31369CommonConcentrations {
            get {
                return ResourceManager.GetString("Gost31369CommonConcentrations", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Поиск локализованной строки, похожей на Фактор сжимаемости при абс. давлении (кРа){0}.
        /// </summary>
        public static string Gost31369CompressFactor {
            get {
                return ResourceManager.GetString("Gost31369CompressFactor", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Поиск локализованной строки, похожей на Не загружена база данных компонентов для расчёта фактора сжимаемости с полем AGAType равным {0}.
        /// </summary>
        public static string Gost31369CompressFactorError {
            get {
                return ResourceManager.GetString("Gost31369CompressFactorError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Поиск локализованной строки, похожей на Σж &lt; Xmin .
        /// </summary>
        public static string Gost31369ConcLessMin {
            get {
                return ResourceManager.GetString("Gost31369ConcLessMin", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Поиск локализованной строки, похожей на Сумма нормированных концентраций компонентов ГСО смеси (1 - Σж) меньше минимального предела Xmin: «Газовоздушная смесь». Проверьте наличие компонентов O2 и N2 в таблице..
        /// </summary>
        public static string Gost31369ConcLessMinExist {
            get {
                return ResourceManager.GetString("Gost31369ConcLessMinExist", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Поиск локализованной строки, похожей на Матрица коэффициентов корреляции.
        /// </summary>
        public static string Gost31369CorrelationMatrix {
            get {
                return ResourceManager.GetString("Gost31369CorrelationMatrix", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Поиск локализованной строки, похожей на Рассчитать.
        /// </summary>
        public static string Gost31369CorrelationMatrix_Calculate {
            get {
                return ResourceManager.GetString("Gost31369CorrelationMatrix_Calculate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Поиск локализованной строки, похожей на Единичная матрица.
        /// </summary>
        public static string Gost31369CorrelationMatrix_Single {
            get {
                return ResourceManager.GetString("Gost31369CorrelationMatrix_Single", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Поиск локализованной строки, похожей на Абсолютная плотность (при {0]°С), {1}.
        /// </summary>
        public static string Gost31369DensityAbs {
            get {
                return ResourceManager.GetString("Gost31369DensityAbs", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Поиск локализованной строки, похожей на Абсолютная плотность (при {0}°С), {1}.
        /// </summary>
        public static string Gost31369DensityAbs21 {
            get {
                return ResourceManager.GetString("Gost31369DensityAbs21", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Поиск локализованной строки, похожей на lb/ft³.
        /// </summary>
        public static string Gost31369DensityAbsEng {
            get {
                return ResourceManager.GetString("Gost31369DensityAbsEng", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Поиск локализованной строки, похожей на кг/м³.
        /// </summary>
        public static string Gost31369DensityAbsSi {
            get {
                return ResourceManager.GetString("Gost31369DensityAbsSi", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Поиск локализованной строки, похожей на Относительная плотность (по воздуху).
        /// </summary>
        public static string Gost31369DensityRel {
            get {
                return ResourceManager.GetString("Gost31369DensityRel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Поиск локализованной строки, похожей на Единица измерения энергии.
        /// </summary>
        public static string Gost31369Energy {
            get {
                return ResourceManager.GetString("Gost31369Energy", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Поиск локализованной строки, похожей на ккал.
        /// </summary>
        public static string Gost31369EnergyCalorie {
            get {
                return ResourceManager.GetString("Gost31369EnergyCalorie", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Поиск локализованной строки, похожей на ватт-час.
        /// </summary>
        public static string Gost31369EnergyCalorieWattHour {
            get {
                return ResourceManager.GetString("Gost31369EnergyCalorieWattHour", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Поиск локализованной строки, похожей на МДж.
        /// </summary>
        public static string Gost31369EnergyJoule {
            get {
                return ResourceManager.GetString("Gost31369EnergyJoule", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Поиск локализованной строки, похожей на реального газа при стандартных условиях 20°С и {0}±{1} кПа.
        /// </summary>
        public static string Gost31369GasResult {
            get {
                return ResourceManager.GetString("Gost31369GasResult", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Поиск локализованной строки, похожей на Высшая массовая теплота сгорания, {0}.
        /// </summary>
        public static string Gost31369HighCombustionHeatMass {
            get {
                return ResourceManager.GetString("Gost31369HighCombustionHeatMass", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Поиск локализованной строки, похожей на (расчет по ГОСТ 31369-2008, Высшая объемная теплота сгорания, {0}).
        /// </summary>
        public static string Gost31369HighCombustionHeatMass21 {
            get {
                return ResourceManager.GetString("Gost31369HighCombustionHeatMass21", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Поиск локализованной строки, похожей на Высшая молярная теплота сгорания, {0}.
        /// </summary>
        public static string Gost31369HighCombustionHeatMolar {
            get {
                return ResourceManager.GetString("Gost31369HighCombustionHeatMolar", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Поиск локализованной строки, похожей на (расчет по ГОСТ 31369-2008, Высшая молярная теплота сгорания, {0}).
        /// </summary>
        public static string Gost31369HighCombustionHeatMolar21 {
            get {
                return ResourceManager.GetString("Gost31369HighCombustionHeatMolar21", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Поиск локализованной строки, похожей на Высшая объемная теплота сгорания, {0}.
        /// </summary>
        public static string Gost31369HighCombustionHeatVolume {
            get {
                return ResourceManager.GetString("Gost31369HighCombustionHeatVolume", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Поиск локализованной строки, похожей на (расчет по ГОСТ 31369-2008, Высшая объемная теплота сгорания, {0}).
        /// </summary>
        public static string Gost31369HighCombustionHeatVolume21 {
            get {
                return ResourceManager.GetString("Gost31369HighCombustionHeatVolume21", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Поиск локализованной строки, похожей на (расчет по ГОСТ 31369-2008, Число Воббе по высшей удельной объемной теплоте сгорания, {0}).
        /// </summary>
        public static string Gost31369HighWobbe21 {
            get {
                return ResourceManager.GetString("Gost31369HighWobbe21", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Поиск локализованной строки, похожей на Моделируемой смеси холодного сгорания идеального газа при стандартных условиях с температурой {0} °С и абсолютным давлением {1} кПа.
        /// </summary>
        public static string Gost31369IdealGasResult {
            get {
                return ResourceManager.GetString("Gost31369IdealGasResult", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Поиск локализованной строки, похожей на Низшая массовая теплота сгорания, {0}.
        /// </summary>
        public static string Gost31369LowCombustionHeatMass {
            get {
                return ResourceManager.GetString("Gost31369LowCombustionHeatMass", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Поиск локализованной строки, похожей на (расчет по ГОСТ 31369-2008, Низшая объемная теплота сгорания, {0}).
        /// </summary>
        public static string Gost31369LowCombustionHeatMass21 {
            get {
                return ResourceManager.GetString("Gost31369LowCombustionHeatMass21", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Поиск локализованной строки, похожей на Низшая молярная теплота сгорания, {0}.
        /// </summary>
        public static string Gost31369LowCombustionHeatMolar {
            get {
                return ResourceManager.GetString("Gost31369LowCombustionHeatMolar", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Поиск локализованной строки, похожей на (расчет по ГОСТ 31369-2008, Низшая молярная теплота сгорания, {0}).
        /// </summary>
        public static string Gost31369LowCombustionHeatMolar21 {
            get {
                return ResourceManager.GetString("Gost31369LowCombustionHeatMolar21", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Поиск локализованной строки, похожей на Низшая объемная теплота сгорания, {0}.
        /// </summary>
        public static string Gost31369LowCombustionHeatVolume {
            get {
                return ResourceManager.GetString("Gost31369LowCombustionHeatVolume", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Поиск локализованной строки, похожей на (расчет по ГОСТ 31369-2008, Низшая объемная теплота сгорания, {0}).
        /// </summary>
        public static string Gost31369LowCombustionHeatVolume21 {
            get {
                return ResourceManager.GetString("Gost31369LowCombustionHeatVolume21", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Поиск локализованной строки, похожей на (расчет по ГОСТ 31369-2008, Число Воббе по низшей удельной объемной теплоте сгорания, {0}).
        /// </summary>
        public static string Gost31369LowWobbe21 {
            get {
                return ResourceManager.GetString("Gost31369LowWobbe21", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Поиск локализованной строки, похожей на При 0 °C&quot;;.
        /// </summary>
        public static string Gost31369MeasurementTemperature_C0 {
            get {
                return ResourceManager.GetString("Gost31369MeasurementTemperature_C0", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Поиск локализованной строки, похожей на При 15 °C&quot;;.
        /// </summary>
        public static string Gost31369MeasurementTemperature_C15 {
            get {
                return ResourceManager.GetString("Gost31369MeasurementTemperature_C15", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Поиск локализованной строки, похожей на При 20 °C&quot;;.
        /// </summary>
        public static string Gost31369MeasurementTemperature_C20 {
            get {
                return ResourceManager.GetString("Gost31369MeasurementTemperature_C20", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Поиск локализованной строки, похожей на При 60 °F&quot;;.
        /// </summary>
        public static string Gost31369MeasurementTemperature_F60 {
            get {
                return ResourceManager.GetString("Gost31369MeasurementTemperature_F60", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Поиск локализованной строки, похожей на Молярная масса смеси.
        /// </summary>
        public static string Gost31369MolarMass {
            get {
                return ResourceManager.GetString("Gost31369MolarMass", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Поиск локализованной строки, похожей на lb/lbmol.
        /// </summary>
        public static string Gost31369MolarMassEng {
            get {
                return ResourceManager.GetString("Gost31369MolarMassEng", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Поиск локализованной строки, похожей на г/моль.
        /// </summary>
        public static string Gost31369MolarMassSi {
            get {
                return ResourceManager.GetString("Gost31369MolarMassSi", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Поиск локализованной строки, похожей на Вариант округления результатов расчетов.
        /// </summary>
        public static string Gost31369ParamsRounding {
            get {
                return ResourceManager.GetString("Gost31369ParamsRounding", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Поиск локализованной строки, похожей на По предоставленным данным.
        /// </summary>
        public static string Gost31369ParamsRounding_ByGost {
            get {
                return ResourceManager.GetString("Gost31369ParamsRounding_ByGost", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Поиск локализованной строки, похожей на По неопределённости.
        /// </summary>
        public static string Gost31369ParamsRounding_ByUncert {
            get {
                return ResourceManager.GetString("Gost31369ParamsRounding_ByUncert", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Поиск локализованной строки, похожей на Смеси реального газа при стандартных условиях {0}±{1} кПа.
        /// </summary>
        public static string Gost31369RealGasResult {
            get {
                return ResourceManager.GetString("Gost31369RealGasResult", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Поиск локализованной строки, похожей на Повторяемость r (доверительная вероятность 0,95, k=2), %.
        /// </summary>
        public static string Gost31369Repeatability {
            get {
                return ResourceManager.GetString("Gost31369Repeatability", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Поиск локализованной строки, похожей на Вывод дополнительной информации для расчета молярной массы и высших теплот сгорания..
        /// </summary>
        public static string Gost31369ShowIdealGasParams {
            get {
                return ResourceManager.GetString("Gost31369ShowIdealGasParams", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Поиск локализованной строки, похожей на Абсолютное давление, кПа.
        /// </summary>
        public static string Gost31369StandardPressure {
            get {
                return ResourceManager.GetString("Gost31369StandardPressure", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Поиск локализованной строки, похожей на Абсолютная неопределённость {0}, {1}.
        /// </summary>
        public static string Gost31369UncertaintyAbs {
            get {
                return ResourceManager.GetString("Gost31369UncertaintyAbs", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Поиск локализованной строки, похожей на (расчет по ГОСТ 31369-2008, Абсолютная неопределённость {0}, {1}).
        /// </summary>
        public static string Gost31369UncertaintyAbs21 {
            get {
                return ResourceManager.GetString("Gost31369UncertaintyAbs21", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Поиск локализованной строки, похожей на Неопределённость вычислена для ближайшего предела по max молекулярному весу.
        /// </summary>
        public static string Gost31369UncertaintyOutOfRange {
            get {
                return ResourceManager.GetString("Gost31369UncertaintyOutOfRange", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Поиск локализованной строки, похожей на Неопределённость вычислена для ближайшего предела приближением..
        /// </summary>
        public static string Gost31369UncertaintyOutOfRange_Approximation {
            get {
                return ResourceManager.GetString("Gost31369UncertaintyOutOfRange_Approximation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Поиск локализованной строки, похожей на Неопределённость вычислена для ближайшего предела..
        /// </summary>
        public static string Gost31369UncertaintyOutOfRange_ClosestLimit {
            get {
                return ResourceManager.GetString("Gost31369UncertaintyOutOfRange_ClosestLimit", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Поиск локализованной строки, похожей на Относительная неопределённость, %.
        /// </summary>
        public static string Gost31369UncertaintyRel {
            get {
                return ResourceManager.GetString("Gost31369UncertaintyRel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Поиск локализованной строки, похожей на По данным пиков..
        /// </summary>
        public static string Gost31369UseRoundedData {
            get {
                return ResourceManager.GetString("Gost31369UseRoundedData", resourceCulture);
            }
        }
        
        public static string Gost31369Wobbe {
            get {
                return ResourceManager.GetString("Gost31369Wobbe", resourceCulture);
            }
        }
    }
}
