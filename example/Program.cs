// Does the eDocument forms server's part, and no more: creates the library's [InitializeOnStartup]
// classes at start, runs a prefill integration on a new form, an action on a submitted form, or the
// save hooks on a saved instance, and prints what came of it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Text;
using System.Threading.Tasks;
using eDocument.Controls;
using eDocument.Core;
using eDocument.Core.Actions;
using eDocument.Core.Actions.Configuration;
using eDocument.Core.Hooks;
using eDocument.Core.PrefillExecution;
using eDocument.Security;

namespace Garmezo.Preutfylling.Example
{
    /// <summary>
    /// Entry point and helpers that reflect over the library assembly: each command either scans it
    /// for a type by attribute, base type or name and runs that type against a form context built
    /// here from the command-line words, or calls Helper.GetEmployeeId directly.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Every type scan below (startup classes, integrations, actions, save hooks) searches only
        /// this assembly, the one that holds Helper.
        /// </summary>
        public static readonly Assembly Library = typeof(Helper).Assembly;

        public static int Main(string[] args)
        {
            // Runs before any command, so each command sees the library after its startup classes
            // have been constructed.
            Start();
            // The command word is dropped; options are then pulled out of this list so that what
            // remains is the name followed by Field=Value pairs.
            var words = args.Skip(1).ToList();
            // Removes both the option and its value so they are not read later as the name or as
            // fields; for example, [X, --user, D\ab, A=1] becomes [X, A=1]. A missing option, or
            // one given last without a value, yields null and stays in the list.
            string Option(string name)
            {
                var i = words.IndexOf(name);
                if (i < 0 || i + 1 >= words.Count) return null;
                var value = words[i + 1];
                words.RemoveRange(i, 2);
                return value;
            }
            switch (args.FirstOrDefault())
            {
                // The guard sends a command without a name to the usage text.
                case "prefill" when words.Count > 0:
                    var user = Option("--user");
                    var id = Option("--id");
                    var integration = CreateIntegration(words[0]);
                    if (integration == null)
                    {
                        Console.Error.WriteLine("Ukjent integrasjon " + words[0] + ". Kjente: " + string.Join(", ", Integrations().Keys.OrderBy(k => k)));
                        return 1;
                    }
                    var context = NewContext(Fields(words.Skip(1)), user, id);
                    Trigger(integration, context);
                    Console.Write(Print(context.Model));
                    return 0;
                case "action" when words.Count > 0:
                    var xml = Option("--xml");
                    var pdf = Option("--pdf");
                    var reference = Option("--ref");
                    var attachments = new List<string>();
                    // Each call removes the first remaining --attachment, so the loop collects
                    // every occurrence in order and stops when none is left.
                    for (var attachment = Option("--attachment"); attachment != null; attachment = Option("--attachment"))
                        attachments.Add(attachment);
                    var result = RunAction(words[0], xml, pdf, attachments, reference, Fields(words.Skip(1)));
                    Console.WriteLine((result.Succeeded ? "Success: " : "Failed: ") + result.Message);
                    return result.Succeeded ? 0 : 1;
                case "save" when words.Count > 0:
                    // List.Remove reports whether the flag was present and removes its first
                    // occurrence, so --existing turns isNewInstance to false.
                    var existing = words.Remove("--existing");
                    foreach (var hook in Save(words[0], Fields(words.Skip(1)), !existing))
                        Console.WriteLine("PostSave: " + hook);
                    return 0;
                case "employeeid" when words.Count > 0:
                    Console.WriteLine(Helper.GetEmployeeId(words[0]) ?? "(ingen)");
                    return 0;
                // Exit codes: 0 for success, 1 for an unknown integration or a failed action, 2
                // for usage.
                default:
                    Console.Error.WriteLine("Bruk: prefill NAME [Field=Value ...] [--user DOMAIN\\initials] [--id \"kandidatId|globalPersonId\"]");
                    Console.Error.WriteLine("     action NAME --xml FILE [--pdf FILE] [--attachment FILE ...] [--ref REFERENCENUMBER] [Property=Value ...]");
                    Console.Error.WriteLine("     save FORMID [Field=Value ...] [--existing]");
                    Console.Error.WriteLine("     employeeid INITIALS");
                    return 2;
            }
        }

