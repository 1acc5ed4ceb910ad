/*
 * Small data shapes for request and response bodies; Empty stands for a body with no fields.
 */
namespace Analytic4.DBClient;

public class IdItem
{
    public int id { get; set; }
}

public class IdItemStr
{
    public string id { get; set; }
}

public class Empty
{
}

public class ProgramInfo
{
    public string program { get; set; }
    public string version { get; set; }
}
