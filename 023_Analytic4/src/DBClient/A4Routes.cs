/*
 * Route names kept as string constants, lowercase and hyphen-separated, so callers share one
 * spelling for each server endpoint.
 */
namespace Analytic4.DBClient;

public static class A4Routes
{
    public const string Info = "info";
    public const string ProcessByMethod = "process-by-method";
    public const string CreateMethodBySample = "create-method-by-sample";
    public const string UpdateGradPoint = "update-grad-point";
    public const string RemoveGradPoint = "remove-grad-point";
    public const string CheckMethod = "check-method";
}
