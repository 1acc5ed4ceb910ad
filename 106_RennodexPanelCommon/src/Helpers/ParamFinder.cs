/*
 * Looks up a Param by ParamId through the function given to Init, and returns null until Init has
 * been called.
 */
namespace Rennodex.Panel.Common.Helpers;

public static class ParamFinder
{
    private static Func<ParamId, Param> _find;

    public static void Init(Func<ParamId, Param> find)
    {
        _find = find;
    }

    public static Param Find(ParamId paramId)
    {
        return _find?.Invoke(paramId);
    }
}