        /// <summary>Creates each class marked [InitializeOnStartup], as the server does when it starts.</summary>
        public static void Start()
        {
            // The instances are discarded, so only what their constructors do remains; each such
            // type needs a public parameterless constructor.
            foreach (var type in Library.GetTypes().Where(t => t.GetCustomAttribute<InitializeOnStartupAttribute>() != null))
                Activator.CreateInstance(type);
        }

        public static Dictionary<string, Type> Integrations()
        {
            // Built anew on each call. Two integrations with the same attribute Name make
            // ToDictionary throw.
            return Library.GetTypes().Where(t => t.GetCustomAttribute<CustomFieldAttribute>() != null)
                .ToDictionary(t => t.GetCustomAttribute<CustomFieldAttribute>().Name);
        }

        /// <summary>
        /// Creates the integration and its grid object, and maps through the grid object every output and
        /// input enum value to the form field of the same name, as a form designer would. Null for an unknown name.
        /// </summary>
        public static object CreateIntegration(string name)
        {
            if (!Integrations().TryGetValue(name, out var type))
                return null;
            var integration = Activator.CreateInstance(type);
            var gridObject = Activator.CreateInstance(type.GetCustomAttribute<CustomFieldAttribute>().PropertyGridObjectType);
            // Links the grid object to the integration; the grid object itself is not returned.
            gridObject.GetType().GetProperty("PrefillIntegration").SetValue(gridObject, integration);
            foreach (var property in gridObject.GetType().GetProperties().Where(p => p.Name == "OutputFields" || p.Name == "InputFields"))
            {
                // Assumes each of these properties is a generic list of a field type whose own
                // type argument is an enum; for List<F<E>> the field type is F<E> and E supplies
                // the values.
                var fields = (IList)Activator.CreateInstance(property.PropertyType);
                var fieldType = property.PropertyType.GetGenericArguments()[0];
                foreach (var value in Enum.GetValues(fieldType.GetGenericArguments()[0]))
                {
                    var field = Activator.CreateInstance(fieldType);
                    // Each enum value of E gets a field whose Output or Input is that value and
                    // whose FieldName is the value's name, so a value named Amount maps to the
                    // form field "Amount".
                    fieldType.GetProperty(property.Name == "OutputFields" ? "Output" : "Input").SetValue(field, value);
                    fieldType.GetProperty("FieldName").SetValue(field, value.ToString());
                    fields.Add(field);
                }
                property.SetValue(gridObject, fields);
            }
            return integration;
        }

        /// <summary>A new form with the given input fields, opened by a logged-on Windows user or a signed-in user.</summary>
        public static PrefillIntegrationContext NewContext(IDictionary<string, string> inputs, string windowsUser, string idHashed)
        {
            var context = new PrefillIntegrationContext();
            foreach (var input in inputs)
                context.Model.Field(input.Key).Value = input.Value;
            // A Windows user yields an execution context with a "Windows" identity and
            // IdentityProvider "AD"; an id sets the context's User. Both may be given together.
            if (windowsUser != null)
                context.ExecutionContext = new ExecutionContext
                {
                    HttpRequest = new LogonRequest { LogonUserIdentity = new GenericIdentity(windowsUser, "Windows") },
                    User = new UserInfo { IdentityProvider = "AD" }
                };
            if (idHashed != null)
                context.User = new UserInfo { IdHashed = idHashed };
            return context;
        }

        /// <summary>
        /// Blocks on the returned Task. Reflection wraps any exception thrown by Trigger in
        /// TargetInvocationException, and an overloaded Trigger makes GetMethod throw.
        /// </summary>
        public static void Trigger(object integration, PrefillIntegrationContext context)
        {
            ((Task)integration.GetType().GetMethod("Trigger").Invoke(integration, new object[] { context })).GetAwaiter().GetResult();
        }

