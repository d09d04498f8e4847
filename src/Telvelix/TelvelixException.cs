/*
 * Defines an exception identified by a name, with shared instances for common error names. Message
 * returns the text fixed at construction rather than the base Exception message.
 */
using System;
using UnityEngine;

namespace Telvelix {
//==========================================================
// TelvelixException
//==========================================================
public class TelvelixException : Exception {
    /// <summary>
    /// These instances are built once, when the class initializes, so their messages are looked up
    /// only then.
    /// </summary>
    public static readonly TelvelixException ERR_NO_CONNECTION = new TelvelixException("ERR_NO_CONNECTION");

    public static TelvelixException ERR_FIFLE_NOT_FOUND		= new TelvelixException("ERR_FIFLE_NOT_FOUND");
    public static TelvelixException ERR_CONNECT_SERVER		= new TelvelixException("ERR_CONNECT_SERVER");

    private String m_Message;

    /// <summary>
    /// The message is looked up through TelvelixResource at construction time, with detail as the
    /// fallback text.
    /// </summary>
    public TelvelixException(String name, String detail) {
        Name = name;
        m_Message = TelvelixResource.Managers.GetString(name, detail);
    }

    public TelvelixException(String name) : this(name, name) { }

    /// <summary>
    /// A null e uses name as the detail; e is not kept as InnerException.
    /// </summary>
    public TelvelixException(String name, Exception e) : this(name, ((e != null) ? e.Message : name)) { }

    public String Name { get; private set; }
    public override String Message { get { return m_Message; } }
}
}
