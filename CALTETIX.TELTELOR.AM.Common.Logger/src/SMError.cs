/*
 * Pairs an unsigned errorCode with an errorMessage; the parameterless constructor leaves code 0
 * and message null.
 */
using System.Xml.Serialization;

public class SMError
{
    public SMError() { }
    public SMError(uint errCode, string errorMessage) 
    { 
        errorCode = errCode;
        this.errorMessage = errorMessage;
    }

    public uint errorCode { get; set; }
    public string errorMessage { get; set; }
}
