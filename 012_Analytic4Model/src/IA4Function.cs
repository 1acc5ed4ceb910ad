/*
 * A function whose function_type is tagged to take FunctionType values such as polynomial.
 */
using Analytic4.Model.CodeGenerator;

namespace Analytic4.Model
{
    public interface IA4Function
    {
        [ScriptTypeAttr(ScriptTypes.FunctionType)]
        string function_type { get; }
        A4Extra extra { get; set; }
    }
}
