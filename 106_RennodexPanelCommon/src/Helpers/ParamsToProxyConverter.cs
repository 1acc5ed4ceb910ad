/*
 * Forwards conversions between Param arrays and proxy object arrays to two settable delegates.
 * Unlike the other helpers here, a call throws NullReferenceException if its delegate is unset.
 */
namespace Rennodex.Panel.Common.Helpers;

public static class ParamsToProxyConverter
{
    public static Func<Param[], object[]> ToProxyConverter { get; set; }

    public static Action<object[], Param[]> ToParamsConverter { get; set; }

    public static object[] ToProxy(Param[] @params)
    {
        return ToProxyConverter.Invoke(@params);
    }

    public static void ToParams(object[] proxy, Param[] @params)
    {
        ToParamsConverter.Invoke(proxy, @params);
    }
}
