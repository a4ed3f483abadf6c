/*
 * Wraps one sessionId string, null unless given to the constructor.
 */
using System.Xml.Serialization;

public class SessionID
{
    public SessionID() { }
    public SessionID(string sid) { sessionId = sid; }
    public string sessionId { get; set; }
}
