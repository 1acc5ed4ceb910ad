namespace Analytic4.DBClient;

public static class A4S_ResponseErrorType
{
    //
    // Summary:
    //     No error present
    public const string none = "none";

    //
    // Summary:
    //     Wrong alg params for request
    public const string paramsError = "paramsError";

    //
    // Summary:
    //     Wrong alg params for alg
    public const string processAlgError = "processAlgError";

    //
    // Summary:
    //     Any error associated with process algorithm code
    public const string processError = "processError";

    //
    // Summary:
    //     Any error associated with input or output data
    public const string apiError = "apiError";

    //
    // Summary:
    //     Any other reason
    public const string unknownError = "unknownError";
}