        public static string Print(CoreModel model)
        {
            var text = new StringBuilder();
            void PrintFields(string prefix, FieldContainer container)
            {
                foreach (var field in container.Fields)
                {
                    // A field can print up to three lines (value, options, selected values); a
                    // field with none of these prints nothing.
                    if (field.Value.Value != null)
                        text.AppendLine(prefix + field.Key + " = " + field.Value.Value);
                    if (field.Value.Options.Count > 0)
                        text.AppendLine(prefix + field.Key + " options: " + string.Join("; ", field.Value.Options.Select(o => o.Key + "=" + o.Value)));
                    if (field.Value.SelectedValues.Count > 0)
                        text.AppendLine(prefix + field.Key + " selected: " + string.Join(", ", field.Value.SelectedValues));
                }
            }
            PrintFields("", model);
            // Table rows are prefixed with table name and index, for example "Rows[0].Amount = 5".
            foreach (var table in model.Tables)
                for (var i = 0; i < table.Value.Count; i++)
                    PrintFields(table.Key + "[" + i + "].", table.Value[i]);
            return text.ToString();
        }

        /// <summary>
        /// Runs the IAction class of that name on a submitted form: its [ActionProperty] properties set from their
        /// DefaultValue, then from the given values, and the form's XML, PDF and attachments read from files.
        /// </summary>
        public static Result RunAction(string name, string xmlFile, string pdfFile, IEnumerable<string> attachmentFiles, string referenceNumber, IDictionary<string, string> properties)
        {
            // Matches on the simple type name; Single throws when no type, or more than one,
            // matches.
            var type = Library.GetTypes().Single(t => typeof(IAction).IsAssignableFrom(t) && t.Name == name);
            var action = (IAction)Activator.CreateInstance(type);
            foreach (var property in type.GetProperties())
            {
                // Defaults are applied first so that values given on the command line override
                // them. Given values are strings, so they fit only string-typed properties.
                var defaultValue = property.GetCustomAttribute<ActionPropertyAttribute>()?.DefaultValue;
                if (defaultValue != null)
                    property.SetValue(action, defaultValue);
            }
            foreach (var property in properties)
                type.GetProperty(property.Key).SetValue(action, property.Value);

            var context = new ActionContext();
            // Without --ref, a 14-digit local timestamp from year to second serves as the
            // reference number.
            context.CoreModel.ReferenceNumber = referenceNumber ?? DateTime.Now.ToString("yyyyMMddHHmmss");
            context.ResponseItems.Add(new XmlResponseItem(File.ReadAllText(xmlFile)));
            // The PDF item is added even when no file is given, carrying null bytes.
            context.ResponseItems.Add(new PdfResponseItem(pdfFile == null ? null : File.ReadAllBytes(pdfFile)));
            var attachments = new AttachmentResponseItems();
            foreach (var file in attachmentFiles)
                attachments.Items.Add(new AttachmentResponseItem(Path.GetFileNameWithoutExtension(file), Path.GetExtension(file).TrimStart('.'), File.ReadAllBytes(file)));
            // The attachment collection is added even when empty.
            context.ResponseItems.Add(attachments);
            return action.Execute(context).GetAwaiter().GetResult();
        }

        /// <summary>Runs PostSave of each SaveInstanceHook in the library on a saved instance of the form; gives the hooks it ran.</summary>
        public static List<string> Save(string formId, IDictionary<string, string> fields, bool isNewInstance)
        {
            var context = new SaveInstanceHook.Context { IsNewInstance = isNewInstance, Document = new Document(), Model = new CoreModel { FormId = formId } };
            foreach (var field in fields)
            {
                context.Model.Field(field.Key).Value = field.Value;
                // Each field is both given its value in the model and declared in the document as
                // an input field of the same name.
                context.Document.Fields.Add(new InputField { Name = field.Key });
            }
            // Every concrete subclass is run, in the order GetTypes returns them; a hook that
            // throws stops the ones after it.
            var hooks = Library.GetTypes().Where(t => typeof(SaveInstanceHook).IsAssignableFrom(t) && !t.IsAbstract).ToList();
            foreach (var hook in hooks)
                ((SaveInstanceHook)Activator.CreateInstance(hook)).PostSave(context);
            // Names are returned only after all hooks have run.
            return hooks.Select(h => h.FullName).ToList();
        }

        private static Dictionary<string, string> Fields(IEnumerable<string> words)
        {
            // Splits at the first '=' only, so "A=b=c" gives A → "b=c" and a bare "Flag" gives an
            // empty value; a repeated key makes ToDictionary throw.
            return words.Select(w => w.Split(new[] { '=' }, 2)).ToDictionary(p => p[0], p => p.Length > 1 ? p[1] : "");
        }
    }
}
