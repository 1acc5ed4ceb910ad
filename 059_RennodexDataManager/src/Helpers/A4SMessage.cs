/*
 * Message shapes tagged by type. The calc message sets "calc-executed", the value CalcListener
 * requires before it raises its event.
 */
namespace Rennodex.DataManager.Helpers;

public abstract class A4SMessage
{
    protected A4SMessage(string type)
    {
        this.type = type;
    }

    public string type { get; set; }
}

public class A4SCalcMessage : A4SMessage
{
    public A4SCalcMessage() : base("calc-executed")
    {
    }

    public A4SCalcMessage(string projId, int id) : this()
    {
        this.projId = projId;
        this.id = id;
    }

    public string projId { get; set; } = string.Empty;
    public int id { get; set; }
    public bool isDataPack { get; set; } = true;
    /// <summary>
    /// Nullable, so an absent value stays distinct from false.
    /// </summary>
    public bool? report { get; set; }
    public string reportPath { get; set; }
}
