/*
 * Wraps one boolean Result, false unless set.
 */
using System.Xml.Serialization;

public class PingResult
{
    public PingResult() { }
    public PingResult(bool bResult) 
    { 
       Result = bResult;
    }

    public bool Result { get; set; }
}
