// Stand-in for the eDocument forms server's form instance (eDocument.dll, the host program that loads
// this library; it is not served anywhere). Named fields with a value, options and selected values,
// and tables of rows holding named fields.
using System.Collections.Generic;
using System.Linq;
using eDocument.Controls;

namespace eDocument.Core
{
    public class FieldInstance
    {
        public string Value { get; set; }
        public List<KeyValuePair<string, string>> Options { get; } = new List<KeyValuePair<string, string>>();
        public List<string> SelectedValues { get; } = new List<string>();
    }

    public abstract class FieldContainer
    {
        public Dictionary<string, FieldInstance> Fields { get; } = new Dictionary<string, FieldInstance>();

        public FieldInstance Field(string name)
        {
            if (!Fields.TryGetValue(name, out var field))
                Fields[name] = field = new FieldInstance();
            return field;
        }
    }

    public class RowInstance : FieldContainer, IRowInstance
    {
        public Dictionary<string, string> InitialState { get; private set; }

        public void SetInitialState(CoreModel model)
        {
            InitialState = Fields.ToDictionary(f => f.Key, f => f.Value.Value);
        }
    }

    public class CoreModel : FieldContainer
    {
        public string FormId { get; set; }
        public string ReferenceNumber { get; set; }
        public Dictionary<string, List<RowInstance>> Tables { get; } = new Dictionary<string, List<RowInstance>>();

        public RowInstance AddRow(string table)
        {
            if (!Tables.TryGetValue(table, out var rows))
                Tables[table] = rows = new List<RowInstance>();
            var row = new RowInstance();
            rows.Add(row);
            return row;
        }
    }
}

namespace eDocument.Controls
{
    public interface IRowInstance
    {
        void SetInitialState(eDocument.Core.CoreModel model);
    }
}
