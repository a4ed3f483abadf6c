/*
 * Pairs a guid with a cooperationResult string; both stay null unless assigned.
 */
using System.Xml.Serialization;

public class MachineInfo
{
    public MachineInfo() { }

    public MachineInfo(string guid, string cooperationResult)
    {
        this.guid = guid;
        this.cooperationResult = cooperationResult;
    }

    public string guid { get; set; }
    public string cooperationResult { get; set; }
}
