using Analytic4.Model.CodeGenerator;

namespace Analytic4.Model
{
    /// <summary>
    /// анализ одной инжекции
    /// </summary>
    public interface IA4InjectionData
    {
        /// <summary>
        /// id is nullable, so it can be absent.
        /// </summary>
        int? id { get; }

        /// <summary>
        /// Typed as Date in scripts, although it is a string here.
        /// </summary>
        [ScriptTypeAttr(ScriptTypes.Date)]
        string date { get; }

        A4Passport passport { get; }
        A4Channels channels { get; }
        A4Peaks peaks { get; }

        A4Components components { get; }

        /// <summary>
        /// флаг,  указывающий регистрируется ли инжекция в журнале
        /// </summary>
        bool? recording { get; }
        A4PanelInfo panel_info { get; }

        A4MSData msd_data { get; } 

        /// <summary>
        /// Untyped payload that the model does not interpret.
        /// </summary>
        object dmd_data { get;}

        A4InjectionExtra extra { get; }


    }
}
