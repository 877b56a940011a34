// Stand-in for the eDocument forms server's prefill API (eDocument.dll, the host program that loads this
// library; it is not served anywhere): integrations, the designer's grid objects and field mappings, and
// the context a form's prefill runs in. It writes into the CoreModel of the context as the server would.
using System;
using System.Collections.Generic;
using System.Drawing.Design;
using System.Linq;
using System.Security.Principal;
using System.Threading.Tasks;
using eDocument.Core;
using eDocument.Security;

namespace eDocument.Controls
{
    [AttributeUsage(AttributeTargets.Class)]
    public class CustomFieldAttribute : Attribute
    {
        public CustomFieldAttribute(string name, Type propertyGridObjectType)
        {
            Name = name;
            PropertyGridObjectType = propertyGridObjectType;
        }

        public string Name { get; }
        public Type PropertyGridObjectType { get; }
    }

    /// <summary>The server creates each class marked with this when it starts.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class InitializeOnStartupAttribute : Attribute { }

    public class OutputFieldAttribute : Attribute
    {
        public OutputFieldAttribute(string caption, string name, string group, string type, bool unique = false) { }
    }

    public class ValueTypeAttribute : Attribute
    {
        public ValueTypeAttribute(Type type) { }
    }

    public class UniqueAttribute : Attribute { }

    public static class SystemInfo { }

    [Serializable]
    public class PrefillIntegrationOutputField<TOut>
    {
        public TOut Output { get; set; }
        public string FieldName { get; set; }
    }

    [Serializable]
    public class PrefillIntegrationInputField<TIn>
    {
        public TIn Input { get; set; }
        public string FieldName { get; set; }
    }

    public class PrefillIntegrationContext
    {
        private readonly Dictionary<string, object> _data = new Dictionary<string, object>();

        public CoreModel Model { get; set; } = new CoreModel();
        public UserInfo User { get; set; }
        public object ExecutionContext { get; set; }

        /// <summary>Runs the factory once per key in this context and keeps what it gave.</summary>
        public T GetData<T>(string key, Func<T> factory)
        {
            lock (_data)
            {
                if (!_data.TryGetValue(key, out var value))
                    _data[key] = value = factory();
                return (T)value;
            }
        }
    }

    [Serializable]
    public abstract class PrefillIntegrationBase<TOut> where TOut : struct
    {
        public List<PrefillIntegrationOutputField<TOut>> OutputFields { get; set; } = new List<PrefillIntegrationOutputField<TOut>>();

        public abstract Task Trigger(PrefillIntegrationContext context);

        /// <summary>Adds a row to the table mapped to the output, or gives null where it is not mapped.</summary>
        protected IRowInstance AddRow(TOut output, PrefillIntegrationContext context)
        {
            var name = OutputFieldName(output);
            return name == null ? null : context.Model.AddRow(name);
        }

        protected void SetOutputValue(TOut output, string value, PrefillIntegrationContext context, IRowInstance row = null)
        {
            var field = OutputField(output, context, row);
            if (field != null)
                field.Value = value;
        }

        /// <summary>Adds an option (text, value); continueOnNoMatch is taken as the server takes it and changes nothing here.</summary>
        protected void AddOutputOption(TOut output, string text, string value, PrefillIntegrationContext context, bool continueOnNoMatch = true)
        {
            OutputField(output, context, null)?.Options.Add(new KeyValuePair<string, string>(text, value));
        }

        protected void SelectOutputOption(TOut output, string value, PrefillIntegrationContext context, IRowInstance row)
        {
            OutputField(output, context, row)?.SelectedValues.Add(value);
        }

        protected void SelectOutputOption(TOut output, PrefillIntegrationContext context, params string[] values)
        {
            OutputField(output, context, null)?.SelectedValues.AddRange(values);
        }

        private string OutputFieldName(TOut output) => OutputFields.FirstOrDefault(f => f.Output.Equals(output))?.FieldName;

        private FieldInstance OutputField(TOut output, PrefillIntegrationContext context, IRowInstance row)
        {
            var name = OutputFieldName(output);
            return name == null ? null : ((FieldContainer)row ?? context.Model).Field(name);
        }
    }

    [Serializable]
    public abstract class NoInputPrefillIntegrationBase<TOut> : PrefillIntegrationBase<TOut> where TOut : struct { }

    [Serializable]
    public abstract class MultipleInputPrefillIntegrationBase<TIn, TOut> : PrefillIntegrationBase<TOut>
        where TIn : struct
        where TOut : struct
    {
        public List<PrefillIntegrationInputField<TIn>> InputFields { get; set; } = new List<PrefillIntegrationInputField<TIn>>();

        /// <summary>Reads the form field mapped to the input, or null where it is not mapped.</summary>
        protected string GetInputValue(TIn input, PrefillIntegrationContext context)
        {
            var name = InputFields.FirstOrDefault(f => f.Input.Equals(input))?.FieldName;
            return name != null && context.Model.Fields.TryGetValue(name, out var field) ? field.Value : null;
        }
    }

    /// <summary>What the form designer edits: links a grid object to its integration.</summary>
    public abstract class PropertyGridObjectBase<T>
    {
        public T PrefillIntegration { get; set; }
    }
}

namespace eDocument.Integration.Prefill
{
    public class OutputFieldEditor<T> : UITypeEditor { }

    public class MultipleSourceFieldEditor<T> : UITypeEditor { }
}

namespace eDocument.Security
{
    public class UserInfo
    {
        public string IdHashed { get; set; }
        public string IdentityProvider { get; set; }
    }
}

namespace eDocument.Core.PrefillExecution
{
    public class LogonRequest
    {
        public IIdentity LogonUserIdentity { get; set; }
    }

    public class ExecutionContext
    {
        public LogonRequest HttpRequest { get; set; }
        public UserInfo User { get; set; }
    }
}
