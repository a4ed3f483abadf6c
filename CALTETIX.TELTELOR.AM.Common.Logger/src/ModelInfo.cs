/*
 * Carries a model, nCode and serial number as strings, set by the three-argument constructor or
 * left null.
 */
using System.Xml.Serialization;

public class ModelInfo
{
    public ModelInfo() { }

    public ModelInfo(string model, string nCode, string serialNumber)
    {
        this.model = model;
        this.nCode = nCode;
        this.serialNumber = serialNumber;
    }

    public string model { get; set; }
    public string nCode { get; set; }
    public string serialNumber { get; set; }
}
