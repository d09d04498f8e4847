
/*
 * Typed table columns that pair a lowercased name with a value and output it in two ways. ToSql
 * writes the key, a glue string chosen by the caller and an SQL literal. Read and Write move the
 * value to or from a JSONObject under the same key, and Read falls back to the constructor's
 * default when the entry is missing or cannot be read.
 */
namespace Telvelix.Data
{
    /** A column defined in table. */
    public abstract class TelvelixColumn<T> : KeyValue<string, T>
    {

        /**
         * New TelvelixColumn
         * <param name="name">The column name</param>
         * <param name="defaultValue">Default value</param>
         */
        public TelvelixColumn(string name, T defaultValue) : base(name.ToLower(), defaultValue)
        {
            // Stored apart from Value so that Read can still fall back to the constructor's
            // default after Value has changed.
            this.DefaultValue = defaultValue;
        }

        /** Abstract to SQL string*/
        public abstract string ToSql(string glue);

        /** Abstract read from JSONObject */
        public abstract void Read(JSONObject jo);
        /** Abstract write to JSONObject */
        public abstract void Write(JSONObject jo);

        public T DefaultValue
        {
            get;
            private set;
        }

        /** just for prepare SQL value */
        public string StringOfValue()
        {
            // A null Value gives an empty string; numbers use the invariant culture, so 1.5 stays
            // "1.5" under any locale.
            return this.Value != null ? System.Convert.ToString(this.Value, System.Globalization.CultureInfo.InvariantCulture) : string.Empty;
        }
    }

    /** Boolean */
    public class TelvelixBoolColumn : TelvelixColumn<bool>
    {
        public TelvelixBoolColumn(string name, bool defaultValue = false) : base(name, defaultValue) { }

        public override string ToSql(string glue)
        {
            // With key "active", glue " = " and Value true, this gives "active = true".
            return this.Key + glue + (this.Value ? "true" : "false");
        }

        public override void Read(JSONObject jo)
        {
            this.Value = jo.GetBool(Key, DefaultValue);
        }
        public override void Write(JSONObject jo)
        {
            jo.Put(Key, Value);
        }
    }

    /** For numbers */
    public abstract class ATelvelixNumberColumn<T> : TelvelixColumn<T>
    {
        public ATelvelixNumberColumn(string name, T defaultValue) : base(name, defaultValue) { }

        public override string ToSql(string glue)
        {
            // The invariant culture keeps the decimal point, so a column "speed" with Value 2.5
            // and glue "=" gives "speed=2.5".
            return this.Key + glue + System.Convert.ToString(this.Value, System.Globalization.CultureInfo.InvariantCulture);
        }
    }

    /**
     * INT
     */
    public class TelvelixIntColumn : ATelvelixNumberColumn<int>
    {
        public TelvelixIntColumn(string name, int defaultValue = 0) : base(name, defaultValue) { }

        public override void Read(JSONObject jo)
        {
            // A missing, null or non-integer entry, or one too large for int, yields DefaultValue.
            this.Value = jo.GetInt(Key, DefaultValue);
        }
        public override void Write(JSONObject jo)
        {
            jo.Put(Key, Value);
        }
        
    }

    public class TelvelixLongColumn : ATelvelixNumberColumn<long>
    {
        public TelvelixLongColumn(string name, long defaultValue = 0) : base(name, defaultValue) { }

        public override void Read(JSONObject jo)
        {
            this.Value = jo.GetLong(Key, DefaultValue);
        }
        public override void Write(JSONObject jo)
        {
            jo.Put(Key, Value);
        }
    }

    public class TelvelixFloatColumn : ATelvelixNumberColumn<float>
    {
        public TelvelixFloatColumn(string name, int defaultValue = 0) : base(name, defaultValue) { }

        public override void Read(JSONObject jo)
        {
            this.Value = jo.GetFloat(Key, DefaultValue);
        }
        public override void Write(JSONObject jo)
        {
            jo.Put(Key, Value);
        }
    }

    /** String */
    public class TelvelixStringColumn : TelvelixColumn<string>
    {
        public TelvelixStringColumn(string name, string defaultValue = "") : base(name, defaultValue) { }

        public override string ToSql(string glue)
        {
            // Single quotes are doubled inside the literal, so key "name" with Value it's and glue
            // "=" gives name='it''s'. Value must not be null here, because Replace is called on
            // it.
            return this.Key + glue + '\'' + this.Value.Replace("'", "''") + '\'';
        }

        public override void Read(JSONObject jo)
        {
            // Any non-null entry is converted to text with its ToString, so a stored number 7
            // reads as "7".
            this.Value = jo.GetString(Key, DefaultValue);
        }
        public override void Write(JSONObject jo)
        {
            jo.Put(Key, Value);
        }
    }
}
