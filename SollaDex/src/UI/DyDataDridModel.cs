using System.Collections.Generic;
using System.Dynamic;

namespace SollaDex.UI
{
    /// <summary>
    /// A data grid row whose columns are added at run time; bindings read them by name ("property0" ...).
    /// </summary>
    public class DyDataDridModel : DynamicObject
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        /// <summary>
        /// Adds or replaces the value of one column; header is the column's caption in the grid.
        /// </summary>
        public void AddProperty(string name, object value, string header)
        {
            values[name] = value;
        }

        /// <summary>
        /// A column this row has no value for reads as null, so short rows leave their cells empty.
        /// </summary>
        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            values.TryGetValue(binder.Name, out result);
            return true;
        }

        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            values[binder.Name] = value;
            return true;
        }

        public override IEnumerable<string> GetDynamicMemberNames()
        {
            return values.Keys;
        }
    }
}
