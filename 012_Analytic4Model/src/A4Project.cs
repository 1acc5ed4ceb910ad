namespace Analytic4.Model
{
    /// <summary>
    /// Analytic 4 project: the server lists projects by id and creates them by name.
    /// </summary>
    public class A4Project : IIdItem
    {
        public string id { get; set; }

        public string name { get; set; }
    }
}
