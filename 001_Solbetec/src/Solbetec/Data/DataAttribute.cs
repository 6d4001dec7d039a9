/*
 * Holds one named value of a DataNode, together with a baseline value (oldValue) and a State
 * saying what a save must do with it. changeValue is the editing path that keeps the state
 * consistent. It compares values through CDataHelpers.objectValuesEquals, moves stored attributes
 * between _UNMODIFIED and _MODIFIED, and turns _TEMP ones into _NEW. Every constructor funnels
 * into the six-argument one, which gives value and oldValue the same object and adds the attribute
 * to its node's entries only when asked.
 */
using System;

namespace Solbetec.Data
{
    public class DataAttribute : IDataAttribute
    {
        /// <summary>
        /// The filter helpers in CDataHelpers set _DEFAULT and _DELETE on these states.
        /// </summary>
        public enum State
        {
            _UNMODIFIED,
            _MODIFIED,
            _NEW,
            _DELETE, // When the entry already exists in the live system
            _TEMP,  // Never will be saved to the live system
            /// <summary>
            /// changeValue never changes this state, even when it replaces the value.
            /// </summary>
            _DEFAULT
        }

        public enum DataType
        {
            /// <summary>
            /// Numbering starts at 1, so an unset field (0) matches no member.
            /// </summary>
            _INT32 = 1,
            _UINT32,
            _STRING,
            _BINARY
        }

        private string _name;
        private object _value;
        private object _oldValue;
        private State _state;
        private DataType _dataType;
        private uint _flags;

        /// <summary>
        /// Null when built through the name/value constructors; DataNode.addEntry fills it in
        /// later.
        /// </summary>
        public DataNode containingDataNode;
        public object _newValue;

        #region IDataAttribute Members

        public string name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }

        public object value
        {
            get
            {
                return _value;
            }
            set
            {
                _value = value;
            }
        }

        public object oldValue
        {
            get
            {
                return _oldValue;
            }
            set
            {
                _oldValue = value;
            }
        }

        public State state
        {
            get
            {
                return _state;
            }
            set
            {
                _state = value;
            }
        }

        public DataType dataType
        {
            get
            {
                return _dataType;
            }
            set
            {
                _dataType = value;
            }
        }

        public uint Flags
        {
            get
            {
                return _flags;
            }
            set
            {
                _flags = value;
            }
        }

        /// <summary>
        /// An equal value returns early, even for _DELETE. Example: an _UNMODIFIED attribute with
        /// oldValue 5 set to 7 becomes _MODIFIED, and setting it back to 5 returns it to
        /// _UNMODIFIED.
        /// </summary>
        public void changeValue(object newValue)
        {
            if (CDataHelpers.objectValuesEquals(newValue, value))
            {
                return; // no changes
            }

            _value = newValue;

            // A _DELETE attribute given a different value comes back as _MODIFIED, or as
            // _UNMODIFIED if the value matches oldValue.
            if (state == State._DELETE || state == State._UNMODIFIED || state == State._MODIFIED)
            {
                if (CDataHelpers.objectValuesEquals(oldValue, value))
                {
                    state = State._UNMODIFIED;
                }
                else
                {
                    state = State._MODIFIED;
                }
            }
            else
            {
                if (state == State._TEMP || state == State._NEW)
                {
                    state = State._NEW;
                    // For unsaved attributes the baseline follows the value, so resetValue can't
                    // go back past the latest change.
                    oldValue = value;
                }
            }
        }

        /// <summary>
        /// Goes through changeValue, so a _MODIFIED attribute returns to _UNMODIFIED.
        /// </summary>
        public void resetValue()
        {
            this.changeValue(oldValue);
        }
        #endregion

        public DataAttribute(string name, object value)
            : this(null, name, value)
        {

        }

        public DataAttribute(string name, object value, State state)
            : this(null, name, value, state)
        {

        }

        /// <summary>
        /// The same object goes into value and oldValue, so the attribute starts unchanged. With
        /// AddToDN set, dnContainer must not be null.
        /// </summary>
        public DataAttribute(DataNode dnContainer, string name, object value, State state, uint flags, bool AddToDN)
        {
            this.containingDataNode = dnContainer;
            this.name = name;
            this.oldValue = value;
            this.value = value;
            this.state = state;
            this.Flags = flags;
            if (AddToDN)
            {
                dnContainer.entries.Add(this);
            }
        }


        /// <summary>
        /// Constructors without an explicit state create _TEMP attributes that are not added to the
        /// node.
        /// </summary>
        public DataAttribute(DataNode dnContainer, string name, object value, uint flags)
            : this(dnContainer, name, value, State._TEMP, flags, false)
        {
        }


        public DataAttribute(DataNode dnContainer, string name, object value)
            : this(dnContainer, name, value, State._TEMP, 0, false)
        {

        }

        public DataAttribute(DataNode dnContainer, string name, object value, State state)
            : this(dnContainer, name, value, state, 0, false)
        {
        }

        public DataAttribute(DataNode dnContainer, string name, object value, State state, uint flags)
            : this(dnContainer, name, value, state, flags, false)
        {
        }

        public DataAttribute(DataNode dnContainer, string name, object value, State state, bool AddToDN)
            : this(dnContainer, name, value, state, 0, AddToDN)
        {
        }

        /// <summary>
        /// Calls ToString on both value and oldValue, so neither may be null.
        /// </summary>
        public override string ToString()
        {
            return name + "=" + value.ToString() + " old:" + oldValue.ToString();
        }

    }
}
