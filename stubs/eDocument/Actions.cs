// Stand-in for the eDocument forms server's action and save-hook API (eDocument.dll, the host program
// that loads this library; it is not served anywhere): what a submitted or saved form hands to the
// library's actions and hooks.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using eDocument.Core;
using eDocument.Core.Actions.Configuration;

namespace eDocument.Core.Actions
{
    public interface IAction
    {
        Task<Result> Execute(IActionContext context);
    }

    public class Result
    {
        private Result(bool succeeded, string message)
        {
            Succeeded = succeeded;
            Message = message;
        }

        public bool Succeeded { get; }
        public string Message { get; }

        public static Result Success(string message) => new Result(true, message);
        public static Result Failed(string message) => new Result(false, message);
    }

    public interface IActionContext
    {
        CoreModel CoreModel { get; }
        T GetResponseItem<T>() where T : ResponseItem;
    }

    public class ActionContext : IActionContext
    {
        public CoreModel CoreModel { get; set; } = new CoreModel();
        public List<ResponseItem> ResponseItems { get; } = new List<ResponseItem>();

        public T GetResponseItem<T>() where T : ResponseItem => ResponseItems.OfType<T>().FirstOrDefault();
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ActionAttribute : Attribute
    {
        public ActionAttribute(params Type[] responseItems) { }

        public string Caption { get; set; }
    }
}

namespace eDocument.Core.Actions.Configuration
{
    [AttributeUsage(AttributeTargets.Property)]
    public class ActionPropertyAttribute : Attribute
    {
        public bool IsRequired { get; set; }
        public string DefaultValue { get; set; }
        public string Caption { get; set; }
        public string Description { get; set; }
    }

    public abstract class ResponseItem { }

    public class XmlResponseItem : ResponseItem
    {
        private readonly string _xml;

        public XmlResponseItem(string xml) { _xml = xml; }

        public XmlDocument GetData(IActionContext context)
        {
            var document = new XmlDocument();
            document.LoadXml(_xml);
            return document;
        }
    }

    public class PdfResponseItem : ResponseItem
    {
        private readonly byte[] _pdf;

        public PdfResponseItem(byte[] pdf) { _pdf = pdf; }

        public byte[] GetData(IActionContext context) => _pdf;
    }

    public class AttachmentResponseItem : ResponseItem
    {
        private readonly byte[] _content;

        public AttachmentResponseItem(string fileName, string fileExtension, byte[] content)
        {
            FileName = fileName;
            FileExtension = fileExtension;
            _content = content;
        }

        public string FileName { get; }
        public string FileExtension { get; }

        public byte[] GetData(IActionContext context) => _content;
    }

    public class AttachmentResponseItems : ResponseItem
    {
        public List<AttachmentResponseItem> Items { get; } = new List<AttachmentResponseItem>();

        public IEnumerable<AttachmentResponseItem> GetData(IActionContext context) => Items;
    }
}

namespace eDocument.Controls
{
    public class InputField
    {
        public string Name { get; set; }

        public string GetStringValue(CoreModel model, IRowInstance row)
        {
            return ((FieldContainer)row ?? model).Fields.TryGetValue(Name, out var field) ? field.Value : null;
        }
    }

    /// <summary>A form's definition: its input fields.</summary>
    public class Document
    {
        public List<InputField> Fields { get; } = new List<InputField>();

        public T GetField<T>(Func<T, bool> predicate) where T : InputField => Fields.OfType<T>().FirstOrDefault(predicate);
    }
}

namespace eDocument.Core.Hooks
{
    /// <summary>The server runs PostSave of every subclass when a form instance is saved.</summary>
    public abstract class SaveInstanceHook
    {
        public virtual void PostSave(Context context) { }

        public class Context
        {
            public bool IsNewInstance { get; set; }
            public eDocument.Controls.Document Document { get; set; }
            public CoreModel Model { get; set; }
        }
    }
}
