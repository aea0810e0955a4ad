using System;

namespace SelveNor
{

    #region T_ValueSet<T> Struct

    /// <summary>
    /// Represents set value with status.
    /// </summary>
    /// <typeparam name="T">Type of value.</typeparam>
    public struct ValueSet<T> : IHasValue, IHasSourceInfo
    {

        /// <summary>
        /// Gets or sets value.
        /// </summary>
        public T Value
        {
            get;
            set;
        }

        /// <summary>
        /// Gets a value indicating whether value has been set.
        /// </summary>
        public bool HasValue
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets object to identify context.
        /// </summary>
        public object SourceInfo
        {
            get;
            private set;
        }

        /// <summary>
        /// Initializes a new instance of the ValueSet class.
        /// </summary>
        /// <param name="value">Value to set.</param>
        /// <param name="sourceInfo">Object to identify value context.</param>
        public ValueSet(T value, object sourceInfo) : this()
        {
            // Only this constructor sets HasValue, so default(ValueSet<T>) always reports no
            // value.
            HasValue = true;
            Value = value;
            SourceInfo = sourceInfo;
        }

        /// <summary>
        /// Returns string representation of T.
        /// </summary>
        public override string ToString()
        {
            if (!HasValue)
                return "(no value)";

            return Value != null ? Value.ToString() : "(null)";
        }

        /// <summary>
        /// Retrives value of default value if there is no set value.
        /// </summary>
        /// <param name="defaultValue"></param>
        /// <returns>Value set or default value.</returns>
        public T GetValueOrDefault(T defaultValue)
        {
            if (!HasValue)
                return defaultValue;
            return Value;
        }

        object IHasValue.Value
        {
            get { return Value; }
        }
    }

    #endregion T_ValueSet<T> Struct

}
