/*
 * Implements IDataAttribute only as a stub. The constructor throws at once, and every getter and
 * setter throws as well, so no usable instance can exist. It reuses DataAttribute's State and
 * DataType enums and adds two read-only properties of its own: isValueSetInActiveConfig and
 * ActiveConfigDepth.
 */
using System;

namespace Solbetec.Data
{
    public class MultiConfigDataAttribute : IDataAttribute
    {
        /// <summary>
        /// Any new MultiConfigDataAttribute() fails with this message before a member can be
        /// reached.
        /// </summary>
        public MultiConfigDataAttribute()
        {
            throw new Exception("MultiConfigDataAttributes aren't activated");
        }

        #region IDataAttribute Members

        /// <summary>
        /// Read-only with no setter; its getter throws.
        /// </summary>
        public bool isValueSetInActiveConfig
        {
            get { throw new Exception("The method or operation is not implemented."); }
        }

        /// <summary>
        /// Read-only like isValueSetInActiveConfig; reading it throws.
        /// </summary>
        public int ActiveConfigDepth
        {
            get { throw new Exception("The method or operation is not implemented."); }
        }

        #region IDataAttribute Members

        /// <summary>
        /// Each member from here to the end of the region throws on get and on set, so casting to
        /// IDataAttribute gives no working access either.
        /// </summary>
        public string name
        {
            get
            {
                throw new Exception("The method or operation is not implemented.");
            }
            set
            {
                throw new Exception("The method or operation is not implemented.");
            }
        }

        public object value
        {
            get
            {
                throw new Exception("The method or operation is not implemented.");
            }
            set
            {
                throw new Exception("The method or operation is not implemented.");
            }
        }

        public object oldValue
        {
            get
            {
                throw new Exception("The method or operation is not implemented.");
            }
            set
            {
                throw new Exception("The method or operation is not implemented.");
            }
        }

        public DataAttribute.State state
        {
            get
            {
                throw new Exception("The method or operation is not implemented.");
            }
            set
            {
                throw new Exception("The method or operation is not implemented.");
            }
        }

        public DataAttribute.DataType dataType
        {
            get
            {
                throw new Exception("The method or operation is not implemented.");
            }
            set
            {
                throw new Exception("The method or operation is not implemented.");
            }
        }

        public uint Flags
        {
            get
            {
                throw new Exception("The method or operation is not implemented.");
            }
            set
            {
                throw new Exception("The method or operation is not implemented.");
            }
        }

        #endregion

        #endregion
    }
}
