/*
 * Wraps one unsigned result, 0 unless given to the constructor.
 */
using System.Xml.Serialization;

public class TestALertResult
{
    public TestALertResult() { }
    public TestALertResult(uint iResult) 
    { 
       result = iResult;
    }

    public uint result { get; set; }
}
