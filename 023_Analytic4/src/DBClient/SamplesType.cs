/*
 * Enum with two members, y then x, numbered 0 and 1.
 */
namespace Analytic4.DBClient;

public enum SamplesType
{
    y,
    x
}
