using System;

namespace Solbetec.Data
{
    /// <summary>
    /// This interface is implemented by DataAttribute and 
    /// is used as Type in LDAP Enumeration Methods.
    /// </summary>
    public interface IDataAttribute
    {
        /// <summary>
        /// The name of this Attribute.
        /// Read and Write.
        /// </summary>
        string name { get; set; }
        /// <summary>
        /// The current value of this Attribute.
        /// Read and Write.
        /// </summary>
        object value { get; set; }
        /// <summary>
        /// The old (loaded) value of this Attribute.
        /// Read and Write.
        /// </summary>
        object oldValue { get; set; }
        /// <summary>
        /// The state of this attribute.
        /// Read and Write.
        /// </summary>
        DataAttribute.State state { get; set; }
        /// <summary>
        /// The data Type of the value held by this attribute.
        /// Read and Write.
        /// </summary>
        DataAttribute.DataType dataType { get; set; }
        /// <summary>
        /// Evaluated by ActiveDirectory Provider.
        /// Read and Write.
        /// </summary>
        UInt32 Flags { get; set; }
    }
}
